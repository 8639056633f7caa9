/*
 * Plain pair of overall total and unused counts, without HAL links.
 */
namespace Hre.Api.ViewModels.Reclamation
{
    public class ReclamationByTotalViewModel
    {
        public int Total { get; set; }
        public int UnUsed { get; set; }
    }
}
