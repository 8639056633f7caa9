/*
 * Serilog text formatter that writes each event as one line of compact JSON holding only a fixed
 * set of property names. Those are the names SerilogAuditService attaches, except "message", which
 * this formatter drops.
 */
using System.Collections.Generic;
using System.IO;
using Serilog.Events;
using Serilog.Formatting;
using System.Text.Json;

namespace MideNo.Extensions.Logging.Formatters;

public class CustomAuditJsonFormatter : ITextFormatter
{
    public void Format(LogEvent logEvent, TextWriter output)
    {
        var auditRecord = new Dictionary<string, object>();

        foreach (var property in logEvent.Properties)
        {
            var key = property.Key;
            var value = property.Value;

            // Properties is keyed by name, so each key is written at most once.
            if (IsAuditProperty(key))
            {
                auditRecord[key] = ExtractValue(value);
            }
        }

        var jsonOutput = JsonSerializer.Serialize(auditRecord, new JsonSerializerOptions
        {
            WriteIndented = false
        });

        output.WriteLine(jsonOutput);
    }

    /// <summary>
    /// The match is case-sensitive, so "UserId" or "Message" is dropped along with any key not
    /// listed here.
    /// </summary>
    private static bool IsAuditProperty(string propertyName)
    {
        switch (propertyName)
        {
            case "timeStamp":
            case "source":
            case "userId":
            case "eventType":
            case "componentName":
            case "status":
                return true;
            case "message":
                return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Scalars are unwrapped to their raw value. Sequences, structures and dictionaries are passed
    /// to JsonSerializer as Serilog's own element collections. Any other type falls back to its
    /// ToString text.
    /// </summary>
    private static object ExtractValue(LogEventPropertyValue propertyValue)
    {
        return propertyValue switch
        {
            ScalarValue scalar => scalar.Value,
            SequenceValue sequence => sequence.Elements,
            StructureValue structure => structure.Properties,
            DictionaryValue dictionary => dictionary.Elements,
            _ => propertyValue.ToString()
        };
    }
}
