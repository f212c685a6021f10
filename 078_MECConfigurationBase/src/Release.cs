/*
 * A released product build as the version checker reports it (IVersionChecker), and the list of
 * released versions it reads (MEData).
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class Release
    {
        public string Name { get; set; }
        public Version Version { get; set; }
        public int Build { get; set; }
        public string KB { get; set; }
        public string URL { get; set; }
    }

    [Serializable]
    public class MEData
    {
        public System.Collections.Generic.List<Release> Releases { get; set; } = new System.Collections.Generic.List<Release>();
    }
}
