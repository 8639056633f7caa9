/*
 * Turns a TableDataResult, whose Columns and Rows are matched by position, into a list of typed
 * objects using reflection. Parse checks the table, drops rows that hold only nulls, and sends
 * each other row to one of two mappers. ParseResourceRow handles a ResourceMetricDataValue target
 * and makes one object per non-date column. ParseRow makes one object per row. Both pass cells
 * through GetValue, which converts the raw JSON value to the target property's type and falls back
 * to the raw value when conversion fails, and both report mapping failures as ParsingException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Core.Extensions;
using Core.Serialization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Shared.Models.Metrics;
using Shared.Services.Responses.Table;

namespace Shared.Services.Responses.Parsers
{
    /// <summary>
    /// Raised for a row whose cell count differs from the column count, for a required property
    /// missing on the target type, and for a cell that cannot be assigned; Column, when set, is the
    /// column being processed.
    /// </summary>
    public class ParsingException : Exception
    {
        public ParsingException(string message, Column column = null) : base(message)
        {
            this.Column = column;
        }

        public ParsingException(string message, Exception innerException) : base(message, innerException)
        { }

        public ParsingException(string message, Column column, Exception innerException) : base(message,
            innerException)
        {
            this.Column = column;
        }

        public Column Column { get; set; }
    }

    /// <summary>
    /// Keeps no state between calls besides the serializer and logger; the serializer is only used
    /// for columns of type "list".
    /// </summary>
    public class TableResultParser : ITableResultParser
    {
        private readonly ISerializer _serializer;
        private readonly ILogger<TableResultParser> _logger;

        public TableResultParser(ISerializer serializer, ILoggerFactory loggerFactory)
        {
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            _logger = loggerFactory?.CreateLogger<TableResultParser>() ??
                      throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Runs the synchronous Parse as a task, so any exception it throws, including
        /// ParsingException, is seen through the returned task.
        /// </summary>
        public Task<IList<T>> ParseAsync<T>(TableDataResult tableResult)
        {
            return Task.Factory.StartNew(() => this.Parse<T>(tableResult));
        }

        /// <summary>
        /// Throws ArgumentNullException for a null table, Columns or Rows; an empty Rows list
        /// yields an empty result.
        /// </summary>
        public IList<T> Parse<T>(TableDataResult tableResult)
        {
            if (tableResult == null) throw new ArgumentNullException(nameof(tableResult));
            if (tableResult.Columns == null) throw new ArgumentNullException("tableResult.Columns");
            if (tableResult.Rows == null) throw new ArgumentNullException("tableResult.Rows");

            _logger.LogTrace(
                $"Parsing table result '{tableResult.Name}' with {tableResult.Columns.Count} columns and {tableResult.Rows.Count} rows.");
            var results = new List<T>();
            var properties = typeof(T).GetTypeInfo().GetProperties().ToList();
            _logger.LogTrace($"Columns: [{string.Join(",", tableResult.Columns.Select(x => x.Name))}]");
            var rowCount = 0;
            int thrownOutRows = 0;
            foreach (var row in tableResult.Rows)
            {
                _logger.LogTrace($"Processing row: [{string.Join(",", row.Select(x => x == null ? null : x.ToString()))}]");
                // One mismatched row aborts the whole parse, so no partial list is returned.
                if (row.Count != tableResult.Columns.Count)
                {
                    var error =
                        $"Row count '{row.Count}' does not match column count '{tableResult.Columns.Count}' for row [{string.Join(",", row.Select(x => x == null ? null : x.ToString()))}].";
                    _logger.LogError(error);
                    throw new ParsingException(error);
                }

                // Skipped rows do not advance rowCount, so the number in this message is how many
                // rows were kept before this one, not the row's position.
                if (row.All(x => x == null))
                {
                    _logger.LogTrace($"Row '{rowCount}' has all null values, throwing out...");
                    thrownOutRows++;
                }
                else
                {
                    // True when T is ResourceMetricDataValue or derives from it; such a row can
                    // add several results, e.g. a date cell plus two other cells adds two.
                    if (typeof(ResourceMetricDataValue).IsAssignableFrom(typeof(T)))
                    {
                        results.AddRange(this.ParseResourceRow<T>(row, tableResult.Columns, properties));
                    }
                    else
                    {
                        results.Add(this.ParseRow<T>(row, tableResult.Columns, properties, tableResult.Name));
                    }
                    rowCount++;
                }
            }

            if (thrownOutRows > 0)
            {
                _logger.LogDebug($"{thrownOutRows} out of {tableResult.Rows.Count} rows were thrown out.");
            }


            return results;
        }

        /// <summary>
        /// Cell i takes the name and Type of columns[i]; metricName is the table's Name.
        /// </summary>
        private T ParseRow<T>(IList<object> row, IList<Column> columns, IList<PropertyInfo> properties, string metricName)
        {
            var result = Activator.CreateInstance<T>();
            var index = 0;
            foreach (var item in row)
            {
                var column = columns[index++];
                // TableMetricDataValue objects take every cell by column name through SetValue,
                // skipping the property matching and GetValue conversion below.
                if (result is TableMetricDataValue item1)
                {
                    try
                    {
                        item1.SetValue(column.Name, item);
                        continue;
                    }
                    catch(Exception ex)
                    {
                        _logger.LogError($"Failed setting property '{column.Name}' to value '{item}' on type '{typeof(T).Name}'.", ex);
                        throw new ParsingException($"Failed to set property on type '{typeof(T).Name}' to value '{item}'.", column, ex);
                    }
                }
                // Special case when metric name matches the column name, but that column is not
                // in fact mapped to a property in RESULT and we know that the Value property is.
                PropertyInfo matchingProperty = null;
                // Ordinal, case-sensitive: for a table named "CPU" a column "CPU" goes to the
                // Value property, while "cpu" falls through to the lookup by name.
                if (column.Name == metricName)
                {
                    matchingProperty = properties.FirstOrDefault(x => x.Name.Equals("Value", StringComparison.OrdinalIgnoreCase));
                }

                if (matchingProperty == null)
                {

                    // Compares the column name, ignoring case, with each property's JsonProperty
                    // name or, lacking one, its own name, and takes the first match.
                    matchingProperty = properties.FirstOrDefault(x =>
                        GetPropertyName(x).Equals(
                            column.Name,
                            StringComparison.OrdinalIgnoreCase));
                }

                // Unmatched columns are logged and skipped, leaving that property at its default.
                if (matchingProperty == null)
                {
                    _logger.LogInformation(
                        $"Failed to find property '{column.Name}' on type '{typeof(T).Name}'.  Ignoring column value.");
                    continue;
                }

                try
                {
                    // GetValue may return the unconverted value; SetValue then throws if the type
                    // does not fit, and the catch wraps that with the column attached.
                    var value = this.GetValue(column.Type, item, matchingProperty);
                    matchingProperty.SetValue(result, value);
                }
                catch (Exception ex)
                {
                    _logger.LogError(
                        $"Failed setting property '{column.Name}' to value '{item}' on type '{typeof(T).Name}'.", ex);
                    throw new ParsingException(
                        $"Failed to set property on type '{typeof(T).Name}' to value '{item}'.", column, ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Needs a column named "date", ignoring case, and properties matching Date, Resource and
        /// Value on T. Each other cell becomes its own T with the row's converted date, Resource
        /// set to that cell's column name and Value to the converted cell; columns [date, a, b]
        /// with row [t, 5, 7] give (t, "a", 5) and (t, "b", 7).
        /// </summary>
        private IList<T> ParseResourceRow<T>(IList<object> row, IList<Column> columns, IList<PropertyInfo> properties)
        {
            var results = new List<T>();
            // First throws InvalidOperationException when no such column exists, and that
            // exception is not wrapped in ParsingException.
            var column = columns.First(x => string.Equals("date", x.Name, StringComparison.OrdinalIgnoreCase));
            var dateColumnIndex = columns.IndexOf(column);
            var dateProperty = properties.FirstOrDefault(x =>
                GetPropertyName(x).Equals(column.Name, StringComparison.OrdinalIgnoreCase));
            var dateValue = this.GetValue(column.Type, row[dateColumnIndex], dateProperty);
            if (dateProperty == null) throw new ParsingException($"Failed to set property 'Date' on type '{typeof(T).Name}'.  Property not found.");
            var resourceProperty = properties.FirstOrDefault(x => x.Name.Equals("Resource", StringComparison.OrdinalIgnoreCase));
            if (resourceProperty == null) throw new ParsingException($"Failed to set property 'Resource' on type '{typeof(T).Name}'.  Property not found.");
            var valueProperty = properties.FirstOrDefault(x => x.Name.Equals("Value", StringComparison.OrdinalIgnoreCase));
            if (valueProperty == null) throw new ParsingException($"Failed to set property 'Value' on type '{typeof(T).Name}'.  Property not found.");
            // name and message track the property and value being set, so the catch block can
            // report which assignment failed.
            string name = null;
            string message = null;
            try
            {
                var index = 0;
                foreach (var item in row)
                {
                    // The date cell is skipped but index still advances, keeping later cells
                    // aligned with their columns.
                    if (index == dateColumnIndex)
                    {
                        index++;
                        continue;
                    }

                    // column is reassigned for each cell, so a ParsingException names the column
                    // in use when the failure happened.
                    column = columns[index++];
                    var result = Activator.CreateInstance<T>();
                    name = dateProperty.Name;
                    message = dateValue != null ? dateValue.ToString() : null;
                    dateProperty.SetValue(result, dateValue);

                    name = resourceProperty.Name;
                    message = column.Name;
                    resourceProperty.SetValue(result, column.Name);

                    name = valueProperty.Name;
                    message = item != null ? item.ToString() : null;
                    valueProperty.SetValue(result, this.GetValue(column.Type, item, valueProperty));

                    results.Add(result);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    $"Failed setting property '{name}' to value '{message}' on type '{typeof(T).Name}'.", ex);
                throw new ParsingException(
                    $"Failed to set property on type '{typeof(T).Name}' to value '{message}'.", column, ex);
            }

            return results;
        }

        /// <summary>
        /// Uses the JsonProperty name when the attribute supplies one, otherwise the CLR name;
        /// [JsonProperty("date")] on Date yields "date".
        /// </summary>
        private static string GetPropertyName(PropertyInfo property)
        {
            return property.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName ?? property.Name;
        }

        /// <summary>
        /// Attempts to convert the specified value using the given type as an indicator.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="property"></param>
        /// <returns>Converted value based on specified type and property.  If anything goes wrong, the original value is returned.</returns>
        protected virtual object GetValue(string type, object value, PropertyInfo property)
        {
            // For now, there is special handling for the DateTimeOffset property type.
            // The server returns these in number of milliseconds, and we need to convert to a standard
            // date and set the offset to zero for standardization purposes.  Since we convert entire service
            // response to an object, we don't have ability to check its local timezone offset, and given that
            // all times must be normalized to the server's timezone anyway (done when included in request),
            // it is best to convert all date times to standard form and mention somewhere that it is in the
            // server's timezone and not with a timezone offset.
            // Also note that this cannot be included as a converter because we need to have the PropertyInfo
            // in this type of check.
            if (((type.Equals("date", StringComparison.OrdinalIgnoreCase) ||
                  type.Equals("long", StringComparison.OrdinalIgnoreCase)) &&
                 property.PropertyType == typeof(DateTimeOffset)) ||
                property.PropertyType == typeof(DateTimeOffset?))
            {
                // The nullable test sits outside the column type check, so DateTimeOffset?
                // properties take this path for any column type, while plain DateTimeOffset needs
                // a "date" or "long" column. A value of 1500 becomes 1.5 seconds after the Unix
                // epoch with offset zero; non-integer text falls through to the general
                // conversion.
                if (long.TryParse(value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var ticks))
                    return DateTimeOffset.FromUnixTimeMilliseconds(ticks);
            }

            try
            {
                var toType = property.PropertyType;
                if (toType.GetTypeInfo().IsEnum && value is string)
                {
                    return Enum.Parse(property.PropertyType, value.ToString(), true);
                }

                // Cells in "list" columns are deserialized into the property type with the
                // injected serializer.
                if (string.Equals(type, "list", StringComparison.InvariantCultureIgnoreCase))
                {
                    return _serializer.Deserialize(value?.ToString(), property.PropertyType);
                }

                if (toType.GetTypeInfo().IsGenericType &&
                    toType.GetTypeInfo().GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    // Null or blank text gives null for a nullable property; otherwise conversion
                    // continues against the underlying type, so int? is handled like int.
                    if (value == null || (value is string text && string.IsNullOrWhiteSpace(text))) return null;
                    toType = Nullable.GetUnderlyingType(toType);
                }

                // String cells bound for long or int accept a sign and a decimal point: "-12.0"
                // gives -12, while "12.5" throws OverflowException, which the catch turns into
                // returning the original text.
                if (toType == typeof(long))
                {
                    if (type.Equals("string") &&
                        value != null)
                    {
                        return long.Parse(value.ToString(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                    }
                }
                
                if (toType == typeof(int))
                {
                    if (type.Equals("string") &&
                        value != null)
                    {
                        return int.Parse(value.ToString(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                    }
                }
                return Convert.ChangeType(value, toType ?? throw new InvalidOperationException($"Property type evaluated to null for property '{property.Name}' and value '{value}'."));
            }
            catch(Exception ex)
            {
                // Failures are only logged at Debug; whether the unconverted value can be assigned
                // is left to the caller.
                _logger.LogDebug($"Failed to convert '{value}' to type '{property.PropertyType}' for property '{property.Name}'.", ex);
            }

            return value;
        }
    }
}
