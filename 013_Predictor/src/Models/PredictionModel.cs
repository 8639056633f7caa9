/*
 * Top-level prediction input made of an optional step label, the systems to predict and the steps
 * to apply, each constrained by data-annotation attributes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Core.Attributes;
using Newtonsoft.Json;
using Predictor.Models.Validation;

namespace Predictor.Models
{
    public class PredictionModel
    {
        /* Properties */
        [NotEmpty(AllowNull = false)]
        [Core.Attributes.MaxLength(50)]
        public string StepLabel { get; set; }

        [Required]
        [NotEmpty(ErrorMessage = "At least 1 system is required.")]
        [ItemsNotNull]
        public IList<PredictionModelSystem> Systems { get; set; } = new List<PredictionModelSystem>();

        /// <summary>
        /// Both lists start empty, so a JSON body without them still yields non-null lists; the
        /// emptiness check here is tied to ValidationType.Validation instead of applying in every
        /// case as it does on Systems.
        /// </summary>
        [Required]
        [NotEmptyForType(ValidationType.Validation, ErrorMessage = "At least 1 step is required.")]
        [ItemsNotNull]
        public IList<PredictionStep> Steps { get; set; } = new List<PredictionStep>();
    }
}
