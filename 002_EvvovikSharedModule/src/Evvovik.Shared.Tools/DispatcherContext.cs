using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;

namespace Evvovik.Shared.Tools
{
    /// <summary>
    /// Runs actions on the UI dispatcher, also when created on a background thread: the UI
    /// dispatcher is the one of the first thread that created a DispatcherContext while running a
    /// dispatcher. Where no UI dispatcher exists (no UI), Invoke runs the action on the calling
    /// thread and BeginInvoke on the thread pool.
    /// </summary>
    public class DispatcherContext
    {
        private static Dispatcher _uiDispatcher;

        public DispatcherContext()
        {
            var current = Dispatcher.FromThread(Thread.CurrentThread);
            if (current != null)
            {
                Interlocked.CompareExchange(ref _uiDispatcher, current, null);
            }
        }

        public void Invoke(Action action)
        {
            var dispatcher = _uiDispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Queued and waited for here: Mono's Dispatcher.Invoke from another thread does not
                // return.
                Exception error = null;
                using (var done = new ManualResetEventSlim())
                {
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        finally
                        {
                            done.Set();
                        }
                    }));
                    done.Wait();
                }
                if (error != null)
                {
                    ExceptionDispatchInfo.Capture(error).Throw();
                }
            }
        }

        public void BeginInvoke(Action action)
        {
            var dispatcher = _uiDispatcher;
            if (dispatcher == null)
            {
                ThreadPool.QueueUserWorkItem(state => action());
            }
            else
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            }
        }
    }
}
