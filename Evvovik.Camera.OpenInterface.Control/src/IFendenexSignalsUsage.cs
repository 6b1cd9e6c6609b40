using System;

namespace Evvovik.Camera.OpenInterface.Control
{
    /// <summary>
    /// UsageChanged fires only on transitions, so a handler sees alternating InUse values, never
    /// the same value twice.
    /// </summary>
    public interface IFendenexSignalsUsage
    {
        /// <summary>
        /// If natural usage (hand on camera) is detected this retrurns true
        /// </summary>
        bool InUse { get; }

        /// <summary>
        /// Event that should be fired on every topological change in usage (free -&gt; in use | in use -&gt; free).
        /// </summary>
        event EventHandler<UsageChangedEventArgs> UsageChanged;
    }
}
