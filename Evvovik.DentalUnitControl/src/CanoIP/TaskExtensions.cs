/*
 * Blocks on a task for a bounded time and turns an overrun into a TimeoutException. On overrun the
 * given cancellation source is cancelled if not already. When none is given, a fresh source whose
 * token no task holds is cancelled instead. A continuation is attached that by default traces the
 * task's exception once it ends. The generic overload adapts its typed callback and returns the
 * result.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovik.DentalUnitControl.CanoIP
{
    #region Reusable Extension Methods

    public static class TaskExtensions
    {
        public static void CompleteOrTimeout(this Task task, int millisecondsTimeout, CancellationTokenSource cancellationTokenSource = null, Action<Task> completeAfterTimeout = null)
        {
            if (ReferenceEquals(task, null))
            {
                throw new ArgumentNullException("task");
            }
            var ct = cancellationTokenSource ?? new CancellationTokenSource();
            // A faulted or cancelled task makes Wait throw an AggregateException, which leaves
            // this method unchanged. With 500 ms and a task needing 800 ms, the caller gets "Task
            // not completed within 500ms." and the continuation runs later.
            if (!task.Wait(millisecondsTimeout))
            {
                // An already cancelled source attaches no continuation, yet the timeout is still
                // thrown.
                if (!ct.IsCancellationRequested)
                {
                    ct.Cancel();
                    task.ContinueWith(completeAfterTimeout ?? (t => Trace.WriteLine("Task completed after timeout: " + t.Exception)));
                }
                throw new TimeoutException(string.Format("Task not completed within {0}ms.", millisecondsTimeout)); 
            }
            if (task.Exception != null)
            {
                throw task.Exception;
            }
        }

        public static T CompleteOrTimeout<T>(this Task<T> task, int millisecondsTimeout, CancellationTokenSource cancellationTokenSource = null, Action<Task<T>> completeAfterTimeout = null)
        {
            ((Task)task).CompleteOrTimeout(millisecondsTimeout, cancellationTokenSource, 
                                   completeAfterTimeout == null ? (Action<Task>)null : t => completeAfterTimeout((Task<T>)t));
            // Reached only after the wait succeeded, so reading Result does not block.
            return (task.Result);
        }
    }

    #endregion
}
