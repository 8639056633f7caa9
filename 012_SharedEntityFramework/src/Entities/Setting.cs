/*
 * One stored setting: a named string value grouped under a SettingType category.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Shared.EntityFramework.Entities
{
    public class Setting
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public SettingType Type { get; set; }
    }
}
