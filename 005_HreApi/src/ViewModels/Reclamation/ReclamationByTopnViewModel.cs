/*
 * Plain pair of a group and its unused count, without HAL links.
 */
namespace Hre.Api.ViewModels.Reclamation
{
    public class ReclamationByTopnViewModel
    {
        public string Group { get; set; }
        public int UnUsed { get; set; }
    }
}
