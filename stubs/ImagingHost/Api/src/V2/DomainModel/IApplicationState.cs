// Stand-in for the imaging host program's module API (V2): the patient the host has open.
using System;

namespace Evvovik.Api.Common.V2.DomainModel
{
    public interface IPatientSummary
    {
        Guid Guid { get; }
    }

    public interface IApplicationState
    {
        /// <summary>
        /// The current patient, or null when none is selected.
        /// </summary>
        IPatientSummary TryGetCurrentPatient();
    }
}
