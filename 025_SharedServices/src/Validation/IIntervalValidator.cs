/*
 * Contract that derives an IInterval from a set of IIntervalDataConstraints.
 */
using Shared.Services.Constraints;

namespace Shared.Services.Validation;

public interface IIntervalValidator
{
    IInterval GetAndValidateInterval(IIntervalDataConstraints constraints);
}
