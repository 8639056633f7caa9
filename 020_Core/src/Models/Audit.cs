using System;

namespace Core.Models
{
	/// <summary>
	/// Audit structure containing creator and creation details.
	/// </summary>
	public class Audit
	{
		/// <summary>
		/// Who created the object.
		/// </summary>
		public string? By { get; set; }

		/// <summary>
		/// Creation Date.
		/// </summary>
		public DateTimeOffset Date { get; set; } = DateTimeOffset.UtcNow;
	}
}
