/*
 * Exposes a settable list of the systems that an event affects.
 */
using System.Collections.Generic;

namespace Predictor.Models.Events
{
    public interface ISystemsEvent
    {
        IList<PredictionEventSystem> Systems { get; set; }
    }
}
