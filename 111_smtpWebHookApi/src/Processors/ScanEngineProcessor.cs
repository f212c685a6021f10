using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GFISCANSLib;
using MailEssentials.Logger;
using MEC;
using MEC.ExchangeAgents.Base;
using smtpWebHookApi.Models;

namespace smtpWebHookApi.Processors
{
    /// <summary>
    /// Hands the saved message (EmlFilePath) to the product's scan engine as the transport agents do
    /// through their MIME item source (151): the item's properties persisted from a property holder,
    /// the message as its raw data. A message the engine quarantines is refused with 550, or, under
    /// Microsoft 365 quarantine pass-through, marked for the controller to relabel. A clean message
    /// passes unchanged; so does a whitelisted one and a request that names no message.
    /// </summary>
    public class ScanEngineProcessor : IEmailProcessor
    {
        private static readonly ILogger Log = LogManager.GetLogger("ScanEngineProcessor");
        private const uint MimeSourceId = 151;
        private const uint MimeSourceClassId = 10;
        private const uint QuarantineFlag = 1 << 4; // the engine's CF_QUARANTINE

        public Task<ProcessorResult> Process(ScanEmailRequest request, EmailProcessingContext context)
        {
            var response = new ScanEmailResponse
            {
                IsWhitelisted = context.IsWhitelisted,
                Receipients = string.Join(";", request.Recipients),
                EmlFilePath = request.EmlFilePath,
                SmtpCode = SmtpErrorCodes.Success,
                SmtpMessage = SmtpErrorCodes.SuccessMessage
            };
            if (!context.IsWhitelisted && !string.IsNullOrEmpty(request.EmlFilePath) && (Scan(request) & QuarantineFlag) != 0)
            {
                Log.Info("The scan engine quarantined the message from {0}", request.Sender);
                if (context.Ms365QuarantinePassThrough)
                    response.Ms365PassThroughQuarantined = true;
                else
                {
                    response.IsRejected = true;
                    response.SmtpCode = SmtpErrorCodes.Rejected;
                    response.SmtpMessage = SmtpErrorCodes.QuarantinedMessage;
                }
            }
            return Task.FromResult(new ProcessorResult { context = context, Response = response });
        }

        /// <summary>One scan in a context of its own; answers the engine's result flags.</summary>
        private static uint Scan(ScanEmailRequest request)
        {
            IScanEngine engine = new ScanEngineClass();
            IPropertyBag source = PropertyHolder.CreatePropertyHolder();
            object value = MimeSourceId;
            source.Write(ItemSchema.PROPID_ItemSourceId, ref value);
            uint scanContext = 0, flags = 0;
            engine.Init(source, ref scanContext);
            try
            {
                IPropertyBag item = PropertyHolder.CreatePropertyHolder();
                item.Write(ItemSchema.PROPID_ItemSourceId, ref value);
                value = MimeSourceClassId;
                item.Write(ItemSchema.PROPID_ItemSourceClassId, ref value);
                value = (uint)ItemSchema.ItemMultiPartType.Uni;
                item.Write(ItemSchema.PROPID_ItemMultiPartType, ref value);
                value = DateTime.Now;
                item.Write(ItemSchema.PROPID_ItemDeliveryTime, ref value);
                value = request.Sender;
                item.Write(ItemSchema.PROPID_ItemSenderEmailAddress, ref value);
                value = string.Concat(request.Recipients.Select(r => "SMTP:" + r + ";"));
                item.Write(ItemSchema.PROPID_ItemAddrTo, ref value);
                var properties = new ManagedIStream(new MemoryStream());
                ((IPersistStream)item).Save(properties, true);
                using (FileStream raw = File.OpenRead(request.EmlFilePath))
                    engine.Scan(properties, new ManagedIStream(raw), scanContext, ref flags);
            }
            finally
            {
                engine.Uninit(source, scanContext);
            }
            return flags;
        }
    }
}
