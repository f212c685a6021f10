/*
 * Contract for one pipeline step, which takes the shared context and returns its result.
 */
using smtpWebHookApi.Models;
using System.Threading.Tasks;

namespace smtpWebHookApi.Processors
{
    public interface IEmailProcessor
    {
        Task<ProcessorResult> Process(ScanEmailRequest request, EmailProcessingContext context);
    }
}
