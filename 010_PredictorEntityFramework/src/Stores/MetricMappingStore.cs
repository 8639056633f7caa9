using AutoMapper;
using Microsoft.Extensions.Logging;
using Core.EntityFramework.Stores;
using Predictor.EntityFramework.Entities;
using Predictor.Models;
using Predictor.Stores;
using JetBrains.Annotations;

namespace Predictor.EntityFramework.Stores
{
    /// <summary>
    ///     Creates a new instance of a persistence store for metric mappings.
    /// </summary>
    public class MetricMappingStore : GenericEntityStore<Entities.MetricMapping, int, Models.MetricMapping, PredictorContext>, IMetricMappingStore
    {
        /// <summary>
        ///     Constructs a new instance of <see cref="MetricMappingStore" />.
        /// </summary>
        /// <param name="context">The <see cref="DbContext" />.</param>
        public MetricMappingStore([NotNull] PredictorContext context, [NotNull] IMapper mapper, [NotNull] ILoggerFactory loggerFactory)
            : base(context, mapper, loggerFactory?.CreateLogger<MetricMappingStore>(),
                static x => x.Metric,
                static x => x.Group
                
            )
        {
        }
    }
}
