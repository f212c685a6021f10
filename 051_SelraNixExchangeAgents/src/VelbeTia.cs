/*
 * Registers an Exchange SMTP receive agent that tags each incoming message and hands it to a COM
 * scan engine before the message data is accepted. The factory builds one settings object and one
 * item source context, and every agent it creates shares both. At end of headers the agent appends
 * tracking headers. At the DATA command it fills a property bag with sender, recipients, session
 * and timing details and passes it with a stream over the message to the engine. It then rejects
 * the command, delays it or records a whitelist flag on the mail item, depending on the engine's
 * result bits.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Xml.XPath;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;
using MEC.ExchangeAgents.Base;
using GFISCANSLib;

namespace SelraNix.ExchangeAgents
{
	/// <summary>
	/// Presents a mail item to the scan engine as a stream, with the shared base class doing the
	/// work under this agent's name; DataCommandEventHandler passes it where an IStream is
	/// expected.
	/// </summary>
	public class ExMessageStream : BaseMessageStream
	{
		public ExMessageStream(MailItem mailitem, MimePart mimepart)
			: base(mailitem, mimepart, "VelbeTia") { }
	}

	public class VelbeTiaFactory : SmtpReceiveAgentFactory
    {
		const string CATEGORY = "VelbeTia";
		/// <summary>
		/// Created once in init_item_ctx and shared by every agent, so it must stay alive until
		/// Close releases it.
		/// </summary>
		private ItemSourceContext m_itemsourcecontext;
		private Settings m_settings = new Settings();

		/// <summary>
		/// Any failure here is logged and rethrown, so the factory is never left half-built.
		/// Settings are loaded before the scan context is set up.
		/// </summary>
		public VelbeTiaFactory()
		{
			// Auto-flush and the explicit flushes below make trace lines reach their listeners
			// straight away, so a failure during loading still leaves its last trace line written
			// out.
			try { System.Diagnostics.Trace.AutoFlush = true; } catch { }

			// Basic diagnostics (won't throw)
			string asmLocation = "<unknown>";
			string asmVersion = "<unknown>";
			string fileVersion = "<unknown>";
			int pid = -1;

			try { pid = System.Diagnostics.Process.GetCurrentProcess().Id; } catch { }

			// Each diagnostic lookup is wrapped on its own, so a missing location or version only
			// leaves its placeholder text in the startup line.
			try
			{
				var asm = typeof(VelbeTiaFactory).Assembly;
				asmLocation = asm.Location;
				asmVersion = (asm.GetName().Version != null) ? asm.GetName().Version.ToString() : "<null>";

				try
				{
					fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(asmLocation).FileVersion ?? "<null>";
				}
				catch { }
			}
			catch { }

			System.Diagnostics.Trace.WriteLine(
				$"VelbeTiaFactory::ctor >> pid={pid} asmVer={asmVersion} fileVer={fileVersion} loc={asmLocation}",
				CATEGORY
			);
			try { System.Diagnostics.Trace.Flush(); } catch { }

			// 1) Settings.Init() – wrap with its own try/catch
			try
			{
				System.Diagnostics.Trace.WriteLine("VelbeTiaFactory::Settings.Init >>", CATEGORY);
				var sw = System.Diagnostics.Stopwatch.StartNew();

				m_settings.Init();

				System.Diagnostics.Trace.WriteLine(
					$"VelbeTiaFactory::Settings.Init << OK ({sw.ElapsedMilliseconds}ms)",
					CATEGORY
				);
				try { System.Diagnostics.Trace.Flush(); } catch { }
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(
					"FATAL VelbeTiaFactory::Settings.Init FAILED: " + ex.ToString(),
					CATEGORY
				);
				try { System.Diagnostics.Trace.Flush(); } catch { }
				// Rethrowing after the trace line lets the failure surface to the host instead of
				// yielding a factory without settings.
				throw;
			}

			// 2) init_item_ctx() – wrap with its own try/catch
			try
			{
				System.Diagnostics.Trace.WriteLine("VelbeTiaFactory::init_item_ctx >>", CATEGORY);
				var sw = System.Diagnostics.Stopwatch.StartNew();

				init_item_ctx();

				System.Diagnostics.Trace.WriteLine(
					$"VelbeTiaFactory::init_item_ctx << OK ({sw.ElapsedMilliseconds}ms)",
					CATEGORY
				);
				try { System.Diagnostics.Trace.Flush(); } catch { }
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(
					"FATAL VelbeTiaFactory::init_item_ctx FAILED: " + ex.ToString(),
					CATEGORY
				);
				try { System.Diagnostics.Trace.Flush(); } catch { }
				// Rethrown for the same reason as the settings failure: agents cannot scan without
				// a context.
				throw;
			}

			System.Diagnostics.Trace.WriteLine("VelbeTiaFactory::ctor << OK", CATEGORY);
			try { System.Diagnostics.Trace.Flush(); } catch { }
		}


        /// <summary>
        /// Each new agent gets the factory's shared context and settings rather than its own
        /// copies.
        /// </summary>
        public override SmtpReceiveAgent CreateAgent(SmtpServer server)
        {
			System.Diagnostics.Trace.WriteLine("VelbeTiaFactory::CreateAgent()", CATEGORY);

			return new VelbeTia(server, m_itemsourcecontext, m_settings);
        }

        public override void Close()
        {
			// The shared context is released before the base close runs, so no agent should still
			// be scanning at this point.
			m_itemsourcecontext.uninitItemSourceContext();

			base.Close();
        }

		/// <summary>
		/// Builds the shared scan context from a property bag that carries only a source id.
		/// </summary>
		private void init_item_ctx()
		{
			// init item source context

			m_itemsourcecontext = new ItemSourceContext();

			IPropertyBag propbag = NativeMethods.CreatePropertyHolder();
			System.Diagnostics.Trace.WriteLine("Property bag created", CATEGORY);

			// Boxed as a uint so the property bag holds an unsigned value; DataCommandEventHandler
			// writes the same id again for each item.
			object o = (uint)5;
			propbag.Write("http://schemas.landetro.com/selranix/item/sourceid", ref o);

			System.Diagnostics.Trace.WriteLine("initItemSourceContext(5) >>", CATEGORY);
			try { System.Diagnostics.Trace.Flush(); } catch { }

			var sw = System.Diagnostics.Stopwatch.StartNew();
			// The returned code is only traced, not checked, so a failing code here does not stop
			// the factory from being built.
			uint hr = m_itemsourcecontext.initItemSourceContext(propbag);

			System.Diagnostics.Trace.WriteLine(
				$"initItemSourceContext(5) << hr=0x{hr.ToString("X8")} ({sw.ElapsedMilliseconds}ms)",
				CATEGORY
			);
			try { System.Diagnostics.Trace.Flush(); } catch { }
		}
    }

    public class VelbeTia : SmtpReceiveAgent
	{
		const string CATEGORY = "VelbeTia";
        /// <summary>
        /// The GUID-shaped strings are used as keys in the mail item's property collection for
        /// values later processing can read.
        /// </summary>
        private const string GuidProperty = "{9B87EB21-9F4C-49cf-950E-A08E39AF3DE6}";
		private const string WhitelistProperty = "{1120333B-50E1-4da2-AC41-E9A968430F54}";
		private const string AuthenticatedProperty = "{F8BBCD59-0692-4311-ACDB-D7E4A14F4D41}";
		private ItemSourceContext m_itemsourcecontext;
		/// <summary>
		/// Only set by OnEndOfDataHandler; nothing else in this class reads it.
		/// </summary>
		private AgentAsyncContext agentAsyncContext;
		private Settings m_settings;

        public VelbeTia(SmtpServer server, ItemSourceContext itemsourcecontext, Settings settings)
        {
            Trace.WriteLine("LandetroAsSmtpAgent::LandetroAsSmtpAgent()", CATEGORY);
            m_itemsourcecontext = itemsourcecontext;
			m_settings = settings;
            // Only end-of-headers and DATA command handlers are subscribed; OnEndOfDataHandler is
            // not wired to any event here.
            OnEndOfHeaders += new EndOfHeadersEventHandler(this.EndOfHeadersEventHandler);
			OnDataCommand += new DataCommandEventHandler(this.DataCommandEventHandler);
        }

		public void OnEndOfDataHandler(ReceiveEventSource source, EndOfDataEventArgs eodArgs)
		{
			// Queues ProcessMessage on a pool thread with the mail item as its state, then takes
			// the async context.
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessMessage), eodArgs.MailItem);
			agentAsyncContext = GetAgentAsyncContext();
		}

		// do our work here
		public void EndOfHeadersEventHandler(ReceiveMessageEventSource source, EndOfHeadersEventArgs e)
		{
			Trace.WriteLine("Processing message", CATEGORY);
			// Any exception from header processing is logged and swallowed, so the message
			// continues through transport without the headers.
			try
			{
				ProcessMessage(e);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: EndOfHeadersEventHandler: "
					+ ex.ToString(), CATEGORY);
			}
		}

		public void ProcessMessage(Object state)
		{
			// The state is cast with as, so anything other than end-of-headers arguments yields
			// null here.
			EndOfHeadersEventArgs e = state as EndOfHeadersEventArgs;
			HeaderList headers;

			try
			{
				// Capture local ip so that it will be available even in a delayed context
				Trace.WriteLine("LocalEndPoint: " + e.SmtpSession.LocalEndPoint.ToString(), CATEGORY);
				// Stored on the mail item so later handlers can still read the local endpoint
				// after the session is gone.
				e.MailItem.Properties["LANDETROLocalEndPoint"] = e.SmtpSession.LocalEndPoint;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: Failed to set LocalEndPoint property: "
					+ ex.ToString(), CATEGORY);
			}

			// Add a custom header so that later processing will know this
			// message came here, rather than it being submitted from the pickup
			// folder or some other source
			headers = e.Headers;
			// The submission header is appended before the session headers, so it comes first
			// among the added headers.
			AddSubmissionHeader(headers);
			// Add SMTP session headers so we don't have to worry about transport wrappers later
			AddSMTPSessionHeader(headers, e.SmtpSession);
		}

		private void AddSMTPSessionHeader(HeaderList headers, SmtpSession s)
		{
			// The HELO domain is copied as given; a null value is passed straight into the header
			// value.
			string heloEncodedString = s.HelloDomain;

			Trace.WriteLine("HelloDomain: " + heloEncodedString, CATEGORY);

			// Read outside the try block, so a failure here propagates up to
			// EndOfHeadersEventHandler's catch.
			string remoteIP = s.RemoteEndPoint.Address.ToString();
			Trace.WriteLine("RemoteIP: " + remoteIP, CATEGORY);
			try
			{
				Header h = Header.Create("X-LANDETRO-SMTP-HelloDomain");
				h.Value = heloEncodedString;
				headers.AppendChild(h);
				h = Header.Create("X-LANDETRO-SMTP-RemoteIP");
				h.Value = remoteIP;
				headers.AppendChild(h);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: AddSMTPSessionHeader Exception: " + ex.Message, CATEGORY);
			}
		}

		// Add this header so we know this message came via Transport pipeline, not copied to pickup folder
		// This is used by the journal agent to work out whether this message actually needs journalling.
		private void AddSubmissionHeader(HeaderList headers)
		{
			try
			{
				Header h = Header.Create("X-LANDETRO-SMTP-Submission");
				h.Value = "1";

				headers.AppendChild(h);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("error: AddSubmissionHeader Exception: " + ex.Message, CATEGORY);
			}
		}

		/// <summary>
		/// Static, so the check applies across every agent instance in the process.
		/// </summary>
		static bool m_diagnostic_initiazed;

        private void init_diagnostic(String file)
        {
            if (!m_diagnostic_initiazed)
            {
                // Set before the file is parsed, so a failed parse is not retried on a later call.
                m_diagnostic_initiazed = true;
                try
                {
                    XPathDocument doc = new XPathDocument(file);
                    XPathNavigator nav = doc.CreateNavigator();
                    XPathExpression exp = nav.Compile("/configuration/system.diagnostics/trace/listeners/*");
                    XPathNodeIterator iter = nav.Select(exp);
                    while (iter.MoveNext())
                    {
						// Listener entries are handled in document order: remove drops a listener
						// by name, and add builds one from its type name.
						if (iter.Current.LocalName == "remove")
						{
							Trace.Listeners.Remove(iter.Current.GetAttribute("name", ""));

						}
						else if (iter.Current.LocalName == "add")
                        {
                            String name = iter.Current.GetAttribute("name", "");
                            Trace.AutoFlush=true;
                            Trace.IndentSize=0;
                            // The listener type is built with a two-argument constructor taking
                            // initializeData and then the name; a type that lacks one ends the
                            // loop in the catch.
                            Type listenerType = Type.GetType(iter.Current.GetAttribute("type", ""));
                            TraceListener listener = (TraceListener)Activator.CreateInstance(listenerType, new object[] { iter.Current.GetAttribute("initializeData", ""), iter.Current.GetAttribute("name", "") });
                            Trace.Listeners.Add(listener);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("init_diagnostic excecption: " + ex.Message, CATEGORY);
                }
            }
        }

        /// <summary>
        /// Builds the scan request for one message and acts on the engine's verdict before the DATA
        /// command is accepted. Every failure is logged and the command is then allowed through.
        /// </summary>
        public void DataCommandEventHandler(ReceiveCommandEventSource source, DataCommandEventArgs e)
        {
            Trace.WriteLine("DataCommandEventHandler", CATEGORY);
            try
            {
                // Starts as an empty GUID and is replaced with a fresh one that is also stored on
                // the mail item.
                Guid g = Guid.Empty;
				add_guid_property(e.MailItem, ref g);
                Trace.WriteLine("message uid: " + g.ToString("B"), CATEGORY);

                uint dwCookie = 5;
                uint dwScanSourceClassID = 10;

                // The null MIME part is passed through unchanged to the base stream.
                IStream stcmm = new ExMessageStream(e.MailItem, null);
                Trace.WriteLine("Message stream created.", CATEGORY);

                IPropertyBag propbag = NativeMethods.CreatePropertyHolder();
                Trace.WriteLine("Property bag created", CATEGORY);

                object o = dwScanSourceClassID;
                propbag.Write("http://schemas.landetro.com/selranix/item/sourceclassid", ref o);

                o = dwCookie;
                propbag.Write("http://schemas.landetro.com/selranix/item/sourceid", ref o);

                o = e.MailItem.FromAddress.ToString();
                propbag.Write("http://schemas.landetro.com/selranix/item/senderemailaddress", ref o);

                o = "SMTP";
                propbag.Write("http://schemas.landetro.com/selranix/item/senderaddrtype", ref o);

				// recipient addresses
                GetRecipients(propbag, e.MailItem);

                o = 8;
                propbag.Write("http://schemas.landetro.com/mailessentials/mta/msgprops/SMTPCommand", ref o);

				// A missing HELO domain is written as an empty string rather than null.
				o = e.SmtpSession.HelloDomain != null
					? e.SmtpSession.HelloDomain
					: "";
				propbag.Write("http://schemas.landetro.com/mailessentials/mta/msgprops/helo_domain", ref o);

                o = e.SmtpSession.RemoteEndPoint.Address.ToString();
                propbag.Write("http://schemas.landetro.com/mailessentials/mta/msgprops/connect_srv_ip", ref o);

				o = g.ToString("B");
				propbag.Write("http://schemas.landetro.com/mailessentials/mta/msgprops/UniqueEmailID", ref o);

				// Converting to text with the invariant format and parsing it back keeps the local
				// time only to whole seconds. For example, 14:03:07.850 is written as 14:03:07.
				var arrivaltime = e.MailItem.DateTimeReceived.ToLocalTime();
				String arrivaltimeString = Convert.ToString(arrivaltime, System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);
				o = Convert.ToDateTime(arrivaltimeString, System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);
				propbag.Write("http://schemas.landetro.com/selranix/item/deliverytime", ref o);
				Trace.WriteLine("Arrival Time: " + arrivaltimeString, CATEGORY);

				// smtp authentication
				bool connectionAuthenticated = false;

				// Any authentication source other than None counts as authenticated.
				if (e.SmtpSession != null && e.SmtpSession.AuthenticationSource != AuthenticationSource.None)
				{
					connectionAuthenticated = true;
				}

				o = connectionAuthenticated;
				propbag.Write("http://schemas.landetro.com/mailessentials/item/connectionauthenticated", ref o);
				Trace.WriteLine($"SMTP authenticated [{connectionAuthenticated}]", CATEGORY);
				// Set on the mail item before the scan, so it is present even if the scan fails.
				e.MailItem.Properties[AuthenticatedProperty] = connectionAuthenticated;

				// fill message stream
				MemoryStream itemstrm = new MemoryStream();
                // The property bag is saved into an in-memory stream, and that stream is what the
                // engine receives as the item description.
                IStream itemcmm = new ManagedIStream(itemstrm);
                IPersistStream ipsm = (IPersistStream)propbag;
                ipsm.Save(itemcmm, true);
                Trace.WriteLine("Property bag persisted to IStream", CATEGORY);

                // call scan 
                uint dwResult = 0;
                Trace.WriteLine("calling scan engine", CATEGORY);
                try { System.Diagnostics.Trace.Flush(); } catch { }

                uint hr;
                var sw = System.Diagnostics.Stopwatch.StartNew();

                try
                {
                    hr = m_itemsourcecontext.processItem(itemcmm, stcmm, out dwResult);
                }
                catch (COMException ex)
                {
                    Trace.WriteLine("error: scan engine COM Exception " + ex.Message, CATEGORY);
					// A COM failure is turned into its HRESULT, so it reaches the same FAILED
					// check as a returned error code.
					hr = (uint)ex.ErrorCode;
                }

                System.Diagnostics.Trace.WriteLine(
					$"scan engine call elapsed={sw.ElapsedMilliseconds}ms hr=0x{hr.ToString("X8")} resultRaw={dwResult}",
					CATEGORY
				);
				try { System.Diagnostics.Trace.Flush(); } catch { }

				// On failure the method returns before any verdict is applied, leaving the command
				// accepted and no whitelist property set.
				if (ItemSourceContext.FAILED(hr))
                {
                    Trace.WriteLine("error: Failed to scan mail: " + hr.ToString("X"), CATEGORY);
                    return;
                }

                Trace.WriteLine("scan engine called (" + dwResult + ")", CATEGORY);

                //Check for tar pit action
		        if ((dwResult & 0x0080) == 0x0080)
		        {
			        // The tar-pit bit is checked first and wins over the block bit. For example,
			        // with SMTPTarPitDelay 10 the thread sleeps 10000 ms and then rejects the
			        // command.
			        Trace.WriteLine("tar pit delay: " + m_settings.SMTPTarPitDelay + " seconds", CATEGORY);
					Thread.Sleep((int)m_settings.SMTPTarPitDelay * 1000);
					source.RejectCommand(SmtpResponse.UnsupportedCommand);
		        }
                //Check for block action (SMTP Service Denied)
                else if ((dwResult & 0x0100) == 0x0100)
                {
                    // Reached only when the tar-pit bit 0x0080 is clear and the block bit 0x0100
                    // is set.
                    source.RejectCommand(SmtpResponse.TimeoutOccurred);
                }
				// retrieve whitelisted property
		        else
		        {
					bool whitelisted = false;
			        try
			        {
						// A failed read or a value that is not a bool is swallowed, leaving
						// whitelisted false.
						propbag.Read("http://schemas.landetro.com/mailessentials/ase/msgprops/whitelisted", ref o, null);
				        whitelisted = (bool)o;
			        }
			        catch {}
					Trace.WriteLine("whitelist flag: " + whitelisted.ToString(), CATEGORY);

					// Written only when neither bit 0x0080 nor 0x0100 is set, so rejected messages
					// carry no whitelist property.
					e.MailItem.Properties[WhitelistProperty] = whitelisted;
		        }
            }
			catch (Exception ex)
			{
				Trace.WriteLine("error: exception: " + ex.ToString(), CATEGORY);
			}
        }

        /// <summary>
        /// Joins every recipient into one string, each wrapped and followed by a semicolon.
        /// </summary>
        private static void GetRecipients(IPropertyBag propbag, MailItem mailitem)
        {
			object o;

            var reccnt = mailitem.Recipients.Count;
            Trace.WriteLine("recipient cnt: " + reccnt, CATEGORY);

            StringBuilder recalladdr = new StringBuilder();

            // For two recipients a@x and b@y the result is "[SMTP:a@x];[SMTP:b@y];", and with no
            // recipients it is an empty string.
            for (int i = 0; i < reccnt; i++)
            {
                StringBuilder currecaddr = new StringBuilder();
                currecaddr.Append("[SMTP:");
                currecaddr.Append(mailitem.Recipients[i].Address.ToString());
                currecaddr.Append("]");
                currecaddr.Append(";");

                recalladdr.Append(currecaddr.ToString());
            }

            Trace.WriteLine("recipients: " + recalladdr.ToString(), CATEGORY);
            o = recalladdr.ToString();
            propbag.Write("http://schemas.landetro.com/selranix/item/addrto", ref o);
        }

        private void add_guid_property(MailItem m, ref Guid guid)
		{
			try
			{
				// The new GUID is assigned before the property is stored, so if storing throws,
				// the caller still gets the new value.
				guid = Guid.NewGuid();
				m.Properties[GuidProperty] = guid;
			}
			catch (Exception ex)
			{
                Trace.WriteLine("error: add_guid_property: " + ex.Message, CATEGORY);
			}
		}
	}

    class NativeMethods
    {
        /// <summary>
        /// Wraps the scan library's factory call, used by both the factory and the agent to get a
        /// fresh property bag.
        /// </summary>
        public static IPropertyBag CreatePropertyHolder() { return GFISCANSLib.PropertyHolder.CreatePropertyHolder(); }

        /// <summary>
        /// Declares the Win32 temp-file-name function with the return value marshalled as an
        /// unsigned 32-bit value.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.U4)]
        public static extern int GetTempFileName(
            String lpPathName,
            String lpPrefixString,
            [MarshalAs(UnmanagedType.U4)] UInt32 uUnique,
            StringBuilder lpTempFileName);

        /// <summary>
        /// The private constructor keeps this holder of static helpers from being instantiated.
        /// </summary>
        private NativeMethods()
        {
        }
    }
}
