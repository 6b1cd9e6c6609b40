// Stand-in for the imaging host program's module API (V2): remote control of the host's image viewer.
using System;

namespace Evvovik.Api.Common.V2.RemoteControl
{
    /// <summary>
    /// The viewer actions that a remote control can trigger in the host.
    /// </summary>
    public interface IRemoteController
    {
        void ToggleMaximizeCurrentFrame();
        void ArrangeFramesSideBySide();
        void ArrangeFramesOverlapped();
        void ArrangeFramesByToothState();
        void CycleFrame();
        void ZoomIn();
        void ZoomOut();
        void RotateLeft();
        void RotateRight();
        void RotateHalfCircle();
        void AddContrastOptimizationFilter();
        void AddReliefFilter();
        void AddBlurFilter();
        void AddSharpenFilter();
        void RemoveLastFilter();
        void ResetFilter();
        void CloseAllFrames();
        void CloseCurrentFrame();
    }

    /// <summary>
    /// A window message that a legacy remote-control program sent to the host's main window.
    /// </summary>
    public class RemoteControlWindowMessage
    {
        public RemoteControlWindowMessage(int msg, int wParam, int lParam)
        {
            Msg = msg;
            WParam = wParam;
            LParam = lParam;
        }

        public int Msg { get; private set; }

        public int WParam { get; private set; }

        public int LParam { get; private set; }
    }

    /// <summary>
    /// Hands the window messages of legacy remote-control programs to the registered handlers,
    /// on the thread that received them.
    /// </summary>
    public interface ILegacyRemoteEventSource
    {
        void RegisterForChange(Action<RemoteControlWindowMessage> handler);
    }
}
