using System;
using Predictor.Api.Services;

namespace Predictor.Api.Events
{
    /// <summary>
    /// Base class for all plan management events
    /// </summary>
    public abstract class PlanManagementEvent : IPlanManagementEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlanManagementEvent"/> class
        /// </summary>
        /// <param name="id">The event ID</param>
        /// <param name="name">The event name</param>
        /// <param name="eventType">The event type</param>
        /// <param name="username">The username</param>
        /// <param name="eventAction">The event action</param>
        /// <param name="message">The event message</param>
        /// <param name="clientId">The client ID</param>
        /// <param name="endpoint">The endpoint</param>
        /// <param name="remoteIpAddress">The remote IP address</param>
        /// <param name="planId">The plan ID (if applicable)</param>
        /// <param name="planName">The plan name (if applicable)</param>
        protected PlanManagementEvent(
            int id,
            string name,
            PlanEventType eventType,
            string username,
            string eventAction,
            string message = null,
            string clientId = null,
            string endpoint = "API",
            string remoteIpAddress = null,
            int? planId = null,
            string planName = null)
        {
            // Each event class fixes its own code: 5001 create success, 5003 update success, 5004
            // update failure, 5005 delete success, 5006 delete failure. The logger uses this code
            // as the EventId and as the audit SessionId.
            Id = id;
            Name = name;
            EventType = eventType;
            // The time is set at construction, in UTC, so it records when the event object was
            // made.
            TimeStamp = DateTimeOffset.UtcNow;
            // Nothing here is validated. A null username is allowed, and the logger substitutes
            // "Unknown".
            Username = username;
            // Success and failure events share an action, e.g. "PlanUpdate" for both. The logger
            // lowercases it for the log line and the audit type.
            EventAction = eventAction;
            // Each subclass builds this text from its own arguments, e.g. "Failed to update plan
            // P: timeout" or "Failed to delete plan P : locked".
            Message = message;
            ClientId = clientId;
            // The default is "API". An explicit null stays null here, and the logger then reports
            // "API" with Interactive false.
            Endpoint = endpoint;
            RemoteIpAddress = remoteIpAddress;
            // Nullable in the base type, but every subclass shown passes an int, so PlanId is
            // always set for them.
            PlanId = planId;
            PlanName = planName;
        }

        /// <summary>
        /// Gets the event ID
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Gets the event name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the event type
        /// </summary>
        public PlanEventType EventType { get; }

        /// <summary>
        /// Gets the timestamp when the event occurred
        /// </summary>
        public DateTimeOffset TimeStamp { get; }

        /// <summary>
        /// Gets the username associated with the event
        /// </summary>
        public string Username { get; }

        /// <summary>
        /// Gets the action being performed
        /// </summary>
        public string EventAction { get; }

        /// <summary>
        /// Gets the event message
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets the client ID
        /// </summary>
        public string ClientId { get; }

        /// <summary>
        /// Gets the endpoint
        /// </summary>
        public string Endpoint { get; }

        /// <summary>
        /// Gets the remote IP address
        /// </summary>
        public string RemoteIpAddress { get; }

        /// <summary>
        /// Gets the plan ID (if applicable)
        /// </summary>
        public int? PlanId { get; }

        /// <summary>
        /// Gets the plan name (if applicable)
        /// </summary>
        public string PlanName { get; }
    }

    #region Create Plan Events

    /// <summary>
    /// Event for successful plan creation
    /// </summary>
    public class CreatePlanSuccessEvent : PlanManagementEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreatePlanSuccessEvent"/> class
        /// </summary>
        /// <param name="username">The username of the user creating the plan</param>
        /// <param name="planId">The ID of the created plan</param>
        /// <param name="planName">The name of the created plan</param>
        /// <param name="clientId">The client ID</param>
        /// <param name="endpointType">The endpoint where the action was performed</param>
        /// <param name="remoteIp">The IP address of the client</param>
        public CreatePlanSuccessEvent(
            string username,
            int planId,
            string planName,
            string clientId = null,
            string endpointType = "API",
            string remoteIp = null)
            : base(5001, "Plan Created Successfully", PlanEventType.Success, username,
                   "PlanCreation", $"Plan {planName} was created successfully", clientId, endpointType, remoteIp, planId, planName)
        {
        }
    }


    /// <summary>
    /// Event for failed plan creation; the plan has no id yet
    /// </summary>
    public class CreatePlanFailureEvent : PlanManagementEvent
    {
        public CreatePlanFailureEvent(
            string username,
            string planName,
            string errorMessage,
            string clientId = null,
            string endpointType = "API",
            string remoteIp = null)
            : base(5002, "Plan Creation Failed", PlanEventType.Failure, username,
                   "PlanCreation", $"Failed to create plan {planName}: {errorMessage}", clientId, endpointType, remoteIp, null, planName)
        {
        }
    }

    #endregion

    #region Update Plan Events

    /// <summary>
    /// Event for successful plan update
    /// </summary>
    public class UpdatePlanSuccessEvent : PlanManagementEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatePlanSuccessEvent"/> class
        /// </summary>
        /// <param name="username">The username of the user updating the plan</param>
        /// <param name="planId">The ID of the updated plan</param>
        /// <param name="planName">The name of the updated plan</param>
        /// <param name="changes">List of changes made</param>
        /// <param name="clientId">The client ID</param>
        /// <param name="endpointType">The endpoint where the action was performed</param>
        /// <param name="remoteIp">The IP address of the client</param>
        public UpdatePlanSuccessEvent(
            string username,
            int planId,
            string planName,
            string[] changes = null,
            string clientId = null,
            string endpointType = "API",
            string remoteIp = null)
            : base(5003, "Plan Updated Successfully", PlanEventType.Success, username,
                   "PlanUpdate", $"Plan {planName} was updated successfully{(changes?.Length > 0 ? $": {string.Join(", ", changes)}" : "")}", clientId, endpointType, remoteIp, planId, planName)
        {
            // Changes becomes an empty array instead of null, so readers can skip a null check.
            // The base message has already used the original array, e.g. { "name", "owner" } gives
            // "Plan P was updated successfully: name, owner".
            Changes = changes ?? new string[0];
        }

        /// <summary>
        /// Gets the list of changes made
        /// </summary>
        public string[] Changes { get; }
    }

    /// <summary>
    /// Event for failed plan update
    /// </summary>
    public class UpdatePlanFailureEvent : PlanManagementEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatePlanFailureEvent"/> class
        /// </summary>
        /// <param name="username">The username of the user attempting to update the plan</param>
        /// <param name="planId">The ID of the plan that failed to update</param>
        /// <param name="planName">The name of the plan that failed to update</param>
        /// <param name="errorMessage">The error message describing the failure</param>
        /// <param name="clientId">The client ID</param>
        /// <param name="endpointType">The endpoint where the action was performed</param>
        /// <param name="remoteIp">The IP address of the client</param>
        public UpdatePlanFailureEvent(
            string username,
            int planId,
            string planName,
            string errorMessage,
            string clientId = null,
            string endpointType = "API",
            string remoteIp = null)
            : base(5004, "Plan Update Failed", PlanEventType.Failure, username,
                   "PlanUpdate", $"Failed to update plan {planName}: {errorMessage}", clientId, endpointType, remoteIp, planId, planName)
        {
        }
    }

    #endregion

    #region Delete Plan Events

    /// <summary>
    /// Event for successful plan deletion
    /// </summary>
    public class DeletePlanSuccessEvent : PlanManagementEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeletePlanSuccessEvent"/> class
        /// </summary>
        /// <param name="username">The username of the user deleting the plan</param>
        /// <param name="planId">The ID of the deleted plan</param>
        /// <param name="planName">The name of the deleted plan</param>
        /// <param name="clientId">The client ID</param>
        /// <param name="endpointType">The endpoint where the action was performed</param>
        /// <param name="remoteIp">The IP address of the client</param>
        public DeletePlanSuccessEvent(
            string username,
            int planId,
            string planName,
            string clientId = null,
            string endpointType = "API",
            string remoteIp = null)
            : base(5005, "Plan Deleted Successfully", PlanEventType.Success, username,
                   "PlanDeletion", $"Plan {planName} was deleted successfully", clientId, endpointType, remoteIp, planId, planName)
        {
        }
    }

    /// <summary>
    /// Event for failed plan deletion
    /// </summary>
    public class DeletePlanFailureEvent : PlanManagementEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeletePlanFailureEvent"/> class
        /// </summary>
        /// <param name="username">The username of the user attempting to delete the plan</param>
        /// <param name="planId">The ID of the plan that failed to delete</param>
        /// <param name="planName">The name of the plan that failed to delete</param>
        /// <param name="errorMessage">The error message describing the failure</param>
        /// <param name="clientId">The client ID</param>
        /// <param name="endpointType">The endpoint where the action was performed</param>
        /// <param name="remoteIp">The IP address of the client</param>
        public DeletePlanFailureEvent(
            string username,
            int planId,
            string planName,
            string errorMessage,
            string clientId = null,
            string endpointType = "API",
            string remoteIp = null)
            : base(5006, "Plan Deletion Failed", PlanEventType.Failure, username,
                   "PlanDeletion", $"Failed to delete plan {planName} : {errorMessage}", clientId, endpointType, remoteIp, planId, planName)
        {
        }
    }

    #endregion
}
