/*
 * Wraps another plan service so that create, update and delete leave an audit trail, while reads,
 * validation and lookups of valid systems, controllers, disks, workloads and virtual machines are
 * passed straight to the inner service. Each audited call reads the caller's username, client id,
 * remote IP and endpoint type before doing any work. It then calls the inner service and writes
 * one success or failure event through the audit logger, chosen by Result.Succeeded. It also
 * writes an application log line. An exception from the audited call is recorded as a failure
 * event carrying the exception message and then rethrown, so callers see the same outcome as
 * without the wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Predictor.Models.Plan;
using Predictor.Services;
using Predictor.Models;
using Predictor.Models.Profile;
using Microsoft.Extensions.Logging;
using Shared.Models;
using Predictor.Api.Events;

namespace Predictor.Api.Services;

/// <summary>
/// Audit-enhanced wrapper around the plan service that logs all plan management operations.
/// </summary>
public class AuditPlanService : IPlanService
{
    /// <summary>
    /// Every public member ends in a call on this instance; the wrapper keeps no plan data of its
    /// own.
    /// </summary>
    private readonly IPlanService _innerService;
    private readonly IPlanManagementAuditLogger _auditLogger;
    private readonly IAuditContextService _auditContext;
    private readonly ILogger<AuditPlanService> _logger;

    public AuditPlanService(
        IPlanService innerService, 
        IPlanManagementAuditLogger auditLogger,
        IAuditContextService auditContext,
        ILogger<AuditPlanService> logger)
    {
        // Null dependencies are rejected here once, so no method below has to check them.
        _innerService = innerService ?? throw new ArgumentNullException(nameof(innerService));
        _auditLogger = auditLogger ?? throw new ArgumentNullException(nameof(auditLogger));
        _auditContext = auditContext ?? throw new ArgumentNullException(nameof(auditContext));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public Task<IList<PredictionPlan>> GetAllPlansAsync()
    {
        // Reads are neither audited nor logged, only forwarded.
        return _innerService.GetAllPlansAsync();
    }

    public Task<IList<PredictionPlan>> FindAsync(FilteringConstraints<PredictionPlan>? filtering = null, SortingConstraints? sorting = null)
    {
        return _innerService.FindAsync(filtering, sorting);
    }

    public Task<PredictionPlan> FindPlanByIdAsync(int id)
    {
        return _innerService.FindPlanByIdAsync(id);
    }

    public async Task<Result> CreatePlanAsync(PredictionPlan plan)
    {
        if (plan == null) 
            throw new ArgumentNullException(nameof(plan));

        // Get audit context information using HTTP context accessor
        var username = _auditContext.GetCurrentUsername();
        // The context values are captured once, before the inner call, so the success, failure and
        // exception events for one request all carry the same caller details.
        var clientId = _auditContext.GetCurrentClientId();
        var remoteIp = _auditContext.GetRemoteIpAddress();
        var endpoint = _auditContext.GetEndpointType();

        _logger.LogInformation("Creating plan '{PlanName}' by user '{Username}'", plan.Name, username);

        try
        {
            // Only this call and the audit writes after it sit inside the try; the null check and
            // context reads above it can throw without producing a failure event.
            var result = await _innerService.CreatePlanAsync(plan);
            
            if (result.Succeeded)
            {
                // Log successful creation with separate event type
                var successEvent = new CreatePlanSuccessEvent(
                    username: username,
                    planId: plan.Id,
                    planName: plan.Name ?? "Unknown",
                    clientId: clientId,
                    endpointType: endpoint,
                    remoteIp: remoteIp);

                // An exception thrown while writing this event is caught by the catch below in the
                // same way as one from the inner service.
                await _auditLogger.LogEventAsync(successEvent);
                
                _logger.LogInformation("Successfully created plan '{PlanName}' (ID: {PlanId}) by user '{Username}'", 
                    plan.Name, plan.Id, username);
            }
            else
            {
                // Log failed creation with failure event type
                var failureEvent = new CreatePlanFailureEvent(
                    username: username,
                    planName: plan.Name ?? "Unknown",
                    errorMessage: GetErrorMessage(result),
                    clientId: clientId,
                    endpointType: endpoint,
                    remoteIp: remoteIp);

                await _auditLogger.LogEventAsync(failureEvent);
                
                // The error text is built a second time for the log line, by joining the Result's
                // error messages with "; ".
                _logger.LogWarning("Failed to create plan '{PlanName}' by user '{Username}': {Error}", 
                    plan.Name, username, GetErrorMessage(result));
            }

            return result;
        }
        catch (Exception ex)
        {
            // Log exception as failure event
            var failureEvent = new CreatePlanFailureEvent(
                username: username,
                planName: plan.Name ?? "Unknown",
                errorMessage: ex.Message,
                clientId: clientId,
                endpointType: endpoint,
                remoteIp: remoteIp);

            // The failure event is written before rethrowing, so a crash in the inner service is
            // still recorded.
            await _auditLogger.LogEventAsync(failureEvent);
            
            _logger.LogError(ex, "Exception occurred while creating plan '{PlanName}' by user '{Username}'", 
                plan.Name, username);
            
            // A bare throw keeps the original exception and its stack trace for the caller.
            throw;
        }
    }

    public async Task<Result> UpdatePlanAsync(PredictionPlan plan)
    {
        if (plan == null) 
            throw new ArgumentNullException(nameof(plan));

        // Get audit context information using HTTP context accessor
        var username = _auditContext.GetCurrentUsername();
        var clientId = _auditContext.GetCurrentClientId();
        var remoteIp = _auditContext.GetRemoteIpAddress();
        var endpoint = _auditContext.GetEndpointType();

        _logger.LogInformation("Updating plan '{PlanName}' (ID: {PlanId}) by user '{Username}'", 
            plan.Name, plan.Id, username);

        try
        {
            // Get original plan for change tracking
            PredictionPlan? originalPlan = null;
            // The lookup has its own try so that a failing read only costs the change list:
            // originalPlan stays null and the update still runs.
            try
            {
                // The stored plan is read before the inner update, so the comparison is made
                // against the state as it was before this change.
                originalPlan = await _innerService.FindPlanByIdAsync(plan.Id);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not retrieve original plan {PlanId} for change tracking", plan.Id);
            }

            var result = await _innerService.UpdatePlanAsync(plan);
            
            if (result.Succeeded)
            {
                // Determine what changed
                var changes = DetermineChanges(originalPlan, plan);
                
                // Log successful update with separate event type
                var successEvent = new UpdatePlanSuccessEvent(
                    username: username,
                    planId: plan.Id,
                    planName: plan.Name ?? "Unknown",
                    changes: changes,
                    clientId: clientId,
                    endpointType: endpoint,
                    remoteIp: remoteIp);

                await _auditLogger.LogEventAsync(successEvent);
                
                // The change descriptions are joined with ", " for the log line; the audit event
                // receives them as an array.
                _logger.LogInformation("Successfully updated plan '{PlanName}' (ID: {PlanId}) by user '{Username}'. Changes: {Changes}", 
                    plan.Name, plan.Id, username, string.Join(", ", changes));
            }
            else
            {
                // Log failed update with failure event type
                var failureEvent = new UpdatePlanFailureEvent(
                    username: username,
                    planId: plan.Id,
                    planName: plan.Name ?? "Unknown",
                    errorMessage: GetErrorMessage(result),
                    clientId: clientId,
                    endpointType: endpoint,
                    remoteIp: remoteIp);

                await _auditLogger.LogEventAsync(failureEvent);
                
                _logger.LogWarning("Failed to update plan '{PlanName}' (ID: {PlanId}) by user '{Username}': {Error}", 
                    plan.Name, plan.Id, username, GetErrorMessage(result));
            }

            return result;
        }
        catch (Exception ex)
        {
            // Log exception as failure event
            var failureEvent = new UpdatePlanFailureEvent(
                username: username,
                planId: plan.Id,
                planName: plan.Name ?? "Unknown",
                errorMessage: ex.Message,
                clientId: clientId,
                endpointType: endpoint,
                remoteIp: remoteIp);

            await _auditLogger.LogEventAsync(failureEvent);
            
            _logger.LogError(ex, "Exception occurred while updating plan '{PlanName}' (ID: {PlanId}) by user '{Username}'", 
                plan.Name, plan.Id, username);
            
            throw;
        }
    }

    public async Task<Result> DeletePlanByIdAsync(int id)
    {
        // Get audit context information using HTTP context accessor
        var username = _auditContext.GetCurrentUsername();
        // No argument check is needed here because the id is a value type; the context is captured
        // first, as in create and update.
        var clientId = _auditContext.GetCurrentClientId();
        var remoteIp = _auditContext.GetRemoteIpAddress();
        var endpoint = _auditContext.GetEndpointType();

        _logger.LogInformation("Deleting plan ID {PlanId} by user '{Username}'", id, username);

        // Get plan info before deletion to access name for auditing
        string planName = "Unknown";
        // The name is read before deleting, since it may no longer be found afterwards. A failed
        // lookup or a null plan leaves it as "Unknown", and neither case writes a failure event.
        try
        {
            var plan = await _innerService.FindPlanByIdAsync(id);
            planName = plan?.Name ?? "Unknown";
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not retrieve plan {PlanId} name before deletion", id);
        }

        // This second try covers only the delete and its audit writes, so an error from the name
        // lookup above never counts as a failed deletion.
        try
        {
            var result = await _innerService.DeletePlanByIdAsync(id);
            
            if (result.Succeeded)
            {
                // Log successful deletion with separate event type
                var successEvent = new DeletePlanSuccessEvent(
                    username: username,
                    planId: id,
                    planName: planName,
                    clientId: clientId,
                    endpointType: endpoint,
                    remoteIp: remoteIp);

                await _auditLogger.LogEventAsync(successEvent);
                
                _logger.LogInformation("Successfully deleted plan '{PlanName}' (ID: {PlanId}) by user '{Username}'", 
                    planName, id, username);
            }
            else
            {
                // Log failed deletion with failure event type
                var failureEvent = new DeletePlanFailureEvent(
                    username: username,
                    planId: id,
                    planName: planName,
                    errorMessage: GetErrorMessage(result),
                    clientId: clientId,
                    endpointType: endpoint,
                    remoteIp: remoteIp);

                await _auditLogger.LogEventAsync(failureEvent);
                
                _logger.LogWarning("Failed to delete plan '{PlanName}' (ID: {PlanId}) by user '{Username}': {Error}", 
                    planName, id, username, GetErrorMessage(result));
            }

            return result;
        }
        catch (Exception ex)
        {
            // Log exception as failure event
            var failureEvent = new DeletePlanFailureEvent(
                username: username,
                planId: id,
                planName: planName,
                errorMessage: ex.Message,
                clientId: clientId,
                endpointType: endpoint,
                remoteIp: remoteIp);

            await _auditLogger.LogEventAsync(failureEvent);
            
            _logger.LogError(ex, "Exception occurred while deleting plan '{PlanName}' (ID: {PlanId}) by user '{Username}'", 
                planName, id, username);
            
            throw;
        }
    }

    // Delegate all other methods to inner service without auditing
    public Task<Result> ValidateAsync(int id)
    {
        // Validation is forwarded without auditing.
        return _innerService.ValidateAsync(id);
    }

    public Task<IPagedList<IExtendedSystem>> GetValidSystemsAsync(
        int planId, 
        int step, 
        int @event, 
        FilteringConstraints<IExtendedSystem>? filter = null, 
        PagingConstraints? pagingConstraints = null)
    {
        // Filter and paging constraints, including nulls, are handed on unchanged.
        return _innerService.GetValidSystemsAsync(planId, step, @event, filter, pagingConstraints);
    }

    public Task<IList<ControllerProfile>> GetValidControllersForSystemAsync(
        int planId, 
        string systemId, 
        int step, 
        int @event)
    {
        return _innerService.GetValidControllersForSystemAsync(planId, systemId, step, @event);
    }

    public Task<IList<DiskProfile>> GetValidDisksForSystemAsync(
        int planId, 
        string systemId, 
        int step, 
        int @event)
    {
        return _innerService.GetValidDisksForSystemAsync(planId, systemId, step, @event);
    }

    public Task<WorkloadSet> GetValidWorkloadsForSystemAsync(
        int planId, 
        string systemId, 
        int step, 
        int @event)
    {
        return _innerService.GetValidWorkloadsForSystemAsync(planId, systemId, step, @event);
    }

    public Task<IList<IExtendedSystem>> GetValidVirtualMachinesForHostAsync(
        int planId, 
        int step, 
        int @event, 
        string hostId)
    {
        return _innerService.GetValidVirtualMachinesForHostAsync(planId, step, @event, hostId);
    }

    /// <summary>
    /// Extracts error message from Result object
    /// </summary>
    private string GetErrorMessage(Result? result)
    {
        // A null result, null Errors or an empty error list all yield "Unknown error". Two errors
        // with messages "A" and "B" give "A; B".
        if (result?.Errors?.Any() == true)
        {
            return string.Join("; ", result.Errors.Select(e => e.Message));
        }
        return "Unknown error";
    }

    /// <summary>
    /// Determines what changed between original and updated plan
    /// </summary>
    private string[] DetermineChanges(PredictionPlan? original, PredictionPlan updated)
    {
        // The changes are built as readable sentences for the audit event, not as a structured
        // diff.
        var changes = new List<string>();

        // A null original means there is nothing to compare against, so a single "Plan created"
        // entry is returned at once.
        if (original == null)
        {
            changes.Add("Plan created");
            return changes.ToArray();
        }

        // Basic property changes
        if (original.Name != updated.Name)
            changes.Add($"Name changed from '{original.Name}' to '{updated.Name}'");
        
        // Only the fact of a description change is recorded, not its old or new text, while name
        // and status changes include both values.
        if (original.Description != updated.Description)
            changes.Add($"Description updated");
        
        // Status values are put into the text through string interpolation.
        if (original.Status != updated.Status)
            changes.Add($"Status changed from '{original.Status}' to '{updated.Status}'");

        // Check for structural changes
        var originalSystemsCount = original.Systems?.Count ?? 0;
        // A null collection counts as 0, so a null list replaced by an empty one records no
        // change.
        var updatedSystemsCount = updated.Systems?.Count ?? 0;
        // Only the counts are compared. For example, 3 systems before and 5 after gives "Systems
        // count changed from 3 to 5", but replacing one system with another leaves the count the
        // same and records nothing.
        if (originalSystemsCount != updatedSystemsCount)
            changes.Add($"Systems count changed from {originalSystemsCount} to {updatedSystemsCount}");

        var originalEventsCount = original.Events?.Count ?? 0;
        var updatedEventsCount = updated.Events?.Count ?? 0;
        // Events are handled in the same way as systems, by count only.
        if (originalEventsCount != updatedEventsCount)
            changes.Add($"Events count changed from {originalEventsCount} to {updatedEventsCount}");

        // An update with no detected difference still gets a single entry, so the event never
        // carries an empty change list.
        if (changes.Count == 0)
            changes.Add("No significant changes detected");

        return changes.ToArray();
    }
}
