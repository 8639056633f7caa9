/*
 * For each request for value providers, creates a SeparatedQueryStringValueProvider over the
 * current request query with the stored key and separator. It inserts the provider at index 0 so
 * it is asked before the providers already in the list.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Core.Api.Attributes
{
    public class SeparatedQueryStringValueProviderFactory: IValueProviderFactory
    {
        private readonly string _separator;
        private readonly string _key;

        public SeparatedQueryStringValueProviderFactory(string separator) : this(null, separator)
        {
        }

        public SeparatedQueryStringValueProviderFactory(string key, string separator)
        {
            _key = key;
            _separator = separator;
        }

        public Task CreateValueProviderAsync(ValueProviderFactoryContext context)
        {
            context.ValueProviders.Insert(0, new SeparatedQueryStringValueProvider(_key, context.ActionContext.HttpContext.Request.Query, _separator));

            return Task.CompletedTask;
        }
    }
}
