/*
 * Lets the host configure Hangfire job storage on the predictor builder by handing a callback to
 * AddHangfire, which receives the service provider and Hangfire's global configuration. The same
 * builder is returned so calls can be chained.
 */
using System;
using Hangfire;
using Shared.Configuration;

namespace Predictor.Configuration.DependencyInjection
{
    public static class PredictorBuilderExtensions
    {
        public static IPredictorBuilder AddJobStorage(this IPredictorBuilder builder,
            Action<IServiceProvider, IGlobalConfiguration> configAction)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (configAction == null)
            {
                throw new ArgumentNullException(nameof(configAction));
            }
                
            // The callback is only stored for later use. It runs when Hangfire's configuration is
            // resolved, not when this method is called.
            builder.Services.AddHangfire(configAction);

            return builder;
        }
    }
}
