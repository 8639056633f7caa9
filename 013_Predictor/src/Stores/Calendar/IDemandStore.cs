/*
 * Declares the demand store as a generic store with int keys and no members of its own.
 */
using Core.Stores;
using Predictor.Models.Calendar;

namespace Predictor.Stores.Calendar
{
    public interface IDemandStore : IGenericStore<int, Demand>
    {
    }
}
