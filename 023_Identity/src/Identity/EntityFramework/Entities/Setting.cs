/*
 * Named string value; the context keys it on Type and Name together.
 */
using System;

namespace Identity.EntityFramework.Entities;

public class Setting
{
    public string Name { get; set; }
    public string Value { get; set; }
    public SettingType Type { get; set; }
}
