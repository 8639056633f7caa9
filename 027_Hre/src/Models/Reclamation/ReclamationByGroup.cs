/*
 * For one group, a total count and the count marked unused.
 */
namespace Hre.Models.Reclamation
{
    public class ReclamationByGroup
    {
        public string Group { get; set; }
        public int Total { get; set; }
        public int UnUsed { get; set; }
    }
}
