/*
 * Carries a name with an optional value and an optional interval.
 */
using Shared;

namespace Predictor.Api.ViewModels
{
    public class PointSizeViewModel
    {
        public string Name { get; set; }

        public long? Value { get; set; }

        public long? Interval { get; set; }
    }
}
