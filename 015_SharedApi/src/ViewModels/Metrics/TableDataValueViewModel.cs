/*
 * Holds one table row as dynamic named values, stored in an ExpandoObject. The attached converter
 * writes those members as a flat JSON object and reads one back through the constructor.
 */
using Shared.Api.Serialization;
using Shared.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Dynamic;

namespace Shared.Api.ViewModels.Metrics
{
    [JsonConverter(typeof(TableDataValueViewModelConverter))]
    public class TableDataValueViewModel : IMetricDataValueViewModel
    {
        internal readonly ExpandoObject Internal;

        /// <summary>
        /// Each dictionary entry is copied into the ExpandoObject through the SetValue extension,
        /// one member per key.
        /// </summary>
        public TableDataValueViewModel( IDictionary<string, object> properties)
        {
            Internal = new ExpandoObject();

            foreach (var property in properties)
            {
                Internal.SetValue(property.Key, property.Value);
            }
        }
    }
}
