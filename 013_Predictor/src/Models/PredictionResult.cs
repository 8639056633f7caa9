/*
 * Abstract base for stored prediction outcomes: subclasses fix Succeeded, while notes, an integer
 * key and a status string are shared by all of them. Json.NET serializes this type through the
 * attached converter.
 */
using Core.Models;
using Newtonsoft.Json;
using Predictor.Models.Results;
using Predictor.Serialization;
using Shared.Services.Constraints;
using System.Collections.Generic;

namespace Predictor.Models
{
    [JsonConverter(typeof(PredictionResultJsonConverter))]
    public abstract class PredictionResult : IModel<int>, IJobResult
    {
        public abstract bool Succeeded
        {
            get;
        }

        public IList<Note> Notes
        {
            get;
            set;
        }

        public int Id
        {
            get;
            set;
        }

        public string Status
        {
            get;
            set;
        }
    }
}
