// Stand-in for the imaging host program: its image viewer's remote control (records and logs each
// call) and the source of legacy remote-control window messages (handed in on the host's console).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evvovik.Api.Common.V1.CoreServices;
using Evvovik.Api.Common.V2.RemoteControl;

namespace Evvovik.ImagingHost
{
    public class RecordingRemoteController : IRemoteController
    {
        private readonly ILogger _logger;
        private readonly List<string> _calls = new List<string>();

        public RecordingRemoteController(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.GetLogger("Host.RemoteController");
        }

        /// <summary>
        /// The names of the calls so far, in order.
        /// </summary>
        public IList<string> Calls
        {
            get { lock (_calls) { return _calls.ToArray(); } }
        }

        private void Record([CallerMemberName] string call = null)
        {
            lock (_calls)
            {
                _calls.Add(call);
            }
            _logger.Info("Viewer: {0}", call);
        }

        public void ToggleMaximizeCurrentFrame() { Record(); }
        public void ArrangeFramesSideBySide() { Record(); }
        public void ArrangeFramesOverlapped() { Record(); }
        public void ArrangeFramesByToothState() { Record(); }
        public void CycleFrame() { Record(); }
        public void ZoomIn() { Record(); }
        public void ZoomOut() { Record(); }
        public void RotateLeft() { Record(); }
        public void RotateRight() { Record(); }
        public void RotateHalfCircle() { Record(); }
        public void AddContrastOptimizationFilter() { Record(); }
        public void AddReliefFilter() { Record(); }
        public void AddBlurFilter() { Record(); }
        public void AddSharpenFilter() { Record(); }
        public void RemoveLastFilter() { Record(); }
        public void ResetFilter() { Record(); }
        public void CloseAllFrames() { Record(); }
        public void CloseCurrentFrame() { Record(); }
    }

    public class LegacyRemoteEventSource : ILegacyRemoteEventSource
    {
        private readonly List<Action<RemoteControlWindowMessage>> _handlers = new List<Action<RemoteControlWindowMessage>>();

        public void RegisterForChange(Action<RemoteControlWindowMessage> handler)
        {
            lock (_handlers)
            {
                _handlers.Add(handler);
            }
        }

        /// <summary>
        /// Hands a received window message to every registered handler, on the calling thread.
        /// </summary>
        public void Post(RemoteControlWindowMessage message)
        {
            Action<RemoteControlWindowMessage>[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.ToArray();
            }
            foreach (var handler in handlers)
            {
                handler(message);
            }
        }
    }
}
