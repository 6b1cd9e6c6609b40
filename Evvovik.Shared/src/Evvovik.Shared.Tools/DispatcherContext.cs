using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Evvovik.Shared.Tools
{
    /// <summary>
    /// Runs actions on the UI dispatcher, the one of the host's application, also when called on a
    /// background thread. Where no application runs (no UI), Invoke runs the action on the calling
    /// thread and BeginInvoke on the thread pool.
    /// </summary>
    public class DispatcherContext
    {
        private static Dispatcher UiDispatcher
        {
            get
            {
                var application = Application.Current;
                return application == null ? null : application.Dispatcher;
            }
        }

        public void Invoke(Action action)
        {
            var dispatcher = UiDispatcher;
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
            var dispatcher = UiDispatcher;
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
