/*
 * Names access scope strings as constants, most made of an API prefix, a dot and an access level
 * such as read_access or full_access.
 */
namespace Core.Models;

public static class Scopes
{
    public const string AdviserApiStandard = "adviser.api.standard";

    public const string AdviserApiWriteScores = "adviser.api.write_scores";

    /// <summary>
    /// Scope prefixes differ from the Resources values, for example authapi here against
    /// authentication.api there.
    /// </summary>
    public const string AuthenticationApiReadAccess = "authapi.read_access";

    public const string AuthenticationApiFullAccess = "authapi.full_access";

    public const string CapacityPlansApiReadAccess = "capacityplansapi.read_access";

    public const string HreApiReadAccess = "hreapi.read_access";

    public const string MetricsApiReadAccess = "metricsapi.read_access";

    public const string CollectorsApiReadAccess = "collectorsapi.read_access";

    public const string SurveyorReadAccess = "surveyorapi.read_access";

    public const string CapacityManagementFullAccess = "capacitymanagement.full_access";
}
