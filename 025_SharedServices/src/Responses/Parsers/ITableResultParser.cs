/*
 * Contract that turns a TableDataResult into a typed list of T, either synchronously or as a Task.
 */
using Shared.Services.Responses.Table;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.Services.Responses.Parsers;

public interface ITableResultParser
{
    Task<IList<T>> ParseAsync<T>(TableDataResult tableResult);
    IList<T> Parse<T>(TableDataResult tableResult);
}
