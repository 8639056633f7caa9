/*
 * Splits query values on a separator so that a parameter such as ids=1,2,3 binds as three values.
 * It reads the query through the base query string provider and rewrites results only for the
 * configured key, or for every key when no key is set.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;

namespace Core.Api.Attributes
{
    public class SeparatedQueryStringValueProvider: QueryStringValueProvider
    {
        private readonly string _key;
        private readonly string _separator;
        private readonly IQueryCollection _values;

        public SeparatedQueryStringValueProvider(IQueryCollection values, string separator) : this(null, values, separator)
        {
        }

        public SeparatedQueryStringValueProvider(string key, IQueryCollection values, string separator) : base(BindingSource.Query, values, CultureInfo.InvariantCulture)
        {
            _key = key;
            _values = values;
            _separator = separator;
        }

        public override ValueProviderResult GetValue(string key)
        {
            var result = base.GetValue(key);

            if (_key != null && _key != key)
                return result;

            // Once any value holds the separator after its first character, every value is split
            // and empty parts are kept, so "a,,b" gives a, an empty string and b.
            if (result != ValueProviderResult.None && result.Values.Any(x => x.IndexOf(_separator, StringComparison.OrdinalIgnoreCase) > 0))
            {
                return new ValueProviderResult(new StringValues(result.Values.SelectMany(x => x.Split(new[] { _separator }, StringSplitOptions.None)).ToArray()), result.Culture);
            }

            return result;
        }
    }
}
