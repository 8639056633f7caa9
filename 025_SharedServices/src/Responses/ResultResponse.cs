/*
 * Analytic response carrying a typed payload of type T in Result.
 */
namespace Shared.Services.Responses
{
    public class ResultResponse<T> : AnalyticResponse
    {
        public T Result { get; set; }
    }
}
