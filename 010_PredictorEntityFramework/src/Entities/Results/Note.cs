/*
 * Long-keyed message with a severity, attached to a result by ResultId.
 */
using Core.EntityFramework.Entities;
using Predictor.Models.Results;

namespace Predictor.EntityFramework.Entities.Results
{
    public class Note : GenericEntity<long>
    {
        public string Message { get; set; }
        public NoteSeverity Severity { get; set; }

        public virtual int ResultId { get; set; }
    }
}
