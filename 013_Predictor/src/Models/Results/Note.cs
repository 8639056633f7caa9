/*
 * A result note that pairs a message with a severity.
 */
namespace Predictor.Models.Results
{
    public class Note
    {
        public string Message { get; set; }
        public NoteSeverity Severity { get; set; }
    }
}
