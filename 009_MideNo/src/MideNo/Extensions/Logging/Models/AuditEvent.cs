/*
 * The record a caller passes to IAuditService.LogEventAsync. SerilogAuditService replaces null
 * fields with fallbacks and ignores Timestamp, using the current UTC time instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MideNo.Extensions.Logging.Models;

public class AuditEvent
{
    [Required]
    public string EventType { get; set; }

    public string ClientIP { get; set; }

    [Required]
    public string ComponentName { get; set; }

    [Required]
    public string UserId { get; set; }

    public string SessionId { get; set; }

    [Required]
    public bool Success { get; set; }

    [Required]
    public string Message { get; set; }

    public Dictionary<string, object> Details { get; set; } = new();

    [Required]
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}
