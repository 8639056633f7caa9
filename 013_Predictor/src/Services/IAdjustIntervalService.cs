/*
 * Takes an interval and returns an adjusted interval in its place.
 */
using Shared.Services.Constraints;

namespace Predictor.Services
{
    public interface IAdjustIntervalService
    {
        IInterval Apply(IInterval interval);
    }
}
