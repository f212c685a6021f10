using System.Collections.Generic;
using smtpWebHookApi.Enums;
using smtpWebHookApi.Processors;

namespace smtpWebHookApi.Factories
{
    /// <summary>
    /// The processors a message passes, in order: the global white and block lists, then the scan engine.
    /// </summary>
    public static class EmailProcessorFactory
    {
        public static IEnumerable<IEmailProcessor> GetProcessors(EmailDirection direction)
        {
            yield return new GlobalListsProcessor(direction);
            yield return new ScanEngineProcessor();
        }
    }
}
