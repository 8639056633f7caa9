using Core.EntityFramework.Configuration;

namespace Predictor.EntityFramework.Configuration
{
    /// <summary>
    /// Options of the predictor stores.
    /// </summary>
    public class StoreOptions : IDbContextOptions
    {
        /// <summary>
        /// Schema of the predictor tables.
        /// </summary>
        public string Schema { get; set; } = "planner";

        /// <summary>
        /// Whether a definition key that no definition uses any more is deleted.
        /// </summary>
        public bool CleanupDefinitionIds { get; set; }
    }
}
