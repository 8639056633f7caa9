/*
 * Declares the audit contracts that AddPredictorApi registers as scoped services: writing plan
 * management events asynchronously, reading the current caller's username, client id, remote
 * address and endpoint type, and recording application startup from the host environment and
 * configuration.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Predictor.Api.Events;
using System.Threading.Tasks;

namespace Predictor.Api.Services
{
    public interface IPlanManagementAuditLogger
    {
        Task LogEventAsync(IPlanManagementEvent evt);
    }

    public interface IAuditContextService
    {
        string GetCurrentUsername();
        string GetCurrentClientId();
        string GetRemoteIpAddress();
        string GetEndpointType();
    }

    public interface IStartupAuditLogger
    {
        void LogApplicationStartup(IWebHostEnvironment environment, IConfiguration configuration);
    }
}
