/*
 * Stores a named setting value keyed by the pair of Type and Name, so one Name can repeat across
 * types.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace MideNo.Identity.EntityFramework.Entities;

[PrimaryKey(nameof(Type), nameof(Name))]
public class Setting
{
    [Required]
    public SettingType Type { get; set; }

    [Required] [MaxLength(32)] public string Name { get; set; } = null!;

    [Required]
    public string Value { get; set; } = null!;
}

public enum SettingType
{
    Global
}
