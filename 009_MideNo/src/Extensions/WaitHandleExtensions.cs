using System;
using System.Threading;
using System.Threading.Tasks;

namespace Extensions;

public static class WaitHandleExtensions
{
    /// <summary>
    /// Completes with true when the handle is signalled, and with false when the time runs out.
    /// </summary>
    public static Task<bool> AsTask(this WaitHandle handle, TimeSpan timeout)
    {
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var registration = ThreadPool.RegisterWaitForSingleObject(handle,
            (state, timedOut) => ((TaskCompletionSource<bool>)state).TrySetResult(!timedOut),
            completion, timeout, true);
        completion.Task.ContinueWith(_ => registration.Unregister(null), TaskScheduler.Default);
        return completion.Task;
    }
}
