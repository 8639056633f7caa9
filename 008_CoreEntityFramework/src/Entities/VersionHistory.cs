/*
 * Records an applied version and its UTC time, storing the version as a string that parses back to
 * null when invalid.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Core.EntityFramework.Entities;

public class VersionHistory
{
    [NotMapped] public Version? Version { get; set; }

    public string? SerializedVersion
    {
        get => Version?.ToString();
        set => Version = Version.TryParse(value, out var version) ? version : null;
    }

    public DateTimeOffset Applied { get; set; } = DateTimeOffset.UtcNow;
}
