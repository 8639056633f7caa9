/*
 * Maps a settings class to the SettingType its stored rows carry, so the load and save converters
 * can match each property to a Setting by type and name. Registering a type a second time replaces
 * its earlier entry.
 */
using System;
using System.Collections.Generic;

namespace Shared.EntityFramework.Entities
{
    public sealed class SettingTypeFactory
    {
        private static readonly IDictionary<Type, SettingType> SettingMap = new Dictionary<Type, SettingType>() 
        {
            { typeof(DateTimeOffset), SettingType.Timestamp }
        };

        public static void RegisterSettingType(SettingType settingType, Type type)
        {
            SettingMap[type] = settingType;
        }

        public static SettingType GetSettingType(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            SettingType result;
            // An unregistered type leaves result at its default, Global.
            SettingMap.TryGetValue(type, out result);

            return result;
        }
    }
}
