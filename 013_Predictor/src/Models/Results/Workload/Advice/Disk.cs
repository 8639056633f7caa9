/*
 * A disk listed in workload advice, identified only by its name.
 */
namespace Predictor.Models.Results.Workload.Advice
{
    public class Disk
    {
        public string Name { get; set; }
    }
}
