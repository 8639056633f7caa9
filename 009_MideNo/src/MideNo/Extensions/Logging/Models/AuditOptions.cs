/*
 * Audit settings bound from the "Audit" section by AddAuditLogging. Enabled defaults to false, so
 * SerilogAuditService writes nothing until it is configured. Range attributes bound RetentionDays
 * to 1–3650 and MaxFileSizeMB to 1–1000 wherever DataAnnotations validation runs.
 */
using System.ComponentModel.DataAnnotations;

namespace MideNo.Extensions.Logging.Models;

public class AuditOptions
{
    public bool Enabled { get; set; }

    [Required]
    public string MinimumLevel { get; set; } = "Information";

    [Range(1, 3650)]
    public int RetentionDays { get; set; } = 90;

    public AuditEventSettings Events { get; set; } = new();

    [Required]
    public string AuditLogFilePath { get; set; } = "/var/log/vityl/console/audit-.log";

    [Range(1, 1000)]
    public int MaxFileSizeMB { get; set; } = 3;

    public string HashSalt { get; set; } = "DefaultAuditSalt2025";

    public bool UseStructuredFormat { get; set; } = true;
}

/// <summary>
/// Per-category switches, each defaulting to true.
/// </summary>
public class AuditEventSettings
{
    public bool Authentication { get; set; } = true;
    public bool UserManagement { get; set; } = true;
    public bool Configuration { get; set; } = true;
    public bool Plans { get; set; } = true;
    public bool Collectors { get; set; } = true;
}
