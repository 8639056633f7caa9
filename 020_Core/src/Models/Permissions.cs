/*
 * Names permission strings as constants, each a dotted lowercase path that starts with an area
 * such as auth, monitor or predictor, followed by an action and usually a target.
 */
namespace Core.Models;

/// <summary>
/// Being const, each value is copied into every assembly that compiles against it, so a changed
/// string takes effect elsewhere only after those assemblies are rebuilt.
/// </summary>
public static class Permissions
{
    public const string CreateUser = "auth.create.user";

    public const string DeleteUser = "auth.delete.user";

    public const string EditUser = "auth.edit.user";

    public const string ResetPassword = "auth.reset.password";

    public const string EditLicense = "license.edit";

    public const string EditLdap = "ldap.edit";

    public const string EditSaml = "saml.edit";

    public const string AdminServices = "admin.services";

    /// <summary>
    /// Monitor permissions pair a verb with a target, so viewing collectors and viewing their
    /// configuration are separate strings.
    /// </summary>
    public const string MonitorViewCollectors = "monitor.view.collectors";

    public const string MonitorViewCollectorsConfig = "monitor.view.collectors.config";

    public const string MonitorViewSystems = "monitor.view.systems";

    public const string MonitorCreateCharts = "monitor.create.charts";

    public const string MonitorCreateCollectorsConfig = "monitor.create.collectors.config";

    public const string MonitorEditCollectorsConfig = "monitor.edit.collectors.config";

    public const string MonitorDeleteCollectorsConfig = "monitor.delete.collectors.config";

    public const string MonitorApplyCollectorsConfig = "monitor.apply.collectors.config";

    public const string MonitorEditRetention = "monitor.edit.retention";

    /// <summary>
    /// Predictor permissions come in view and edit pairs for plans, data source and config.
    /// </summary>
    public const string PredictorViewPlans = "predictor.view.plans";

    public const string PredictorEditPlans = "predictor.edit.plans";

    public const string PredictorViewDataSource = "predictor.view.datasource";

    public const string PredictorEditDataSource = "predictor.edit.datasource";

    public const string PredictorViewConfig = "predictor.view.config";

    public const string PredictorEditConfig = "predictor.edit.config";

    public const string HreView = "hre.view";

    public const string HreEditPricing = "hre.edit.pricing";

    public const string MetricsView = "metrics.view";
}
