/*
 * Wraps request/reply messaging with a remote analytics service behind result-returning calls.
 * Each public call follows the same path. It builds a JSON request by string interpolation,
 * escaping caller values with EscapeJson and GetIntervalParameter. It sends the request either to
 * one request queue (a string reply) or to every configured service host over the control topic (a
 * set of replies). It deserializes the reply envelope, logs any errors the remote side reported,
 * and turns the table or list inside it into model objects through the table parser. Failures come
 * back as a failed Result rather than an exception, except for argument checks, which throw before
 * anything is sent.
 */
using System.Collections.Concurrent;
using Core;
using Core.Exceptions;
using Core.Extensions;
using Core.Serialization;
using Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MqConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Configuration;
using Shared.Models;
using Shared.Models.Status;
using Shared.Services.Constraints;
using Shared.Services.Responses;
using Shared.Services.Responses.DataSources;
using Shared.Services.Responses.Parsers;
using Shared.Services.Responses.Table;
using Shared.Services.Responses.Workloads;
using Task = System.Threading.Tasks.Task;

namespace Shared.Services;
/// <summary>
/// Holds no state other than the injected collaborators, so calls do not depend on one another and
/// may run in any order.
/// </summary>
public class AnalyticService:IAnalyticService
{
    /// <summary>
    /// Used in two ways: SendAsync with a queue name returns one reply string, and the overloads
    /// that take the host list and control topic return an object carrying Succeeded plus every
    /// reply received.
    /// </summary>
    private readonly IMqService _service;
    /// <summary>
    /// Supplies the request queue name, the service host list, the control topic and the status
    /// timeout in milliseconds. It is read once from the options snapshot when the service is
    /// constructed.
    /// </summary>
    private readonly AnalyticOptions _options;
    /// <summary>
    /// Turns the TableDataResult in a reply envelope into a list of typed rows. Every table-shaped
    /// reply in this class goes through it.
    /// </summary>
    private readonly ITableResultParser _tableParser;
    private readonly ISerializer _serializer;
    private readonly ILogger<AnalyticService> _logger;
    /// <summary>
    /// Each dependency is null-checked so a misconfigured container fails at construction instead
    /// of on the first request.
    /// </summary>
    public AnalyticService(IMqService service, IOptionsSnapshot<AnalyticOptions> optionsAccessor, ITableResultParser tableParser, ISerializer serializer, ILoggerFactory loggerFactory)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
        _options = optionsAccessor?.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
        _tableParser = tableParser ?? throw new ArgumentNullException(nameof(tableParser));
        _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        // A null factory short-circuits through ?. to null, so it is reported as a missing
        // loggerFactory argument.
        _logger = loggerFactory?.CreateLogger<AnalyticService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
    }



    /// <summary>
    /// Runs a fixed script request on the single request queue and maps each returned row to a
    /// system model.
    /// </summary>
    public async Task<Result<IList<Models.System>>> GetSystemsAsync()
    {
        var request = @"{""request"":""execute-script"",""requestParams"":{""category"":""DAS Retrieval Scripts"",""view"":""System Attributes""}}";

        var response = await _service.SendAsync(request, _options.AnalyticRequestQueue);
        // A null or empty reply means nothing usable came back, for example on a timeout, so no
        // deserialization is attempted.
        if (string.IsNullOrEmpty(response))
        {
            _logger.LogDebug("No systems returned from request.");

            return Result<IList<Models.System>>.Failure(new Exception("No response from Automated Analytics"));
        }

        // Everything from deserialization to row mapping sits inside this try, so a malformed
        // reply or a parser error becomes a failed Result instead of escaping to the caller.
        try
        {
            var result = _serializer.Deserialize<ResultResponse<TableDataResult>>(response);
            _logger.LogDebug($"Received system list response from '{result.Host}'.");
            _logger.LogTrace(response);

            // Unlike most other calls, the status is checked before the remote log errors. A
            // failed reply therefore returns without logging those errors.
            if (!result.Succeeded)
            {
                _logger.LogError($"Error status '{result.Status}' received retrieving system list from '{result.Host}': {result.ErrorMessage}");

                return Result<IList<Models.System>>.Failure(new Exception(result.ErrorMessage));
            }

            if (result.Logs.HasErrors)
            {
                _logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
            }

            // Id and SecondaryId both take the row Guid. VirtualTypes splits the comma list, drops
            // empty entries and trims each part, so "x, y,,z" becomes ["x","y","z"]. A null
            // ExtendedProperties leaves VirtualTypes null.
            var systems = (await _tableParser.ParseAsync<SystemResult>(result.Result)).Select(x => new Models.System
            {
                Id = x.Guid,
                SecondaryId = x.Guid,
                Name = x.Name,
                Type = x.Environment, 
                Platform = x.SystemType,
                VirtualTypes = x.ExtendedProperties?.Split(new string[]{","},StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList(),
                CapacityPlansSupported = x.CpSupported,
                PerformanceMonitorSupported = x.PmSupported
            }).ToList();

            _logger.LogDebug($"Returning {systems.Count} systems.");

            return Result<IList<Models.System>>.Success(systems);
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IList<Models.System>>.Failure(exception);
        }
    }

    /// <summary>
    /// Returns a bare "interval" property fragment, with no surrounding braces, meant to be spliced
    /// into a request's inputs object after a comma.
    /// </summary>
    protected string GetIntervalParameter(IInterval interval)
    {
        // A time interval becomes an object holding Unix-millisecond start and end values. A start
        // one second after the epoch, for instance, is written as 1000.
        if (interval is TimeInterval timeInterval)
        {
            return
                $@"""interval"":{{""start"":{timeInterval.StartTime.ToUnixTimeMilliseconds()},""end"":{timeInterval.EndTime.ToUnixTimeMilliseconds()}}}";
        }

        // A defined interval is sent by name as a JSON string, escaped so quotes or backslashes in
        // the name cannot break the request.
        if (interval is DefinedInterval definedInterval)
        {
            return $@"""interval"":""{EscapeJson(definedInterval.Name)}""";
        }

        // Any other implementation is logged and rejected. A null interval would fail on GetType,
        // which is why the public callers check for null first.
        var intervalType = interval.GetType().Name;
        _logger.LogError($"Unknown interval type '{intervalType}'.");

        throw new NotSupportedException($"Interval type '{intervalType}' is not supported.");
    }

    /// <summary>
    /// JsonConvert.ToString returns a quoted, escaped JSON string literal, and the outer quotes are
    /// cut off so the result can sit between quotes already present in a template. For example, a"b
    /// becomes "a\"b", which becomes a\"b. Null is treated as empty and yields an empty string.
    /// </summary>
    private static string EscapeJson(string? value)
    {
        var quoted = JsonConvert.ToString(value ?? string.Empty);
        return quoted.Substring(1, quoted.Length - 2);
    }

    /// <summary>
    /// Builds a map from data source name to that data source's status on each host, reusing the
    /// host status call. An empty argument array means no filter.
    /// </summary>
    public async Task<Result<IDictionary<string,IList<AnalyticHostDataSourceStatus>>>> GetDataSourceStatusesAsync(params string?[] dataSources)
    {
        _logger.LogTrace("Getting data source statuses from Automated Analytics.");


        if (dataSources == null)
        {
            throw new ArgumentNullException(nameof(dataSources));
        }
        
        // A host-status failure is passed through with its errors. Partial host failures have
        // already been filtered out inside that call.
        var hosts = await GetAnalyticHostStatusesAsync();
        if (!hosts.Succeeded)
        {
            return Result<IDictionary<string, IList<AnalyticHostDataSourceStatus>>>.Failure(hosts.Errors.ToArray());
        }

        // Flattens host × data source pairs and copies the host details onto each entry. Hosts A
        // and B both reporting X, plus A reporting Y, give X → [A, B] and Y → [A].
        var dataSourceStatuses = hosts.Value
            .SelectMany(host => host.DataSources.Select(dataSource => new
            {
                dataSource.Name,
                Value = new AnalyticHostDataSourceStatus
                {
                    Host = host.Host,
                    AdminUrl = host.AdminUrl,
                    DashboardsUrl = host.DashboardsUrl,
                    IsLeader = host.IsLeader,
                    IsPrimary = !host.IsSecondary,
                    DataSource = dataSource
                }
            }))
            .GroupBy(x => x.Name)
            .Where(x => dataSources.Any() == false || dataSources.Any(d => d.Equals(x.Key, StringComparison.InvariantCultureIgnoreCase)))
            .ToDictionary(x => x.Key, x => (IList<AnalyticHostDataSourceStatus>)x.Select(s => s.Value).ToList(), StringComparer.InvariantCultureIgnoreCase);

        return Result<IDictionary<string, IList<AnalyticHostDataSourceStatus>>>.Success(dataSourceStatuses);
    }

    /// <summary>
    /// Broadcasts a status request to all configured hosts and returns one status per host that
    /// answered successfully.
    /// </summary>
    public async Task<Result<IList<AnalyticHostStatus>>> GetAnalyticHostStatusesAsync()
    {
        _logger.LogTrace("Getting status from Automated Analytics.");

        var statusRequest = @"{""request"":""get-status""}";

        // This overload waits up to AnalyticStatusTimeout milliseconds for replies from the host
        // list on the control topic.
        var response = await _service.SendAsync(statusRequest, _options.AnalyticServiceHosts, _options.AnalyticControlTopic, TimeSpan.FromMilliseconds(_options.AnalyticStatusTimeout));
        // This gives up only when the send failed and no replies arrived. If at least one host
        // answered, processing continues even though Succeeded is false.
        if (response.Succeeded == false && response.Responses.Any() == false)
        {
            _logger.LogDebug("Could not get status from Automated Analytics.");

            return Result<IList<AnalyticHostStatus>>.Failure(new Exception("Could not get status from Automated Analytics."));
        }

        var messages = response.Responses.ToList();

        _logger.LogTrace($"'{messages.Count}' values returned from Automated Analytics:");
        _logger.LogTrace(string.Join(Environment.NewLine, messages));

        try
        {
            // Starts every deserialization first and then awaits them together, so the replies are
            // parsed concurrently and the results keep the order of the messages.
            var parseTasks = messages.Select(x => _serializer.DeserializeAsync<ResultResponse<AnalyticHostStatus>>(x)).ToList();

            var parsedResults = await Task.WhenAll(parseTasks);

            // Some failures are logged but tolerated. The call fails only when every reply failed:
            // with three replies and one failure, two statuses come back as a success. With zero
            // replies, nothing fails and an empty list is returned.
            var failedResults = parsedResults.Where(x => x.Succeeded == false).ToList();
            if (failedResults.Any())
            {
                var errors = parsedResults.Select(x => new Exception(x.ErrorMessage)).ToArray();
                _logger.LogError("Error(s) received while getting host statuses.", errors.Exception());

                if (failedResults.Count == parsedResults.Length)
                {
                    return Result<IList<AnalyticHostStatus>>.Failure(errors);
                }
            }

            // Each status object gets the Host name from its envelope, because callers such as
            // GetDataSourceStatusesAsync rely on the status carrying its host.
            var results = parsedResults.Where(x => x.Succeeded).Select(x =>
            {
                x.Result.Host = x.Host;
                return x.Result;
            }).ToList();

            return Result<IList<AnalyticHostStatus>>.Success(results);
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IList<AnalyticHostStatus>>.Failure(exception);
        }
    }

    /// <summary>
    /// Shared by both virtual-machine name lookups. It sends the same script request as
    /// GetSystemWorkloadSetsAsync and accepts only table replies that contain a VM column.
    /// </summary>
    private async Task<Result<IList<VirtualMachine>>> GetVirtualMachinesAsync(string systemName, IInterval interval)
    {
        // In this interpolated verbatim string, doubled braces produce literal JSON braces and
        // doubled quotes produce literal quotes. The interval fragment supplies its own property
        // name.
        var request = $@"{{""request"":""execute-script"",""requestParams"":{{""category"":""DAS Retrieval Scripts"",""view"":""Get WLVM Data"",""inputs"":{{""system"":""{EscapeJson(systemName)}"",{GetIntervalParameter(interval)},""summary"":"""",""location"":""top"",""count"":""0""}}}}}}";

        var response = await _service.SendAsync(request, _options.AnalyticRequestQueue);
        if (string.IsNullOrEmpty(response))
        {
            var error = $@"Could not get virtual machines for system '{systemName}' from Automated Analytics.";
            _logger.LogDebug(error);

            return Result<IList<VirtualMachine>>.Failure(new Exception(error));
        }

        _logger.LogTrace("Value returned from Automated Analytics:");
        _logger.LogTrace(response);

        try
        {
            var result = await _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response);

            _logger.LogDebug($"Received workload sets for system '{systemName}' from '{result.Host}'.");

            // Remote log errors are only logged here and never fail the call on their own. Only
            // the Succeeded flag decides the outcome.
            if (result.Logs.HasErrors)
            {
                _logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
            }

            if (!result.Succeeded)
            {
                _logger.LogError($"Error status '{result.Status}' received retrieving virtual machines for system '{systemName}' from '{result.Host}': {result.ErrorMessage}");

                return Result<IList<VirtualMachine>>.Failure(new Exception(result.ErrorMessage));
            }

            // The presence of a column named VM, compared ignoring case, is what marks the table
            // as virtual-machine rows. Without it the result is a NotFoundException failure rather
            // than an empty list.
            if (result.Result.Columns.Any(x => x.Name.Equals("VM", StringComparison.OrdinalIgnoreCase)))
            {
                _logger.LogDebug($"Automated Analytics returned virtual machines for system '{systemName}'.");

                return Result<IList<VirtualMachine>>.Success(await _tableParser.ParseAsync<VirtualMachine>(result.Result));
            }

            _logger.LogDebug($"Automated Analytics did not return virtual machines for system '{systemName}'.");

            return Result<IList<VirtualMachine>>.Failure(new NotFoundException($"Virtual host/machines were not found for '{systemName}'."));
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IList<VirtualMachine>>.Failure(exception);
        }
    }

    /// <summary>
    /// Returns the distinct System values of rows whose Name equals the requested machine name,
    /// ignoring case.
    /// </summary>
    public async Task<Result<IList<string>>> GetVirtualMachineHostNamesAsync(string virtualMachineName, IInterval interval)
    {
        _logger.LogTrace($"Getting virtual machine hosts for system '{virtualMachineName}' from Automated Analytics.");

        // The trace above runs before this check, so even an empty name gets logged. The check
        // throws instead of returning a failed Result.
        if (string.IsNullOrEmpty(virtualMachineName))
        {
            throw new ArgumentNullException(nameof(virtualMachineName));
        }

        if (interval == null)
        {
            throw new ArgumentNullException(nameof(interval));
        }

        try
        {
            var workloads = await GetVirtualMachinesAsync(virtualMachineName, interval);
            if (!workloads.Succeeded)
            {
                return Result<IList<string>>.Failure(workloads.Errors.ToArray());
            }

            // Rows (vm1, hostA), (VM1, hostA) and (vm2, hostB) queried with "vm1" give [hostA].
            // Distinct uses the default case-sensitive comparer, so "hostA" and "HOSTA" would both
            // appear.
            var result = workloads.Value
                .Where(x => x.Name.Equals(virtualMachineName, StringComparison.OrdinalIgnoreCase))
                .Select(x => x.System)
                .Distinct()
                .ToList();

            return Result<IList<string>>.Success(result);
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IList<string>>.Failure(exception);
        }
    }

    /// <summary>
    /// The reverse of GetVirtualMachineHostNamesAsync: the same request filtered on System,
    /// returning the distinct machine Names hosted there.
    /// </summary>
    public async Task<Result<IList<string>>> GetVirtualMachineNamesAsync(string hostMachineName, IInterval interval)
    {
        _logger.LogTrace($"Getting virtual machines for host system '{hostMachineName}' from Automated Analytics.");

        if (string.IsNullOrEmpty(hostMachineName))
        {
            throw new ArgumentNullException(nameof(hostMachineName));
        }

        if (interval == null)
        {
            throw new ArgumentNullException(nameof(interval));
        }

        try
        {
            var virtualMachines = await GetVirtualMachinesAsync(hostMachineName, interval);
            if (!virtualMachines.Succeeded)
            {
                return Result<IList<string>>.Failure(virtualMachines.Errors.ToArray());
            }

            // Rows (vm1, hostA), (vm2, HostA) and (vm3, hostB) queried with "hosta" give [vm1,
            // vm2].
            var result = virtualMachines.Value
                .Where(x => x.System.Equals(hostMachineName, StringComparison.OrdinalIgnoreCase))
                .Select(x => x.Name)
                .Distinct()
                .ToList();

            return Result<IList<string>>.Success(result);
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IList<string>>.Failure(exception);
        }
    }

    /// <summary>
    /// Returns named groups of workloads. The reply table can take one of two shapes, and the shape
    /// decides how rows are grouped.
    /// </summary>
    public async Task<Result<IList<WorkloadSet>>> GetSystemWorkloadSetsAsync(string systemName, IInterval interval)
    {
        _logger.LogTrace($"Getting workload sets for system '{systemName}' from Automated Analytics.");

        if (string.IsNullOrEmpty(systemName))
        {
            throw new ArgumentNullException(nameof(systemName));
        }

        if (interval == null)
        {
            throw new ArgumentNullException(nameof(interval));
        }


        var request = $@"{{""request"":""execute-script"",""requestParams"":{{""category"":""DAS Retrieval Scripts"",""view"":""Get WLVM Data"",""inputs"":{{""system"":""{EscapeJson(systemName)}"",{GetIntervalParameter(interval)},""summary"":"""",""location"":""top"",""count"":""0""}}}}}}";

        var response = await _service.SendAsync(request, _options.AnalyticRequestQueue);
        if (string.IsNullOrEmpty(response))
        {
            var error = $@"Could not get workloads for system '{systemName}' from Automated Analytics.";
            _logger.LogDebug(error);

            return Result<IList<WorkloadSet>>.Failure(new Exception(error));
        }
        
        _logger.LogTrace("Value returned from Automated Analytics:");
        _logger.LogTrace(response);

        try
        {
            var result = await _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response);

            _logger.LogDebug($"Received workload sets for system '{systemName}' from '{result.Host}'.");

            if (result.Logs.HasErrors)
            {
                _logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
            }
            
            if (!result.Succeeded)
            {
                _logger.LogError($"Error status '{result.Status}' received retrieving workload sets for system '{systemName}' from '{result.Host}': {result.ErrorMessage}");

                return Result<IList<WorkloadSet>>.Failure(new Exception(result.ErrorMessage));
            }


            // A VM column means the rows are virtual machines. They are grouped by their System,
            // so each host becomes a set whose workloads are the machine names.
            if (result.Result.Columns.Any(x=> x.Name.Equals("VM",StringComparison.OrdinalIgnoreCase)))
            {
                _logger.LogDebug($"Automated Analytics returned virtual machines for system '{systemName}'.");

                var virtualMachines = await _tableParser.ParseAsync<VirtualMachine>(result.Result);

                // GroupBy keeps groups in the order their keys first appear. Rows (hostA, vm1),
                // (hostB, vm2), (hostA, vm3) give the sets hostA [vm1, vm3] and hostB [vm2].
                var virtualMachineSets = virtualMachines
                    .GroupBy(x => x.System)
                    .Select(x => new WorkloadSet
                    {
                        Name = x.Key,
                        Workloads = x.Select(w => new Models.Workload
                        {
                            Name = w.Name
                        }).ToList()
                    }).ToList();

                return Result<IList<WorkloadSet>>.Success(virtualMachineSets);
            }


            // Without a VM column, the rows are parsed as workload records and grouped by their
            // WorkloadSet value instead.
            var workloads = await _tableParser.ParseAsync<Shared.Services.Responses.Workloads.Workload>(result.Result);

            var workloadSets = workloads
                .GroupBy(x => x.WorkloadSet)
                .Select(x => new WorkloadSet
                {
                    Name = x.Key,
                    Workloads = x.Select(w => new Models.Workload
                    {
                        Name = w.Name
                    }).ToList()
                }).ToList();
            
            return Result<IList<WorkloadSet>>.Success(workloadSets);
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IList<WorkloadSet>>.Failure(exception);
        }
    }

    /// <summary>
    /// Requests the groups under a parent group. A null parent is sent as an empty "from" value
    /// because EscapeJson maps null to an empty string.
    /// </summary>
    public async Task<Result<IList<SystemGroupResult>>> GetSystemGroupsAsync(string? parentGroupName)
    {
        var request = $@"{{""request"":""get-groups"",""requestParams"":{{""from"":""{EscapeJson(parentGroupName)}""}}}}";

        var response = await _service.SendAsync(request, _options.AnalyticRequestQueue);
        if (string.IsNullOrEmpty(response))
        {
            _logger.LogDebug($"Could not get system groups from Automated Analytics.");

            return Result<IList<SystemGroupResult>>.Failure(new Exception($"Could not get system groups from Automated Analytics."));
        }

        _logger.LogTrace("Value returned from Automated Analytics:");
        _logger.LogTrace(response);

        try
        {
            // This reply carries a list of groups directly instead of a table, so it is
            // deserialized straight into SystemGroupResult objects and the table parser is not
            // used.
            var result = await _serializer.DeserializeAsync<ResultResponse<IList<SystemGroupResult>>>(response);
            if (result.Logs.HasErrors)
            {
                _logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
            }

            if (!result.Succeeded)
            {
                return Result<IList<SystemGroupResult>>.Failure(new Exception(result.ErrorMessage));
            }


            return Result<IList<SystemGroupResult>>.Success(result.Result);
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IList<SystemGroupResult>>.Failure(exception);
        }
    }

    /// <summary>
    /// Reads the license script's table and returns its first row as the status.
    /// </summary>
    public async Task<Result<LicenseStatus>> GetLicenseStatusAsync()
    {
        var request = @"{""request"":""execute-script"",""requestParams"":{""category"":""DAS Retrieval Scripts"",""view"":""License Key Count""}}";

        var response = await _service.SendAsync(request, _options.AnalyticRequestQueue);
        if (string.IsNullOrEmpty(response))
        {
            _logger.LogDebug($"Could not get license status of Automated Analytics.");

            return Result<LicenseStatus>.Failure(new Exception($"Could not get license status of Automated Analytics."));
        }

        _logger.LogTrace("Value returned from Automated Analytics:");
        _logger.LogTrace(response);

        try
        {
            var result = await _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response);
            if (result.Logs.HasErrors)
            {
                _logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
            }

            if (!result.Succeeded)
            {
                return Result<LicenseStatus>.Failure(new Exception(result.ErrorMessage));
            }


            // An empty table makes FirstOrDefault return null, and that null is returned as a
            // successful value, so callers must allow for it.
            var status = (await _tableParser.ParseAsync<LicenseStatus>(result.Result)).FirstOrDefault();

            return Result<LicenseStatus>.Success(status);
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<LicenseStatus>.Failure(exception);
        }
    }

    /// <summary>
    /// Sends the key to the license script and judges success from the status text in the first
    /// returned row, not from the envelope alone.
    /// </summary>
    public async Task<Result> SaveLicenseKeyAsync(string licenseKey)
    {
        if (string.IsNullOrEmpty(licenseKey))
        {
            throw new ArgumentNullException(nameof(licenseKey));
        }

        var request = $@"{{""request"":""execute-script"",""requestParams"":{{""category"":""DAS Retrieval Scripts"",""view"":""Set License"",""inputs"":{{""license"":""{EscapeJson(licenseKey)}""}}}}}}";

        var response = await _service.SendAsync(request, _options.AnalyticRequestQueue);
        if (string.IsNullOrEmpty(response))
        {
            _logger.LogDebug($"Could not set license key of Automated Analytics.");

            return Result.Failure(new Exception($"Could not set license key of Automated Analytics."));
        }

        _logger.LogTrace("Value returned from Automated Analytics:");
        _logger.LogTrace(response);

        try
        {
            var result = await _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response);

            if (result.Logs.HasErrors)
            {
                _logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
            }

            if (!result.Succeeded)
            {
                return Result.Failure(new Exception(result.ErrorMessage));
            }


            var status = (await _tableParser.ParseAsync<SetLicense>(result.Result)).FirstOrDefault();
            // Success requires an exact, case-sensitive match of this message. Any other text, or
            // no row at all, counts as a failure.
            if (status?.Status == "License installed successfully.")
            {
                _logger.LogDebug($"License key successfully set.  Expires: {status.Expires}");

                return Result.Success;
            }

            _logger.LogDebug($"Failed to save license key: {status?.Status}");

            // The remote status text becomes the error message when there is one. A missing row or
            // an empty status falls back to a generic message.
            return string.IsNullOrEmpty(status?.Status) ? Result.Failure(new Exception($"Failed to save license key to Automated Analytics due to unknown error.")) : Result.Failure(new Exception(status.Status));
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result.Failure(exception);
        }
    }

    /// <summary>
    /// Asks every host to refresh one data source, then checks which hosts did not recognise it.
    /// </summary>
    public async Task<Result> RefreshDataSourceAsync(string? name)
    {
        _logger.LogTrace($"Refreshing data source '{name}' in Automated Analytics.");

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        var request = $@"{{""request"":""execute-script"",""requestParams"":{{""category"":""DAS Retrieval Scripts"",""view"":""Datasource Management"",""inputs"":{{""action"":""refresh"",""datasource"":""{EscapeJson(name)}""}}}}}}";

        // Sent to all hosts because the refresh must reach each of them. The failure rules match
        // GetAnalyticHostStatusesAsync: only a failed send with no replies stops here.
        var response = await _service.SendAsync(request, _options.AnalyticServiceHosts, _options.AnalyticControlTopic, TimeSpan.FromMilliseconds(_options.AnalyticStatusTimeout));
        if (response.Succeeded == false && response.Responses.Any() == false)
        {
            var error = $@"Could not refresh data source '{name}' in Automated Analytics.";
            _logger.LogDebug(error);

            return Result.Failure(new Exception(error));
        }

        var messages = response.Responses.ToList();

        _logger.LogTrace($"'{messages.Count}' values returned from Automated Analytics:");
        _logger.LogTrace(string.Join(Environment.NewLine, messages));

        try
        {
            var parseTasks = messages.Select(x => _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(x)).ToList();

            var parsedResults = await Task.WhenAll(parseTasks);

            var failedResults = parsedResults.Where(x => x.Succeeded == false).ToList();
            if (failedResults.Any())
            {
                var errors = parsedResults.Select(x => new Exception(x.ErrorMessage)).ToArray();
                _logger.LogError("Error(s) received while refreshing data source.", errors.Exception());

                if (failedResults.Count == parsedResults.Length)
                {
                    return Result.Failure(errors);
                }
            }

            // Only successful replies are parsed, and each is reduced to its host plus first row.
            // A row with a null Result is not counted as unknown, because the ?. comparison is
            // false.
            var parsedRefreshDataSources = await Task.WhenAll(parsedResults.Where(x=> x.Succeeded).Select(ParseRefreshDataSource).ToList());
            // An UnKnown action is taken to mean that host does not have the named data source.
            var unknownDataSources = parsedRefreshDataSources.Where(x => x.Result?.Action == DataSourceManagementAction.UnKnown).ToList();

            if(unknownDataSources.Any())
            {
                // The name is treated as missing only when every parsed reply reports UnKnown,
                // including the single-reply case. If three hosts answer and one reports UnKnown,
                // the call logs the warning and succeeds; if both of two hosts report UnKnown, it
                // fails.
                if (parsedRefreshDataSources.Length > 1 && parsedRefreshDataSources.Length != unknownDataSources.Count)
                {
                    _logger.LogWarning($"Automated Analytics is not synced.  The following hosts do not have data source '{name}': [{string.Join(",",unknownDataSources.Select(x => x.Host))}]");
                }
                else
                {
                    // This NotFoundException is caught by the handler below, so callers receive it
                    // inside a failed Result rather than as a thrown exception.
                    throw new NotFoundException($"Data source '{name}' was not found.");
                }
            }

            return Result.Success;
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result.Failure(exception);
        }
    }

    /// <summary>
    /// Pairs the host that answered with the first parsed row of its refresh table, so unknown
    /// replies can be reported by host.
    /// </summary>
    private class ParsedRefreshDataSource
    {
        public string? Host { get; set; }
        public RefreshDataSource? Result { get; set; }
    }
    /// <summary>
    /// Used as a method group in Select, which yields one task per reply so they can be awaited
    /// together with Task.WhenAll.
    /// </summary>
    private async Task<ParsedRefreshDataSource> ParseRefreshDataSource(ResultResponse<TableDataResult> response)
    {
        return new ParsedRefreshDataSource
        {
            Host = response.Host,
            Result = (await _tableParser.ParseAsync<RefreshDataSource>(response.Result)).FirstOrDefault()
        };
    }

    /// <summary>
    /// Sends the same refresh script with an empty datasource input. Unlike the single refresh, it
    /// never fails because of unknown rows.
    /// </summary>
    public async Task<Result> RefreshAllDataSourcesAsync()
    {
        _logger.LogTrace($"Refreshing all data sources in Automated Analytics.");
        
        var request = $@"{{""request"":""execute-script"",""requestParams"":{{""category"":""DAS Retrieval Scripts"",""view"":""Datasource Management"",""inputs"":{{""action"":""refresh"",""datasource"":""""}}}}}}";

        var response = await _service.SendAsync(request, _options.AnalyticServiceHosts, _options.AnalyticControlTopic, TimeSpan.FromMilliseconds(_options.AnalyticStatusTimeout));
        if (response.Succeeded == false && response.Responses.Any() == false)
        {
            _logger.LogDebug($"Could not refresh all data sources in Automated Analytics.");

            return Result.Failure(new Exception($"Could not refresh all data sources in Automated Analytics."));
        }

        var messages = response.Responses.ToList();

        _logger.LogTrace($"'{messages.Count}' values returned from Automated Analytics:");
        _logger.LogTrace(string.Join(Environment.NewLine, messages));

        try
        {
            var parseTasks = messages.Select(x => _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(x)).ToList();

            var results = await Task.WhenAll(parseTasks);

            var failedResults = results.Where(x => x.Succeeded == false).ToList();
            if (failedResults.Any())
            {
                var errors = results.Select(x => new Exception(x.ErrorMessage)).ToArray();
                _logger.LogError("Error(s) received while refreshing data sources.", errors.Exception());

                if (failedResults.Count == results.Length)
                {
                    return Result.Failure(errors);
                }
            }

            // Unknown actions are collected only from successful replies. The warning below
            // requires more than one reply in total, and that count includes replies that failed.
            var unknownDataSources = (await Task.WhenAll(results.Where(x=> x.Succeeded).Select(ParseRefreshDataSource).ToList())).Where(x => x.Result?.Action == DataSourceManagementAction.UnKnown).ToList();
            if (unknownDataSources.Any() && results.Length > 1)
            {
                _logger.LogWarning($"Automated Analytics is not synced.  The following hosts have unknown data sources: [{string.Join(",",unknownDataSources.Select(x => x.Host))}]");
            }

            return Result.Success;
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result.Failure(exception);
        }
    }

    /// <summary>
    /// Looks up the properties of one virtual machine and returns the first row, or null when the
    /// table is empty.
    /// </summary>
    public async Task<Result<VirtualMachineSettings>> GetVirtualMachineSettingsAsync(string virtualMachineName)
    {
        _logger.LogTrace($"Getting virtual machine settings for system '{virtualMachineName}' from Automated Analytics.");

        if (string.IsNullOrEmpty(virtualMachineName))
        {
            throw new ArgumentNullException(nameof(virtualMachineName));
        }

        // Unlike the other calls, the send also sits inside this try, so an exception thrown by
        // SendAsync comes back as a failed Result as well.
        try
        {
            var request = $@"{{""request"":""execute-script"",""requestParams"":{{""category"":""DAS Retrieval Scripts"",""view"":""VMware VirtualMachine Properties"",""inputs"":{{""object"":""{EscapeJson(virtualMachineName)}""}}}}}}";

            var response = await _service.SendAsync(request, _options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $@"Could not get virtual machine settings for system '{virtualMachineName}' from Automated Analytics.";
                _logger.LogDebug(error);

                return Result<VirtualMachineSettings>.Failure(new Exception(error));
            }
        
            _logger.LogTrace("Value returned from Automated Analytics:");
            _logger.LogTrace(response);
        
            var result = await _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response);

            _logger.LogDebug($"Received settings from '{result.Host}'.");

            if (result.Logs.HasErrors)
            {
                _logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
            }
            
            if (!result.Succeeded)
            {
                _logger.LogError($"Error status '{result.Status}' received getting virtual machine settings from '{result.Host}': {result.ErrorMessage}");

                return Result<VirtualMachineSettings>.Failure(new Exception(result.ErrorMessage));
            }

            return Result<VirtualMachineSettings>.Success((await _tableParser.ParseAsync<VirtualMachineSettings>(result.Result)).FirstOrDefault());
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<VirtualMachineSettings>.Failure(exception);
        }
    }

    /// <summary>
    /// Lists point sizes by copying the Name, Value and Interval of each returned row into a
    /// PointSize model.
    /// </summary>
    public async Task<Result<IList<PointSize>>> GetDataSourceModulePointSizesAsync()
    {
        _logger.LogTrace($"Getting all active data source module point sizes from Automated Analytics.");

        var request =
            @"{""request"":""execute-script"",""requestParams"":{""category"":""DAS Retrieval Scripts"",""view"":""Datasource Point Sizes""}}";

        var response = await _service.SendAsync(request, _options.AnalyticRequestQueue);
        if (string.IsNullOrEmpty(response))
        {
            _logger.LogDebug($"Could not get active data source module point sizes from Automated Analytics.");

            return Result<IList<PointSize>>.Failure(new Exception(
                $"Could not get active data source module point sizes from Automated Analytics."));
        }

        _logger.LogTrace("Value returned from Automated Analytics:");
        _logger.LogTrace(response);

        try
        {
            var result = await _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response);
            _logger.LogDebug($"Received data source module point sizes from '{result.Host}'.");

            if (result.Logs.HasErrors)
            {
                _logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine +
                                 string.Join(Environment.NewLine, result.Logs.Errors));
            }

            if (!result.Succeeded)
            {
                _logger.LogError($"Error status '{result.Status}' received retrieving active data source module point sizes from '{result.Host}': {result.ErrorMessage}");

                return Result<IList<PointSize>>.Failure(new Exception(result.ErrorMessage));
            }

            var dataSources =
                await _tableParser.ParseAsync<DataSourceModulePointSize>(result
                    .Result);

            var results = dataSources.Select(x => new PointSize
            {
                Name = x.Name,
                Value = x.Value,
                Interval = x.Interval
            }).ToList();

            return Result<IList<PointSize>>.Success(results);
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IList<PointSize>>.Failure(exception);
        }
    }
    
    /// <summary>
    /// Fetches one system's attribute metric and turns its rows into a label → value dictionary.
    /// </summary>
    public async Task<Result<IDictionary<string,string>>> GetSystemPropertiesAsync(string systemName, IInterval interval)
    {
        _logger.LogTrace($"Getting properties for system '{systemName}' from Automated Analytics.");

        if (string.IsNullOrEmpty(systemName))
        {
            throw new ArgumentNullException(nameof(systemName));
        }

        if (interval == null)
        {
            throw new ArgumentNullException(nameof(interval));
        }
        
        var request = $@"{{""request"":""execute-script"",""requestParams"":{{""category"":""DAS Retrieval Scripts"",""view"":""Get System Data"",""inputs"":{{""object"":""{EscapeJson(systemName)}"",""metric"":""/Performance Monitor/System Attributes"",{GetIntervalParameter(interval)},""location"":""top"",""count"":""0""}}}}}}";

        var response = await _service.SendAsync(request, _options.AnalyticRequestQueue);
        if (string.IsNullOrEmpty(response))
        {
            var error =$@"Could not get properties for system '{systemName}' from Automated Analytics.";
            _logger.LogDebug(error);

            return Result<IDictionary<string,string>>.Failure(new Exception(error));
        }
        
        _logger.LogTrace("Value returned from Automated Analytics:");
        _logger.LogTrace(response);
        
        try
        {
            var result = await _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response);
            
            if (result.Logs.HasErrors)
            {
                _logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
            }
            
            if (!result.Succeeded)
            {
                return Result<IDictionary<string,string>>.Failure(new Exception(result.ErrorMessage));
            }

            // ToDictionary uses the default case-sensitive comparer. A repeated or null label
            // throws, and the handler below returns that exception as a failure.
            var properties =
                (await _tableParser.ParseAsync<SystemPropertiesResult>(result.Result)).ToDictionary(x=> x.Label,x=> x.Value);

            return Result<IDictionary<string,string>>.Success(properties);
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IDictionary<string,string>>.Failure(exception);
        }
    }

    /// <summary>
    /// Asks the hosts for their service status and returns the sync table carried by the primary
    /// host's reply.
    /// </summary>
    public async Task<Result<IList<AnalyticSyncStatus>>> GetSynchronizationStatusAsync()
    {
        _logger.LogTrace("Getting synchronization status from Automated Analytics.");

        var syncRequest = @"{""request"":""get-service-status""}";

        // This overload also takes a callback that receives each reply body. The callback returns
        // true only for a successful reply from a Primary node; how the result is used is decided
        // inside SendAsync.
        var response = await _service.SendAsync(syncRequest,
            _options.AnalyticControlTopic,
            (messageBody) =>
            {
                var status =
                    _serializer.Deserialize<AnalyticSyncStatusResponse>(messageBody);

                return status.Succeeded && status.ServiceNode == ServiceNode.Primary;
            },
            _options.AnalyticServiceHosts,
            TimeSpan.FromMilliseconds(_options.AnalyticStatusTimeout));
        if (response.Succeeded == false && response.Responses.Any() == false)
        {
            _logger.LogDebug("Could not get synchronization status from Automated Analytics.");

            return Result<IList<AnalyticSyncStatus>>.Failure(new Exception("Could not get synchronization status from Automated Analytics."));
        }

        var messages = response.Responses.ToList();

        _logger.LogTrace($"'{messages.Count}' values returned from Automated Analytics:");
        _logger.LogTrace(string.Join(Environment.NewLine, messages));

        try
        {
            var results =
                await Task.WhenAll(messages.Select(x => _serializer.DeserializeAsync<AnalyticSyncStatusResponse>(x)).ToList());

            var failedResults = results.Where(x => x.Succeeded == false).ToList();
            if (failedResults.Any())
            {
                var errors = results.Select(x => new Exception(x.ErrorMessage)).ToArray();
                _logger.LogError("Error(s) received while getting sync statuses.", errors.Exception());

                // As with host statuses, a failure here requires every reply to have failed.
                // Otherwise the call moves on to look for a primary.
                if (failedResults.Count == results.Length)
                {
                    return Result<IList<AnalyticSyncStatus>>.Failure(errors);
                }
            }

            // The primary is searched for among all parsed replies, and only the first Primary
            // found is used. Zero replies with a successful send also end in the failure below.
            var primaryServiceHost = results.FirstOrDefault(x=> x.ServiceNode == ServiceNode.Primary);
            if (primaryServiceHost == null)
            {
                _logger.LogError($"Automated Analytics returned {results.Length} but all were Secondary.  No Primary found.");
                    
                return Result<IList<AnalyticSyncStatus>>.Failure(new Exception("No primary Automated Analytics found."));
            }
            
            return Result<IList<AnalyticSyncStatus>>.Success(await _tableParser.ParseAsync<AnalyticSyncStatus>(primaryServiceHost.Result));
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IList<AnalyticSyncStatus>>.Failure(exception);
        }
    }

    /// <summary>
    /// Broadcasts a restore request to all hosts. This overload is called without a timeout
    /// argument.
    /// </summary>
    public async Task<Result> SynchronizeAsync()
    {
        _logger.LogTrace("Synchronizing Automated Analytics.");
        
        var request = @"{""request"":""set-service-restore""}";

        var response = await _service.SendAsync(request, _options.AnalyticServiceHosts, _options.AnalyticControlTopic);
        if (response.Succeeded == false && response.Responses.Any() == false)
        {
            _logger.LogDebug("Could not synchronize Automated Analytics.");

            return Result.Failure(new Exception("Could not synchronize Automated Analytics."));
        }

        var messages = response.Responses.ToList();

        _logger.LogTrace($"'{messages.Count}' values returned from Automated Analytics:");
        _logger.LogTrace(string.Join(Environment.NewLine, messages));

        try
        {
            var results = await Task.WhenAll(messages.Select(x => _serializer.DeserializeAsync<AnalyticSyncResponse>(x)).ToList());

            // Stricter than the status calls: a single failed reply fails the whole call. Zero
            // replies with a successful send count as success.
            if (results.ToList().Where(x => x.Succeeded == false).ToList().Any())
            {
                var errors = results.Select(x => new Exception(x.ErrorMessage)).ToArray();
                _logger.LogError("Error(s) received while synchronizing.", errors.Exception());

                return Result.Failure(errors);
            }
            
            return Result.Success;
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result.Failure(exception);
        }
    }

    /// <summary>
    /// Reads the hosts metric of a cluster and returns only the Name of each row, in table order.
    /// It passes a count of 9999 where the other scripts pass 0.
    /// </summary>
    public async Task<Result<IList<string>>> GetClusterHostNamesAsync(string clusterName, IInterval interval)
    {
        _logger.LogTrace($"Getting cluster hosts for system '{clusterName}' from Automated Analytics.");

        if (string.IsNullOrEmpty(clusterName))
        {
            throw new ArgumentNullException(nameof(clusterName));
        }

        if (interval == null)
        {
            throw new ArgumentNullException(nameof(interval));
        }


        var request = $@"{{""request"":""execute-script"",""requestParams"":{{""category"":""DAS Retrieval Scripts"",""view"":""Get System Data"",""inputs"":{{""object"":""{EscapeJson(clusterName)}"",""metric"":""/Config/Hosts"",{GetIntervalParameter(interval)},""location"":""top"",""count"":""9999""}}}}}}";

        var response = await _service.SendAsync(request, _options.AnalyticRequestQueue);
        if (string.IsNullOrEmpty(response))
        {
            var error = $@"Could not get cluster hosts for system '{clusterName}' from Automated Analytics.";
            _logger.LogDebug(error);

            return Result<IList<string>>.Failure(new Exception(error));
        }
        
        _logger.LogTrace("Value returned from Automated Analytics:");
        _logger.LogTrace(response);

        try
        {
            var result = await _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response);

            _logger.LogDebug($"Received cluster hosts for system '{clusterName}' from '{result.Host}'.");

            if (result.Logs.HasErrors)
            {
                _logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
            }

            if (!result.Succeeded)
            {
                _logger.LogError($"Error status '{result.Status}' received retrieving cluster hosts for system '{clusterName}' from '{result.Host}': {result.ErrorMessage}");

                return Result<IList<string>>.Failure(new Exception(result.ErrorMessage));
            }

            // Rows are parsed as the response-side System type, not the Models.System built in
            // GetSystemsAsync. An empty table gives an empty list as a success.
            return Result<IList<string>>.Success((await _tableParser.ParseAsync<Shared.Services.Responses.System>(result.Result)).Select(x => x.Name).ToList());
        }
        catch (Exception exception)
        {
            _logger.LogError("Failed to parse result returned from Automated Analytics.", exception);

            return Result<IList<string>>.Failure(exception);
        }
    }
}
