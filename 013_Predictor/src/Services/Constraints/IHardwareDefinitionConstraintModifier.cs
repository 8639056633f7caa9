/*
 * Declares one generic step that takes filtering constraints and returns constraints over the same
 * element type.
 */
using Core.Filtering;
using Predictor.Models.Hardware;

namespace Predictor.Services.Constraints
{
    public interface IHardwareDefinitionConstraintModifier
    {
        FilteringConstraints<T> Modify<T>(FilteringConstraints<T> constraints);
    }
}
