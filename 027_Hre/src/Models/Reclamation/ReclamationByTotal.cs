/*
 * Overall reclamation totals: the total count and how many are unused.
 */
namespace Hre.Models.Reclamation
{
    public class ReclamationByTotal
    {
        public int Total { get; set; }
        public int UnUsed { get; set; }
    }
}
