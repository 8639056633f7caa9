using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.Api.Controllers.Query
{
    /// <summary>
    /// Both values default to 0, the lowest allowed. Negative values fail validation, and the upper
    /// bound is int.MaxValue.
    /// </summary>
    public class ValidationParameters
    {
        /// <summary>
        /// The Analytic Data Processor step number.
        /// </summary>
        [Range(0, int.MaxValue)]
        public int Step { get; set; }

        /// <summary>
        /// The Analytic Data Processor event number.
        /// </summary>
        [Range(0, int.MaxValue)]
        public int Event { get; set; }
    }
}
