/*
 * Read-only contract for a plan management event: outcome, timestamp, acting user and client,
 * endpoint, remote address and an optional plan.
 */
using System;

namespace Predictor.Api.Events
{
    public enum PlanEventType
    {
        /// <summary>
        /// Numbering starts at 1, so a default-initialised value of 0 matches neither named member.
        /// </summary>
        Success = 1,
        Failure = 2
    }

    public interface IPlanManagementEvent
    {
        int Id { get; }
        string Name { get; }
        PlanEventType EventType { get; }
        DateTimeOffset TimeStamp { get; }
        string Username { get; }
        string EventAction { get; }
        string Message { get; }
        string ClientId { get; }
        string Endpoint { get; }
        string RemoteIpAddress { get; }
        /// <summary>
        /// Nullable, so an event may carry no plan identifier.
        /// </summary>
        int? PlanId { get; }
        string PlanName { get; }
    }
}
