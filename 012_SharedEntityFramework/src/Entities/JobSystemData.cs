using Core.EntityFramework.Entities;

namespace Shared.EntityFramework.Entities
{
    /// <summary>
    /// Links a system to a job that used it; the predictor's SystemStore reads a job's systems
    /// through it.
    /// </summary>
    public class JobSystemData : GenericEntity<int>
    {
        public int JobId { get; set; }
        public string SystemId { get; set; }
        public virtual System System { get; set; }
    }
}
