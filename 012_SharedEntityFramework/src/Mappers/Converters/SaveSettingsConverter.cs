using AutoMapper;
using Shared.EntityFramework.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Shared.EntityFramework.Mappers.Converters
{
    /// <summary>
    /// Converts a  settings object to target list of settings that can be saved
    /// </summary>
    /// <typeparam name="T">Type of source settings object</typeparam>
    public class SaveSettingsConverter<T> : ITypeConverter<T, IList<Setting>> where T : class
    {
        /// <summary>
        /// Updates matching rows in place and appends missing ones, but never removes rows.
        /// </summary>
        public IList<Setting> Convert(T source, IList<Setting> destination, ResolutionContext context)
        {
            // Create our default item if necessary
            destination = destination ?? new List<Setting>();

            // If we don't have a source list to set our settings, clear the setting list and return empty settings
            if (source == null)
            {
                // A null settings object empties the whole list, including rows of other setting
                // types.
                destination.Clear();
                return destination;
            }

            // Get a list of all writable properties on our settings type
            var info = typeof(T).GetTypeInfo();
            var settingsType = SettingTypeFactory.GetSettingType(typeof(T));
            // Read-only properties are saved too, though loading only fills writable ones.
            var properties = info.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.CanRead);

            // Go through each source property and map to our destination list
            foreach (var property in properties)
            {
                var setting = destination.FirstOrDefault(x => x.Type == settingsType && x.Name == property.Name);
                if (setting != null)
                {
                    // Null is stored as null, and ToString uses the current culture, which loading
                    // must parse back.
                    setting.Value = property.GetValue(source)?.ToString();
                    continue;
                }

                destination.Add(new Setting { Type = settingsType, Name = property.Name, Value = property.GetValue(source)?.ToString() });
            }

            return destination;
        }
    }
}
