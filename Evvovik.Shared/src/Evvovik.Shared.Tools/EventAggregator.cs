using System;
using System.Collections.Generic;
using Evvovik.Api.Common.V1.CoreServices;

namespace Evvovik.Shared.Tools
{
    /// <summary>
    /// Joins the modules' event producers and consumers by payload type: RaiseEvent calls every
    /// handler registered for exactly that type, on the raising thread, in registration order.
    /// </summary>
    public class EventAggregator
    {
        private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();
        private readonly object _sync = new object();
        private readonly ILogger _logger;

        public EventAggregator(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.GetLogger("EventAggregator");
        }

        public void RegisterFor<T>(Action<T> handler)
        {
            lock (_sync)
            {
                List<Delegate> handlers;
                if (!_handlers.TryGetValue(typeof(T), out handlers))
                {
                    handlers = new List<Delegate>();
                    _handlers.Add(typeof(T), handlers);
                }
                // The same handler can be added twice and is then called twice. There is no way to
                // remove one.
                handlers.Add(handler);
            }
        }

        public void RaiseEvent<T>(T payload)
        {
            Delegate[] handlers;
            lock (_sync)
            {
                List<Delegate> registered;
                // Copied under the lock and called outside it. A handler may therefore register
                // more handlers without blocking; they run from the next raise on.
                handlers = _handlers.TryGetValue(typeof(T), out registered) ? registered.ToArray() : new Delegate[0];
            }
            _logger.Debug("Raised {0} ({1} handlers): {2}", typeof(T).Name, handlers.Length, payload);
            // If a handler throws, the remaining handlers are skipped and the exception reaches
            // the caller of RaiseEvent.
            foreach (Action<T> handler in handlers)
            {
                handler(payload);
            }
        }
    }
}
