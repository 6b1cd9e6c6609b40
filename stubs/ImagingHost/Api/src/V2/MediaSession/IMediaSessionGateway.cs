// Stand-in for the imaging host program's module API (V2): the open examination workspaces.
using System;
using System.Collections.Generic;

namespace Evvovik.Api.Common.V2.MediaSession
{
    public interface IMediaSessionSnapshot
    {
        /// <summary>
        /// The ids of the open examination workspaces.
        /// </summary>
        IList<Guid> ExaminationWorkspaces { get; }
    }

    public interface IMediaSessionGateway
    {
        /// <summary>
        /// The session as it is now, or null when there is none.
        /// </summary>
        IMediaSessionSnapshot TryGetSessionSnapshot();
    }
}
