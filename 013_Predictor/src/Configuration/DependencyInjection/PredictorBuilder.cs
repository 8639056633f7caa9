/*
 * Holds the service collection that predictor builder extensions such as AddJobStorage add
 * registrations to. Passing a null collection throws.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Shared.Configuration;

namespace Predictor.Configuration.DependencyInjection {
    public class PredictorBuilder : IPredictorBuilder
    {
        public PredictorBuilder(IServiceCollection services)
        {
            Services = services ?? throw new ArgumentNullException(nameof(services));
        }

        public IServiceCollection Services { get; }
    }
}
