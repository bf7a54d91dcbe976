using System;
using System.Threading;
using System.Threading.Tasks;

namespace CardManager.Extensions
{
    /// <summary>
    /// Lets a caller stop waiting on a task after a token fires or a time limit passes. The wrapped
    /// task itself is never stopped and keeps running; only the wait ends.
    /// </summary>
    public static class TaskCancellationExtension
    {
        public static async Task<T> CancelAfter<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            // This source only signals that the token fired; its bool value is never read.
            var tcs = new TaskCompletionSource<bool>();
            var cancellationTokenRegistration =
                cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs);
            // Disposing the registration unhooks the callback, so a later cancel does nothing once
            // the wait is over.
            using (cancellationTokenRegistration)
            {
                // WhenAny never throws; a faulted task just counts as finished. Because the task
                // is listed first, it wins when both are already done.
                var firstToComplete = await Task.WhenAny(task, tcs.Task);   // This works on a thread’s task or a cancellation token
                if (firstToComplete != task)    // Compare the two tasks - If the task has been canceled
                {
                    // The token is attached so callers can compare it with their own token and
                    // tell this cancel apart from others.
                    throw new OperationCanceledException(cancellationToken);   // Throwing an exception since a task could not be completed
                }
            }
            // Awaiting again rethrows the task's own exception, or returns its result, after the
            // registration has been released.
            return await task;
        }

        /// <summary>
        /// Same as above, but the message becomes the exception's Message.
        /// </summary>
        public static async Task<T> CancelAfter<T>(this Task<T> task, CancellationToken cancellationToken, string message)
        {
            var tcs = new TaskCompletionSource<bool>();
            var cancellationTokenRegistration =
                cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs);
            using (cancellationTokenRegistration)
            {
                var firstToComplete = await Task.WhenAny(task, tcs.Task);   // This works on a thread’s task or a cancellation token
                if (firstToComplete != task)    // Compare the two tasks - If the task has been canceled
                {
                    throw new OperationCanceledException(message, cancellationToken);   // Throwing an exception since a task could not be completed
                }
            }
            return await task;
        }

        public static async Task CancelAfter(this Task task, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            var cancellationTokenRegistration =
                cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs);
            using (cancellationTokenRegistration)
            {
                var firstToComplete = await Task.WhenAny(task, tcs.Task);   // This works on a thread’s task or a cancellation token
                if (firstToComplete != task)    // Compare the two tasks - If the task has been canceled
                {
                    throw new OperationCanceledException(cancellationToken);   // Throwing an exception since a task could not be completed
                }
            }
            await task;
        }

        public static async Task CancelAfter(this Task task, CancellationToken cancellationToken, string message)
        {
            var tcs = new TaskCompletionSource<bool>();
            var cancellationTokenRegistration =
                cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs);
            using (cancellationTokenRegistration)
            {
                var firstToComplete = await Task.WhenAny(task, tcs.Task);   // This works on a thread’s task or a cancellation token
                if (firstToComplete != task)    // Compare the two tasks - If the task has been canceled
                {
                    throw new OperationCanceledException(message, cancellationToken);   // Throwing an exception since a task could not be completed
                }
            }
            await task;
        }

        /// <summary>
        /// Same race, with a private timer token. For example, 5000 gives up after about five
        /// seconds. A value of -1 never times out; any other negative throws
        /// ArgumentOutOfRangeException from CancelAfter.
        /// </summary>
        public static async Task<T> CancelAfter<T>(this Task<T> task, int milliseconds)
        {
            var cts = new CancellationTokenSource();
            cts.CancelAfter(milliseconds);
            var tcs = new TaskCompletionSource<bool>();
            var cancellationTokenRegistration =
                cts.Token.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs);
            using (cancellationTokenRegistration)
            {
                var firstToComplete = await Task.WhenAny(task, tcs.Task);   // This works on a thread’s task or a cancellation token
                if (firstToComplete != task)    // Compare the two tasks - If the task has been canceled
                {
                    // This token belongs to the private source, so callers can only test
                    // IsCancellationRequested, not match it to a token of their own.
                    throw new OperationCanceledException(cts.Token);   // Throwing an exception since a task could not be completed
                }
            }
            return await task;
        }

        public static async Task<T> CancelAfter<T>(this Task<T> task, int milliseconds, string message)
        {
            var cts = new CancellationTokenSource();
            cts.CancelAfter(milliseconds);
            var tcs = new TaskCompletionSource<bool>();
            var cancellationTokenRegistration =
                cts.Token.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs);
            using (cancellationTokenRegistration)
            {
                var firstToComplete = await Task.WhenAny(task, tcs.Task);   // This works on a thread’s task or a cancellation token
                if (firstToComplete != task)    // Compare the two tasks - If the task has been canceled
                {
                    throw new OperationCanceledException(message, cts.Token);   // Throwing an exception since a task could not be completed
                }
            }
            return await task;
        }

        public static async Task CancelAfter(this Task task, int milliseconds)
        {
            var cts = new CancellationTokenSource();
            cts.CancelAfter(milliseconds);
            var tcs = new TaskCompletionSource<bool>();
            var cancellationTokenRegistration =
                cts.Token.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs);
            using (cancellationTokenRegistration)
            {
                var firstToComplete = await Task.WhenAny(task, tcs.Task);   // This works on a thread’s task or a cancellation token
                if (firstToComplete != task)    // Compare the two tasks - If the task has been canceled
                {
                    throw new OperationCanceledException(cts.Token);   // Throwing an exception since a task could not be completed
                }
            }
            await task;
        }

        public static async Task CancelAfter(this Task task, int milliseconds, string message)
        {
            var cts = new CancellationTokenSource();
            cts.CancelAfter(milliseconds);
            var tcs = new TaskCompletionSource<bool>();
            var cancellationTokenRegistration =
                cts.Token.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs);
            using (cancellationTokenRegistration)
            {
                var firstToComplete = await Task.WhenAny(task, tcs.Task);   // This works on a thread’s task or a cancellation token
                if (firstToComplete != task)    // Compare the two tasks - If the task has been canceled
                {
                    throw new OperationCanceledException(message, cts.Token);   // Throwing an exception since a task could not be completed
                }
            }
            await task;
        }
    }
}
