using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;

namespace AuthenticationServer.Filters
{
    /// <summary>
    /// Action filter that determines whether or not Action can be executed based off AppSetting Feature flag
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class FeatureActionFilter : ActionFilterAttribute
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<FeatureActionFilter> _logger;

        /// <summary>
        /// Creates a new instance of Feature Action Filter
        /// </summary>
        /// <param name="configuration">the application configuration from injection</param>
        /// <param name="loggerFactory">the logger factory from injection</param>
        /// <param name="featureName">convention is ClassName.ActionName such as UserManagement.View</param>
        /// <param name="value">value should be optional - this allows the filter to map to a setting key and correlate to a value</param>
        public FeatureActionFilter(IConfiguration configuration, ILoggerFactory loggerFactory, string featureName, string value = null)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _logger = (loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory))).CreateLogger<FeatureActionFilter>();

            if (string.IsNullOrEmpty(featureName))
            {
                throw new ArgumentNullException(nameof(featureName));
            }

            this.Feature = featureName;
            this.Value = value;
        }

        /// <summary>
        /// Name of the Feature configuration to find in the appsettings.json
        /// </summary>
        public string Feature { get; set; }

        /// <summary>
        /// Optional Value to match when attempting to retrieve appsetting.json feature
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Checks to see if the Feature name exists as an appSetting with a valid value
        /// and determines if the Action can be executed.
        /// </summary>
        /// <param name="context"></param>
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var enabled = false;

            var settingValue = _configuration[this.Feature];
            if (settingValue == null)
            {
                _logger.LogDebug("Unable to find configuration option '" + this.Feature + "'.  Defaulting to hide.");
            }
            else
            {
                if (this.Value != null)
                {
                    enabled = string.Equals(settingValue, this.Value, StringComparison.CurrentCultureIgnoreCase);
                }
                else
                {
                    if (!bool.TryParse(settingValue, out enabled))
                    {
                        _logger.LogDebug($"Feature 'Value' not set and unable to parse '{settingValue}' as bool for configuration option '{this.Feature}'");
                    }
                }
            }

            if (!enabled)
            {
                _logger.LogDebug("Feature is not enabled.  Returning NotFound.");
                context.Result = new NotFoundResult();
                return;
            }

            base.OnActionExecuting(context);
        }
    }
}
