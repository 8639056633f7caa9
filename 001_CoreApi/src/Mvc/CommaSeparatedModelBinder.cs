/*
 * Binds a collection from request values that hold comma-separated items, so a query such as
 * ids=1,2,3 or ids=1,2&ids=3 yields one element per piece. BindModelAsync handles the case where
 * the key is missing and sets the final result. BindSimpleCollection splits every raw value and
 * feeds each piece to the element binder. ElementValueProvider is a one-value source that makes a
 * single piece look like the value stored under the model name.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Binders;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Core.Api.Mvc
{
    public class CommaSeparatedModelBinder<TElement> : CollectionModelBinder<TElement>
    {
        public CommaSeparatedModelBinder(IModelBinder elementBinder, ILoggerFactory loggerFactory)
            : base(elementBinder, loggerFactory)
        {
        }

        public override async Task BindModelAsync(ModelBindingContext bindingContext)
        {
            if (bindingContext == null)
            {
                throw new ArgumentNullException(nameof(bindingContext));
            }

            object model = bindingContext.Model;
            // With no key under the model name, a top-level parameter still succeeds with its
            // existing model or an empty collection of the model type, while a nested property
            // returns without a result.
            if (!bindingContext.ValueProvider.ContainsPrefix(bindingContext.ModelName))
            {
                if (bindingContext.IsTopLevelObject)
                {
                    if (model == null)
                    {
                        model = CreateEmptyCollection(bindingContext.ModelType);
                    }

                    bindingContext.Result = ModelBindingResult.Success(model);
                }
                return;
            }

            var valueProviderResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            // A prefix can exist with no exact value, as with keys like ids[0] or ids.Name; that
            // form is rejected rather than bound.
            if (valueProviderResult == ValueProviderResult.None)
            {
                throw new NotSupportedException("Mapping complex types within a collection is not supported by this model binder.");
            }

            var boundCollection = await BindSimpleCollection(bindingContext, valueProviderResult);
            // A new collection of the model type is built only when the container holds none;
            // otherwise the bound elements go into the existing instance.
            if (model == null)
            {
                model = ConvertToCollectionType(bindingContext.ModelType, boundCollection);
            }
            else
            {
                CopyToModel(model, boundCollection);
            }

            // Records the raw, unsplit value for the whole collection under the model name.
            bindingContext.ModelState.SetModelValue(bindingContext.ModelName, valueProviderResult);

            bindingContext.Result = ModelBindingResult.Success(model);
        }

        internal async Task<IEnumerable<TElement>> BindSimpleCollection(ModelBindingContext bindingContext, ValueProviderResult values)
        {
            var boundCollection = new List<TElement>();
            var elementMetadata = bindingContext.ModelMetadata.ElementMetadata;

            foreach (string value in values)
            {
                // Empty pieces are dropped, so "1,,2," gives "1" and "2"; pieces are not trimmed,
                // so "1, 2" passes " 2" to the element binder.
                foreach (string sub in value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // The piece is placed in front of the current provider, so the element binder,
                    // asked for the same model name, finds the piece before the unsplit request
                    // value.
                    bindingContext.ValueProvider = new CompositeValueProvider
                    {
                        new ElementValueProvider(bindingContext.ModelName, sub, values.Culture),
                        bindingContext.ValueProvider
                    };

                    using (bindingContext.EnterNestedScope(elementMetadata, bindingContext.FieldName, bindingContext.ModelName, null))
                    {
                        await ElementBinder.BindModelAsync(bindingContext);

                        if (bindingContext.Result.IsModelSet)
                        {
                            object model = bindingContext.Result.Model;
                            // A piece whose binding sets no model is skipped, and a model of
                            // another type is stored as default(TElement).
                            boundCollection.Add(model is TElement ? (TElement)model : default(TElement));
                        }
                    }
                }
            }

            return boundCollection;

        }
    }

    /// <summary>
    /// Answers for exactly one key with one value and reports every other key as absent, so a
    /// wrapping composite falls through to its next provider.
    /// </summary>
    public class ElementValueProvider : IValueProvider
    {
        public ElementValueProvider(string key, string value, CultureInfo culture)
        {
            Key = key;
            Value = value;
            Culture = culture;
        }

        public CultureInfo Culture { get; }

        public string Key { get; }

        public string Value { get; }

        /// <summary>
        /// Uses the MVC prefix rule: true when Key equals the prefix, when Key continues it with a
        /// dot or bracket, or when the prefix is empty.
        /// </summary>
        public bool ContainsPrefix(string prefix)
        {
            return ModelStateDictionary.StartsWithPrefix(prefix, Key);
        }

        public ValueProviderResult GetValue(string key)
        {
            if (string.Equals(key, Key, StringComparison.OrdinalIgnoreCase))
            {
                return new ValueProviderResult(Value, Culture);
            }
            return ValueProviderResult.None;
        }
    }
}
