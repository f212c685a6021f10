/*
 * Handles the POST scan endpoint: it works out the message direction, and for inbound mail it
 * checks whether any recipient falls inside the MS365 effective domains. If Graph sync is stale,
 * in-scope mail is passed through with 250 and no processors run. Otherwise the processors for the
 * direction run in order and share one EmailProcessingContext; the recipients each one returns
 * become the request's recipients for the next. The chain stops at the first rejection, or at a
 * quarantine pass-through, where the EML on disk is restamped with a quarantine verdict before
 * replying. Any unhandled exception becomes a 500.
 */
using MailEssentials.Logger;
using MEC.Configuration.Base;
using smtpWebHookApi.Controllers;
using smtpWebHookApi.Enums;
using smtpWebHookApi.Factories;
using smtpWebHookApi.Helpers;
using smtpWebHookApi.Models;
using smtpWebHookApi.Processors;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Web.Http;

namespace smtpWebHookApi.Controllers
{
    [RoutePrefix("api/email")]
    public class ScanEmailController : ApiController
    {
        /// <summary>
        /// Shared by the endpoint and the header-stamping helper, which logs its own failures
        /// instead of throwing.
        /// </summary>
        protected static readonly ILogger Log = LogManager.GetLogger("ScanEmailController");
        /// <summary>
        /// One instance serves all requests; it is used only on the stale-sync pass-through path.
        /// </summary>
        private static readonly Ms365StaleSyncReporter StaleSyncReporter = new Ms365StaleSyncReporter();

        /// <summary>
        /// Builds the EFFECTIVE MS365 domains from the smtprelay.ini routes and the graph domains.
        /// </summary>
        private static bool TryGetMs365EffectiveDomains(IRemotingHelper remotingHelper, IEnumerable<string> graphDomains, out List<string> effectiveDomains, out string reason)
        {
            effectiveDomains = null;
            reason = null;

            // An empty or whitespace config counts as unavailable, and effectiveDomains stays
            // null.
            string smtpRelay = remotingHelper.ReadSMTPRelayConfig();
            if (string.IsNullOrWhiteSpace(smtpRelay))
            {
                reason = "smtprelay.ini not available";
                return false;
            }

            // The effective set is derived from the relay config text and the graph domains
            // together; a null or empty result is a failure, so callers get false with a reason.
            effectiveDomains = SmtpRelayScopeHelper.ComputeMs365EffectiveDomainsFromIni(smtpRelay, graphDomains);

            if (effectiveDomains == null || effectiveDomains.Count == 0)
            {
                reason = "No effective domains";
                return false;
            }

            return true;
        }

        /// <summary>
        /// MS365 enforcement uses the EFFECTIVE domains; ms365Scope reports whether a recipient matched the graph domains.
        /// </summary>
        private static bool IsInEffectiveMs365Scope(ScanEmailRequest request, Ms365GraphSyncState syncState, IRemotingHelper remotingHelper, out bool ms365Scope, out string reason)
        {
            ms365Scope = false;
            reason = null;

            // ms365Scope stays false on every early return, so callers see no graph match whenever
            // the check cannot run.
            if (request == null || request.Recipients == null || request.Recipients.Count == 0)
            {
                reason = "No recipients";
                return false;
            }

            if (remotingHelper == null)
            {
                reason = "Remoting unavailable";
                return false;
            }

            var graphDomains = syncState?.GraphDomains;
            if (!TryGetMs365EffectiveDomains(remotingHelper, graphDomains, out var effectiveDomains, out reason))
            {
                return false;
            }

            // Blank entries are dropped before matching, and a list of only blanks fails with its
            // own reason.
            var recipientsNorm = request.Recipients.Where(r => !string.IsNullOrWhiteSpace(r)).ToList();
            if (recipientsNorm.Count == 0)
            {
                reason = "No valid recipients";
                return false;
            }

            // The two matches are independent. For example, a recipient in a graph domain that has
            // no relay route gives a false return with ms365Scope true, which the endpoint logs
            // and then scans normally.
            bool inEffective = SmtpRelayScopeHelper.IsAnyRecipientInDomains(recipientsNorm, effectiveDomains);
            ms365Scope = SmtpRelayScopeHelper.IsAnyRecipientInDomains(recipientsNorm, graphDomains);

            reason = inEffective ? "Matched effective domain" : "No recipient matched effective domains";
            return inEffective;
        }

        private static ScanEmailResponse BuildMs365PassThroughResponse(int smtpCode, string smtpMessage, ScanEmailRequest request)
        {
            // IsRejected follows the code: 250 gives false, and any other code, such as 451, gives
            // true. A null request or null recipients yields an empty recipient string.
            return new ScanEmailResponse
            {
                IsRejected = smtpCode != 250,
                IsWhitelisted = false,
                Receipients = string.Join(";", request?.Recipients ?? Enumerable.Empty<string>()),
                EmlFilePath = request?.EmlFilePath,
                SmtpCode = smtpCode,
                SmtpMessage = smtpMessage
            };
        }

        /// <summary>
        /// Determines if Graph sync is stale; in that case the caller passes the email through.
        /// </summary>
        private static bool ShouldPassThroughOnStaleMs365GraphSync(Ms365GraphSyncState syncState)
        {
            // A null syncState hands the policy a null last-success time, compared against the
            // current UTC time.
            return Ms365NotificationPolicy.IsGraphSyncStale(syncState?.LastSuccessfulSyncUtc, DateTime.UtcNow);
        }

        private static bool TryStampMs365QuarantineVerdictHeader(string emlFilePath, out string reason)
        {
            reason = null;

            if (string.IsNullOrWhiteSpace(emlFilePath))
            {
                reason = "No emlFilePath";
                return false;
            }

            if (!File.Exists(emlFilePath))
            {
                reason = "EML file not found";
                return false;
            }

            try
            {
                MimeMessage message;
                // The message is fully loaded and the read stream is closed before the same path
                // is reopened with FileMode.Create, which truncates it. Writing while the read
                // stream was still open would conflict with it.
                using (var fs = new FileStream(emlFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    message = MimeMessage.Load(fs);
                }

                // Replace sets the verdict header, adding it if absent. The quarantine-mode header
                // is removed so only the verdict remains.
                message.Headers.Replace("X-LANDETRO-ME-Verdict", "quarantine");
                message.Headers.RemoveAll("X-LANDETRO-ME-MS365-Quarantine-Mode");

                using (var fs = new FileStream(emlFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    message.WriteTo(fs);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Load and write failures are logged and returned as false with the exception
                // message, so the caller decides the SMTP reply.
                Log.Error("Failed to stamp MS365 quarantine verdict header. [{0}]", ex.ToString());
                reason = ex.Message;
                return false;
            }
        }

        [HttpPost]
        [Route("scan")]
        public async Task<IHttpActionResult> ScanEmail([FromBody] ScanEmailRequest request)
        {
            try
            {
                if (request == null)
                {
                    return BadRequest("Invalid input data.");
                }

                // If the lookup throws, the failure is logged and null is carried forward. Each
                // MS365 step below has its own try/catch, so scanning still goes ahead.
                IRemotingHelper remotingHelper = null;
                try
                {
                    remotingHelper = GlobalObjects.GetRemotingHelperInstance();
                }
                catch
                {
                    Log.Error("Failed to get remoting helper instance");
                }

                // Determine email direction
                var emailDirectionHelper = new EmailDirectionHelper();
                var emailDirection = emailDirectionHelper.DetermineEmailDirection(request);
                // All three flags default to false, so any failure in MS365 evaluation falls back
                // to normal scanning without pass-through.
                var ms365EnforcementApplied = false;
                var ms365ScopeMatch = false;
                var ms365QuarantinePassThrough = false;

                if (emailDirection == EmailDirection.Unknown)
                {
                    return BadRequest("Error processing sender details");
                }

                // DIRECT_SMTP_PassThrough ONLY applies to in-scope MS365 recipients (inbound only)
                if (emailDirection == EmailDirection.Incoming)
                {
                    Ms365GraphSyncState syncState = null;
                    try
                    {
                        syncState = remotingHelper.GetMs365GraphSyncState();
                        // The scope reason is discarded here; only the enforcement result and the
                        // graph match are used.
                        ms365EnforcementApplied = IsInEffectiveMs365Scope(request, syncState, remotingHelper, out ms365ScopeMatch, out _);
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Error in MS365 scope calculation. [{0}]", ex.ToString());
                    }

                    if (ms365EnforcementApplied)
                    {
                        try
                        {
                            var settings = remotingHelper?.GetMs365GraphSettings();
                            // Only the Microsoft365 quarantine mode sets the flag. A missing
                            // helper or missing settings leaves it false.
                            ms365QuarantinePassThrough = settings?.QuarantineMode == Ms365QuarantineMode.Microsoft365;
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Error reading MS365 graph settings. [{0}]", ex.ToString());
                        }

                        // Stale Graph sync: pass the email through without scanning
                        try
                        {
                            // When sync is stale, the reporter runs first, then the reply is 250
                            // "250 OK" and not rejected, and no processor runs.
                            if (ShouldPassThroughOnStaleMs365GraphSync(syncState))
                            {
                                StaleSyncReporter.Report(remotingHelper, syncState, request, DateTime.UtcNow);
                                return Ok(BuildMs365PassThroughResponse(250, SmtpErrorCodes.SuccessMessage, request));
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("MS365 enforcement evaluation failed. [{0}]", ex.ToString());
                        }
                    }
                    else if (ms365ScopeMatch)
                    {
                        Log.Info("MS365 recipient domain has no relay route; scanning normally without pass-through.");
                    }
                }

                // The order of this sequence is the order in which processors run and can stop the
                // chain.
                var emailProcessors = EmailProcessorFactory.GetProcessors(emailDirection);

                // Initialize response object with default values
                var response = new ScanEmailResponse
                {
                    IsRejected = false,
                    IsWhitelisted = false,
                    Receipients = string.Join(";", request.Recipients),
                    EmlFilePath = request.EmlFilePath
                };

                // The context starts fresh with the pass-through flag set before the first
                // processor. If the processor list is empty, the default response goes back with
                // IsRejected false and no SmtpCode set.
                var context = new EmailProcessingContext();
                context.Ms365QuarantinePassThrough = ms365QuarantinePassThrough;
                foreach (var processor in emailProcessors)
                {
                    var result = await processor.Process(request, context);
                    // Both values are replaced by each result, so the reply is always the most
                    // recent processor's response.
                    context = result.context;
                    response = result.Response;

                    // This is checked before IsRejected, so a confirmed quarantine under
                    // pass-through wins even if the response is also marked rejected.
                    if (result.Response.Ms365PassThroughQuarantined)
                    {
                        // The scan engine confirmed a quarantine. Stamp a quarantine verdict in the EML
                        // before returning the result.
                        Log.Info("MS365 quarantine pass-through override active; scan engine confirmed quarantine. processor={0}; smtpCode={1}",
                            processor.GetType().FullName, result.Response.SmtpCode);

                        var verdictRelabelled = false;
                        try
                        {
                            string stampReason;
                            // The processor's EML path is preferred, and the request's path is
                            // used when the processor's is blank.
                            var quarantineEmlPath = !string.IsNullOrWhiteSpace(response.EmlFilePath) ? response.EmlFilePath : request.EmlFilePath;
                            verdictRelabelled = TryStampMs365QuarantineVerdictHeader(quarantineEmlPath, out stampReason);
                            if (verdictRelabelled)
                            {
                                Log.Info("MS365 quarantine pass-through: stamped verdict header in EML. path={0}", quarantineEmlPath);
                            }
                            else
                            {
                                Log.Error("MS365 quarantine pass-through: failed to stamp verdict header. path={0}; reason={1}", quarantineEmlPath, stampReason);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("MS365 quarantine pass-through: exception while stamping verdict header. [{0}]", ex.ToString());
                        }

                        // If the verdict cannot be relabelled on disk, fall back to a temporary rejection.
                        response.IsRejected = !verdictRelabelled;
                        // A successful stamp gives 250 "250 OK" and not rejected. A failed stamp
                        // gives 451 with the temporary-error text and rejected, so SMTP treats it
                        // as retryable rather than permanent.
                        response.SmtpCode = verdictRelabelled ? SmtpErrorCodes.Success : SmtpErrorCodes.TemporaryLocalError;
                        response.SmtpMessage = verdictRelabelled ? SmtpErrorCodes.SuccessMessage : SmtpErrorCodes.TemporaryLocalErrorMessage;
                        return Ok(response);
                    }

                    if (result.Response.IsRejected)
                    {
                        // The first rejection ends the chain; later processors never run.
                        return Ok(response);
                    }

                    if (!string.IsNullOrWhiteSpace(response.Receipients))
                    {
                        // Splitting on ';' reverses the join used for Receipients, so the next
                        // processor sees the recipients as this one left them. A blank value
                        // leaves the current list unchanged.
                        request.Recipients = new List<string>(response.Receipients.Split(';'));
                    }
                }

                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error("Error in ScanEmail. [{0}]", ex.ToString());
                // The exception detail goes only to the log; the caller receives a 500 with no
                // body.
                return InternalServerError();
            }
        }
    }
}
