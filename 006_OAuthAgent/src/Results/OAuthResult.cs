/*
 * Result types for operations that fail with a message. The constructors are protected, so
 * instances come only from Success and Failure or from subclasses. The generic form adds a Value,
 * which keeps its default on failure.
 */
namespace OAuthAgent.Results
{
    public class OAuthResult
    {
        protected OAuthResult()
        {
        }

        /// <summary>
        /// One shared instance, which stays unchanged because its setters are protected.
        /// </summary>
        public static OAuthResult Success { get; } = new OAuthResult { Succeeded = true };

        public static OAuthResult Failure(string error) =>
            new OAuthResult { Succeeded = false, Error = error };

        
        public string? Error { get; protected set; }

        public bool Succeeded { get; protected set; }
    }
    
    public class OAuthResult<T>
    {
        protected OAuthResult()
        {
        }

        public static OAuthResult<T> Success(T resultValue) =>
            new OAuthResult<T> { Succeeded = true, Value = resultValue };

        public static OAuthResult<T> Failure(string error) =>
            new OAuthResult<T> { Succeeded = false, Error = error };

        
        public string? Error { get; protected set; }

        public bool Succeeded { get; protected set; }

        /// <summary>
        /// The default! initialiser hides the null that a failure leaves here.
        /// </summary>
        public T Value { get; protected set; } = default!;
    }
}
