/*
 * Entity store for calendar demand records. It maps Demand entities with int keys to their model
 * type through the generic base store. When the logger factory is null, the base receives a null
 * logger.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Predictor.Stores.Calendar;
using Predictor.EntityFramework.Entities.Calendar;
using Corel = Core.EntityFramework.Stores;
using Models = Predictor.Models;
using Stores = Predictor.Stores;

#nullable disable

namespace Predictor.EntityFramework.Stores.Calendar
{
  public class DemandStore : Corel.GenericEntityStore<Demand, int, Models.Calendar.Demand, PredictorContext>, IDemandStore
  {
    public DemandStore(PredictorContext context, IMapper mapper, ILoggerFactory logger)
      : base(context, mapper, logger?.CreateLogger<DemandStore>())
    {
    }
  }
}
