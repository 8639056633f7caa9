using Predictor.Models.Results;

namespace Predictor.Api.ViewModels.Results
{
    /// <summary>
    /// Represents a note in a system or workload result.
    /// </summary>
    public class NoteViewModel
    {
        /// <summary>
        /// Gets or sets the severity of the note.
        /// </summary>
        public NoteSeverity Severity { get; set; }
        /// <summary>
        /// Gets or sets the new message of the note.
        /// </summary>
        public string Message { get; set; }
    }
}
