/*
 * Adds an optional interval size to query parameter classes and checks it against the point sizes
 * the configuration service knows. Validation can be turned off through ApiOptions.
 */
using Core.Attributes;
using Microsoft.Extensions.DependencyInjection;
using Shared.Api.Configuration;
using Shared.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Shared.Api.Controllers.Query
{
    public abstract class IntervalSizeInputParameter : IValidatableObject
    {
        /// <summary>
        /// The default interval size of the requested data. Valid values can be acquired by the PointSize endpoint.
        /// </summary>
        public long? IntervalSize { get; set; }

        /// <summary>
        /// This is an iterator, so the null check and all lookups run only once the results are
        /// enumerated. Async service calls are blocked on because Validate is synchronous.
        /// </summary>
        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            // The options snapshot is read through the validation context's service provider.
            var options = validationContext.GetRequiredService<Microsoft.Extensions.Options.IOptionsSnapshot<ApiOptions>>().Value;
            if (options.ValidateIntervalSize)
            {
                if (IntervalSize.HasValue)
                {
                    var service = validationContext.GetRequiredService<IConfigurationService>();
                    var result = service.FindDataSourceModulePointSizeAsync(IntervalSize).GetAwaiter().GetResult();
                    // Example: with IntervalSize 7 and known sizes 60 and 300, the message is
                    // "Invalid value.  Valid values [60,300]." attached to IntervalSize; a null
                    // size appears as "<null>".
                    if (result == null)
                    {
                        var values = service.GetAllDataSourceModulePointSizesAsync(false).GetAwaiter().GetResult().Select(x => x.Value?.ToString() ?? "<null>");
                        yield return new ValidationResult($"Invalid value.  Valid values [{string.Join(",", values)}].", new string[] { nameof(IntervalSize) });
                    }
                }
            }
        }
    }

}
