using System.Runtime.Serialization;

namespace Shared.Services.Responses;

/// <summary>
/// Status strings map through the EnumMember values, which must match the service text exactly;
/// member names never reach the wire when EnumMember is honored. Ok is value 0.
/// </summary>
public enum DasStatus
{
    /// <summary>
    ///     The operation was completed without difficulty. All systems functioning properly.
    /// </summary>
    [EnumMember(Value = "OK")] Ok,

    /// <summary>
    ///     The requested item was not found.
    /// </summary>
    [EnumMember(Value = "UNKNOWN_OBJECT")] Unknown_Object,

    /// <summary>
    ///     API call denied because rate limit has expired
    /// </summary>
    [EnumMember(Value = "OVER_LIMIT")] Over_Limit,

    /// <summary>
    ///     API call denied due to prior error or due to failure to provide a valid callback-id when one is required.
    /// </summary>
    [EnumMember(Value = "REQUEST_DENIED")] Request_Denied,

    /// <summary>
    ///     Inconsistent with API rules (or valid, but unsupported, request).
    /// </summary>
    [EnumMember(Value = "INVALID_REQUEST")] Invalid_Request,

    /// <summary>
    ///     Server was instructed to perform a management operation, but is currently busy with another management request. Caller
    ///     is expected to retry.
    /// </summary>
    [EnumMember(Value = "PROCESSING_ERROR")]
    Processing_Error
}
