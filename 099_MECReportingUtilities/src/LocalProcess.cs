/*
 * Keeps one process-wide map from Guid keys to Thread objects, created on first request and then
 * returned as the same instance to every caller.
 */
namespace MEC.Reporting.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public static class LocalProcess
    {
        private static Dictionary<Guid, Thread> threadsGenerated = null;
        public static Dictionary<Guid, Thread> GeneratedThreads()
        {
            if (threadsGenerated == null)
            {
                threadsGenerated = new Dictionary<Guid, Thread>();
            }
            return threadsGenerated;
        }
    }
}
