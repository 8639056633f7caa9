/*
 * Holds the outcome of a request: whether the wait timed out, and the reply bodies received.
 * Instances come only from Success and TimeOut, which turn a null array into an empty one.
 * ToString gives, for example, "Success : a, b" or just "Timed Out" when there are no responses.
 */
using System.Collections.Generic;
using System.Linq;

namespace MqConnector
{
    public class MqResult
    {
        protected  MqResult()
        {
        }
        public static MqResult Success(params string[] responses)
        {
            return new MqResult {TimedOut = false, Responses = responses ?? new string[0]};
        }

        public static MqResult TimeOut(params string[] responses)
        {
            return new MqResult {TimedOut = true, Responses = responses ?? new string[0]};
        }

        /// <summary>
        /// Derived from TimedOut alone, so a successful result may still hold zero responses when
        /// none were awaited.
        /// </summary>
        public bool Succeeded => !TimedOut;

        public bool TimedOut { get; protected set; }

        public IEnumerable<string> Responses { get; set; }

        public override string ToString()
        {
            var result = TimedOut ? "Timed Out" : "Success";
            return Responses.Any() ? $"{result} : {string.Join(", ", Responses)}" : result;
        }
    }
}
