/*
 * Unused count for one group, the shape of a top-N reclamation entry.
 */
namespace Hre.Models.Reclamation
{
    public class ReclamationByTopn
    {
        public string Group { get; set; }
        public int UnUsed { get; set; }
    }
}
