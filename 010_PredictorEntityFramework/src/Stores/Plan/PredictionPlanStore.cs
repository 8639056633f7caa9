/*
 * Stores prediction plans by int id, with all behaviour coming from the generic entity store. The
 * constructor only chooses the entity, key, model and PlanContext types, and hands the base an
 * expression selecting each plan's Jobs.
 */
using AutoMapper;
using Core.EntityFramework.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Predictor.EntityFramework.Entities.Plan;
using Predictor.EntityFramework.Stores;
using System.Linq.Expressions;

namespace Predictor.EntityFramework.Stores.Plan
{
    public class PredictionPlanStore : GenericEntityStore<Entities.Plan.PredictionPlan, int, Models.Plan.PredictionPlan, PlanContext>, Predictor.Stores.Plan.IPredictionPlanStore
    {
        public PredictionPlanStore(PlanContext context, IMapper mapper, ILoggerFactory loggerFactory) : base(context, mapper, loggerFactory?.CreateLogger<PredictionPlanStore>(), 
            p => p.Jobs)
        { }
    }
}
