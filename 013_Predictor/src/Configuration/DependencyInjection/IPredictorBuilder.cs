using Shared.Configuration.DependencyInjection;

namespace Predictor.Configuration.DependencyInjection
{
    /// <summary>
    /// Carries the service collection to the predictor's extensions; the shared ones take it too.
    /// </summary>
    public interface IPredictorBuilder : ISharedBuilder
    {
    }
}
