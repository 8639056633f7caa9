/*
 * Health view for a system whose type is fixed to Ok.
 */
using Hre.Models;

namespace Hre.Api.ViewModels
{
    public class SystemOkViewModel : SystemHealthViewModel
    {
        public override HealthType Type => HealthType.Ok;
    }
}
