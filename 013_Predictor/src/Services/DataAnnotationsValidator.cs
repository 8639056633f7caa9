using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Predictor.Services
{
    public class DataAnnotationsValidator : IDataAnnotationsValidator
    {
        /// <summary>
        /// The <see cref="IServiceProvider"/> to pass to the <see cref="ValidationContext"/> constructor.
        /// </summary>
        private readonly IServiceProvider _provider;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAnnotationsValidator"/> class.
        /// </summary>
        /// <param name="provider">Instance of <see cref="IServiceProvider"/> to pass to <see cref="ValidationContext"/> constructors.</param>
        /// <exception cref="ArgumentNullException">
        ///     Argument '<paramref name="provider"/>' is null.
        /// </exception>
        public DataAnnotationsValidator(IServiceProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            _provider = provider;
        }

        /// <summary>
        /// Validates the properties of an object using <see cref="Validator"/>.
        /// </summary>
        /// <param name="instance">The object to validate.</param>
        /// <param name="items">
        ///     Optional key/value pairs to make available through <see cref="ValidationContext.Items"/>.
        /// </param>
        /// <returns>A collection of any <see cref="ValidationResult"/> encountered.</returns>
        public IList<ValidationResult> Validate(object instance, IDictionary<object, object> items = null)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // Items may be null. Attributes reach the provider through the context's GetService.
            var context = new ValidationContext(instance, _provider, items);

            var validationResults = new List<ValidationResult>();

            // Passing true checks every validation attribute, not only Required. Object-level
            // IValidatableObject checks run only when the property checks pass. The return value
            // is ignored, and an empty list means the instance is valid.
            Validator.TryValidateObject(instance, context, validationResults, true);

            return validationResults;
        }
    }
}
