/*
 * Contract for writing a single audit event; AddAuditLogging registers SerilogAuditService for it.
 */
using System.Threading.Tasks;

namespace MideNo.Extensions.Logging.Models;

public interface IAuditService
{
    Task LogEventAsync(AuditEvent auditEvent);
}
