/*
 * Exchange SMTP receive agent that, once a message's headers have arrived, deletes every header
 * named X-LANDETRO-METKTSID, X-LANDETRO-METKTSIG or X-LANDETRO-ALK and then appends an
 * X-LANDETRO-SMTP-Submission header with value 1. The factory hands Exchange a new agent on each
 * CreateAgent call, and the agent's constructor subscribes EndOfHeadersEventHandler to
 * OnEndOfHeaders. That handler passes the header list to ProcessMessage, which runs the removal
 * step and then the append step. Exceptions in each step are caught and written to Trace under the
 * agent's category instead of being propagated to the transport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Exchange.Data;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;

namespace MEC.ExchangeAgents
{
    public class LandetroAvSmtpAgentFactory : Microsoft.Exchange.Data.Transport.Smtp.SmtpReceiveAgentFactory
    {
        /// <summary>
        /// Each call returns a separate agent instance with its own event subscription; the server
        /// argument is not consulted.
        /// </summary>
        public override SmtpReceiveAgent CreateAgent(SmtpServer server)
        {
            return new LandetroAvSmtpAgent();
        }
    }

    public class LandetroAvSmtpAgent : Microsoft.Exchange.Data.Transport.Smtp.SmtpReceiveAgent
    {

        /// <summary>
        /// Category string attached to each Trace.WriteLine in this class so its output can be
        /// filtered.
        /// </summary>
        const string CATEGORY = "LandetroAvSmtpAgent";

        private AgentAsyncContext agentAsyncContext;

        public LandetroAvSmtpAgent()
        {

            String cfgFile = System.Reflection.Assembly.GetCallingAssembly().
             GetModule("MEC.ExchangeAgents.LandetroAvSmtpAgent.dll").FullyQualifiedName;

            // The end-of-headers event is subscribed here, so the header rewrite happens before
            // the message body is received.
            this.OnEndOfHeaders +=
                new EndOfHeadersEventHandler(this.EndOfHeadersEventHandler);

        }

        public void OnEndOfDataHandler(ReceiveEventSource source, EndOfDataEventArgs eodArgs)
        {
            // Start the processing as a worker thread.
            ThreadPool.QueueUserWorkItem(ProcessMessage, eodArgs.MailItem);
            agentAsyncContext = this.GetAgentAsyncContext();
        }

        static private bool m_diagnostic_initiazed = false;

        public void EndOfHeadersEventHandler(ReceiveMessageEventSource source, EndOfHeadersEventArgs e)
        {
            Trace.WriteLine("Processing message", CATEGORY);
            // ToString includes the stack trace, giving more detail than the Message-only logging
            // in the helper methods.
            try
            {
                this.ProcessMessage(e.Headers);
            }
            catch (Exception exc)
            {
                Trace.WriteLine("error: EndOfHeadersEventHandler: " + exc.ToString(), CATEGORY);
            }
        }

        /// <summary>
        /// The parameter is typed object and converted with as, so any argument that is not a
        /// HeaderList becomes null; the helpers then hit a null reference inside their own try
        /// blocks and only log it.
        /// </summary>
        public void ProcessMessage(Object state)
        {
            HeaderList headers = state as HeaderList;
            // An incoming X-LANDETRO-SMTP-Submission header is not among the removed names, so it
            // would remain beside the one appended next.
            this.RemoveTicketHeaders(headers);
            this.AddSubmissionHeader(headers);
        }

        private void AddSubmissionHeader(HeaderList headers)
        {
            try
            {

                // AppendChild places the new header at the end of the list.
                Header aheader = Header.Create("X-LANDETRO-SMTP-Submission");
                aheader.Value = "1";
                headers.AppendChild(aheader);
            }
            catch (Exception exc)
            {
                Trace.WriteLine("error: AddSubmissionHeader Exception: " + exc.Message, CATEGORY);
            }
        }

        private void RemoveTicketHeaders(HeaderList headers)
        {
            try
            {
                // Matches are collected first and removed in a second loop, because removing from
                // the HeaderList while the foreach is enumerating it would disturb the
                // enumeration.
                List<Header> toRemove = new List<Header>();
                foreach (Header aheader in headers)
                {
                    // String == is an ordinal, case-sensitive comparison of whatever Name returns,
                    // so a differently cased spelling of these names does not match.
                    if (aheader.Name == "X-LANDETRO-METKTSID")
                    {
                        Trace.WriteLine("removing X-LANDETRO-TKTID: " + aheader.Value, CATEGORY);
                        toRemove.Add(aheader);
                    }
                    else if (aheader.Name == "X-LANDETRO-METKTSIG")
                    {
                        Trace.WriteLine("removing X-LANDETRO-TKTKEY: " + aheader.Value, CATEGORY);
                        toRemove.Add(aheader);
                    }
                    else if (aheader.Name == "X-LANDETRO-ALK")
                    {
                        Trace.WriteLine("removing X-LANDETRO-ALK: " + aheader.Value, CATEGORY);
                        toRemove.Add(aheader);
                    }


                }

                // Removal is by header reference, and every occurrence of a matching name was
                // collected, so repeated copies of the same header are all removed.
                foreach (Header aheader in toRemove)
                {
                    headers.RemoveChild(aheader);
                }


            }
            catch (Exception exc)
            {
                // Only exc.Message is logged; a failure partway through the removal loop leaves
                // the earlier removals in place.
                Trace.WriteLine("error: RemoveTicketHeaders Exception: " + exc.Message, CATEGORY);
            }

        }


        private void init_diagnostic(String file)
        {
            if (!m_diagnostic_initiazed)
            {
                m_diagnostic_initiazed = true;
                try
                {
                    XmlDocument xdocument = new XmlDocument();
                    xdocument.XmlResolver = null;
                    using (StreamReader sr = new StreamReader(file))
                    {
                        xdocument.Load(sr);
                    }

                    XPathDocument xPathDoc = new XPathDocument(file);
                    XPathNavigator nav = xPathDoc.CreateNavigator();
                    XPathExpression exp = nav.Compile("/configuration/system.diagnostics/trace/listeners/*");

                    XPathNodeIterator itr = nav.Select(exp);
                    while (itr.MoveNext())
                    {
                        if (itr.Current.LocalName == Convert.ToString("remove"))
                        {
                            Trace.Listeners.Remove(itr.Current.GetAttribute("name", ""));
                        }
                        else if (itr.Current.LocalName == Convert.ToString("add"))
                        {
                            String name = itr.Current.GetAttribute("name", "");
                            Trace.AutoFlush = true;
                            Trace.IndentSize = 0;

                            Type TraceType = Type.GetType(itr.Current.GetAttribute("type", ""));

                            TraceListener instance = (TraceListener)Activator.CreateInstance(TraceType,
                                                              new object[2] { itr.Current.GetAttribute("initializeData", ""),
                                                                              itr.Current.GetAttribute("name", "") });
                            Trace.Listeners.Add(instance);
                        }
                    }
                }
                catch (Exception e)
                {

                    Trace.WriteLine("init_diagnostic excecption: " + e.Message, CATEGORY);
                }
            }
        }

    }

}
