/*
 * Patch checking: when the patch service looks for product patches (PatchSettings), the patches
 * it found (PatchRelease), the deployed-patch status list it keeps in PatchStatus.xml
 * (PatchState, XML-serialised) and its remoting interface (IPatchChecker).
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class PatchSettings
    {
        public PatchMode PatchMode { get; set; }
        public PatchFrequency PatchFrequency { get; set; }
        public int UpdateHour { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
    }

    [Serializable]
    public class PatchRelease
    {
        /// <summary>The patch's name id, which InstallPatch takes.</summary>
        public string PatchId { get; set; }
        public PatchStatus PatchStatus { get; set; }
    }

    [Serializable]
    public class PatchState
    {
        public string PatchId { get; set; }
        public PatchStatus Status { get; set; }
    }

    /// <summary>Which deployed-patch status list is meant.</summary>
    public enum Scope
    {
        Server
    }

    /// <summary>Remoting interface of the patch service.</summary>
    public interface IPatchChecker
    {
        List<PatchRelease> GetPatches();
        void InstallPatch(string patchId);
        List<PatchState> LoadDeployedPatchStatusList(Scope scope);
        void SaveDeployedPatchStatusList(List<PatchState> states, Scope scope);
    }
}
