using System.Collections.Generic;
using smtpWebHookApi.Enums;
using smtpWebHookApi.Processors;

namespace smtpWebHookApi.Factories
{
    /// <summary>
    /// The processors a message passes, in order. Of the product's checks, the tree holds the global
    /// white and block lists; the scanning engines (anti-spam, anti-malware) are not in it.
    /// </summary>
    public static class EmailProcessorFactory
    {
        public static IEnumerable<IEmailProcessor> GetProcessors(EmailDirection direction)
        {
            yield return new GlobalListsProcessor(direction);
        }
    }
}
