/*
 * Reports whether an operation succeeded, along with any exceptions describing its errors.
 */
using System.Collections.Generic;

namespace Core
{
    public interface IResult
    {
        bool Succeeded { get; }
        IEnumerable<Exception> Errors { get; }
    }
}
