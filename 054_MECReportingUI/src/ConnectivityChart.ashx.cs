/*
 * Sends a PNG contact chart to the browser, built from data already in the session, then saves the
 * chart's result map back into the session. MIEmails and MIReport must be set before the request.
 * MIEmails is removed once it is used, so each set of addresses gives one image. The first address
 * is the chart's subject, and the report's contacts are the other points. Any failure is traced
 * and leaves the response without an image.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.IO;
using MailEssentials.Reporting.ConnectivityChart;
using MEC;
using System.Diagnostics;

namespace MEC.Reporting.UI
{
    public class ConnectivityChart : IHttpHandler, IReadOnlySessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.AppendHeader("CACHE-CONTROL", "NO-CACHE");
            context.Response.AppendHeader("Pragma", "NO-CACHE");
            context.Response.AppendHeader("Expires", "-1");

            try
            {
                if (context.Session["MIEmails"] != null)
                {
                    List<string> Emails = (List<string>)context.Session["MIEmails"];
                    // After removal, a repeat request without new MIEmails gets only the no-cache
                    // headers and no image.
                    context.Session.Remove("MIEmails");
                    MEC.Reporting.Base.MailInsightReport report = (MEC.Reporting.Base.MailInsightReport)context.Session["MIReport"];

                    context.Response.ContentType = "image/png";
                    context.Response.AppendHeader("Content-Disposition", "filename=MIChart.png");
                    List<Tuple<string, string, int>> contacts =
                    report.Contacts.Select(x => new Tuple<string, string, int>(x.Username, x.Email, x.TotalEmailsCount)).ToList();

                    bool usingAD = MasterClass.GetRemotingHelperInstance().GetUserManagementObject().UsingActiveDirectory;
                    string username = null;

                    // With Active Directory, the name shown is the display name for the SID of the
                    // first address; otherwise it is the address itself.
                    if (usingAD)
                    {
                        username = MEC.Sid.GetSId.GetDisplayNameFromSid(MEC.Sid.GetSId.GetSIDFromEmail(Emails[0]));
                    }
                    else
                    {
                        username = Emails[0];
                    }

                    Tuple<string, string> subject = Tuple.Create(username, Emails[0]);

                    using (MemoryStream memStream = new MemoryStream())
                    {
                        IDictionary<string, string> MIResult =  ConnectivityGraphFactory.GenerateNew(subject, contacts,
                                                                                                   memStream, ".PNG");

                        // Rewinds so the copy starts at the first byte rather than where writing
                        // left the position.
                        memStream.Seek(0, SeekOrigin.Begin);
                        memStream.CopyTo(context.Response.OutputStream);

                        // The result map is stored only after the image has been copied to the
                        // response.
                        context.Session["MIResult"] = MIResult;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: " + ex, "Reporting");
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
