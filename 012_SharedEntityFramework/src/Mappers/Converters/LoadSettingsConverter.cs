using AutoMapper;
using Core.Extensions;
using Microsoft.Extensions.Logging;
using Shared.EntityFramework.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Shared.EntityFramework.Mappers.Converters
{
    /// <summary>
    /// Converts a list of settings to target settings object by looking up the setting
    /// </summary>
    /// <typeparam name="T">Type of destination settings object to populate</typeparam>
    public class LoadSettingsConverter<T> : ITypeConverter<IList<Setting>, T> where T : class, new()
    {
        private readonly ILogger<LoadSettingsConverter<T>> _logger;

        public LoadSettingsConverter(ILoggerFactory loggerFactory)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException(nameof(loggerFactory));
            }

            _logger = loggerFactory.CreateLogger<LoadSettingsConverter<T>>();
        }

        /// <summary>
        /// A null or empty source returns null even when a destination was passed in.
        /// </summary>
        public T Convert(IList<Setting> source, T destination, ResolutionContext context)
        {
            // If we don't have a source list to get our settings from
            if (source == null || !source.Any()) return default(T);

            // Get a list of all writable properties on our settings type
            var info = typeof(T).GetTypeInfo();
            // Types never registered get default(SettingType), which is Global.
            var settingsType = SettingTypeFactory.GetSettingType(typeof(T));
            var properties = info.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.CanRead && x.CanWrite);

            // Create our default item if necessary
            destination = destination ?? new T();

            // For each writable property of our settings type
            foreach (var property in properties)
            {
                // Each property is handled on its own, so one bad value is logged at Debug and the
                // rest still load.
                try
                {
                    // The first match wins on duplicates, and names compare case-sensitively.
                    var setting = source.FirstOrDefault(x => x.Type == settingsType && x.Name == property.Name);

                    // if setting DNE
                    if (setting == null)
                    {
                        _logger.LogDebug($"Could not find '{settingsType}' setting '{property.Name}'.  Setting to default.");
                        // A null passed to a value-type property sets it to zero or false, so
                        // missing settings reset rather than keep values.
                        property.SetValue(destination, null);

                        continue;
                    }

                    // Set our setting value
                    var value = ConvertSettingValue(setting.Value, property.PropertyType);
                    // ChangeType parses with the current culture; if it throws, the property keeps
                    // its previous value.
                    property.SetValue(destination, value);
                }
                catch (Exception ex)
                {
                    _logger.LogDebug($"Error occurred setting '{settingsType}' setting '{property.Name}'.", ex);
                }
            }

            return destination;
        }

        private static object ConvertSettingValue(object value, Type propertyType)
        {
            var targetType = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            if (targetType != propertyType && (value == null || value as string == string.Empty)) return null;
            if (targetType.GetTypeInfo().IsEnum) return Enum.Parse(targetType, value.ToString());
            if (targetType == typeof(Guid)) return Guid.Parse(value.ToString());
            if (targetType == typeof(DateTimeOffset)) return DateTimeOffset.Parse(value.ToString());
            return System.Convert.ChangeType(value, targetType);
        }
    }
}
