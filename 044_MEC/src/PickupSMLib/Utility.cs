/*
 * Collects helpers built on the MIME object model: property-name constants and a property-holder
 * factory, a depth-first walk that lists the attachment-like leaf parts of a message, text and
 * HTML body extraction with charset decoding, a date parser that normalises the zone offset and
 * returns local time, and a wrapper that adds an attachment part to a message and writes binary
 * data into it through a .NET stream. The MIME types treat a message as its root entity and
 * descend through the Children of multipart entities.
 */
#region Using directives

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using PickupSMLib;
using LANDETRO.MimeCOM;
using MailEssentials.Utilities.NativeWrappers;

#endregion

namespace PickupSMLib
{
    class Utility
    {
        /// <summary>
        /// URI-form property names, grouped by their path segment into config, platform,
        /// recipients, streams and operations settings.
        /// </summary>
        public const string PSM_PROP_CONFIG_REG_ROOT = "http://schemas.landetro.com/selranix/psm/config/regroot";
        public const string PSM_PROP_PLATFORM_MODEXCH = "http://schemas.landetro.com/selranix/psm/platform/modexch";
        public const string PSM_PROP_CONFIG_INIT_REMOTING = "http://schemas.landetro.com/selranix/psm/config/initremoting";
        public const string PSM_PROP_PLATFORM_SIMPLE_PICKUP_DIR = "http://schemas.landetro.com/selranix/psm/platform/simplepickupdir";
        public const string PSM_PROP_PLATFORM_REPLAY_PICKUP_DIR = "http://schemas.landetro.com/selranix/psm/platform/replaypickupdir";
        public const string PSM_PROP_PLATFORM_GENERATE_TICKETS = "http://schemas.landetro.com/selranix/psm/platform/generatetickets";
        public const string PSM_PROP_RECIPIENTS_SENDER = "http://schemas.landetro.com/selranix/psm/recipients/sender";
        public const string PSM_PROP_RECIPIENTS_RECEIVERS = "http://schemas.landetro.com/selranix/psm/recipients/receivers";
        public const string PSM_PROP_STREAMS_STREAM_TYPE = "http://schemas.landetro.com/selranix/psm/streams/streamtype";
        public const string PSM_PROP_OPERATIONS_ADD_TICKET = "http://schemas.landetro.com/selranix/psm/operations/add-ticket";
        public const string PSM_PROP_OPERATIONS_USE_SIMPLE_PICKUP_DIR = "http://schemas.landetro.com/selranix/psm/operations/simplepickupdir";
        public const string PSM_PROP_OPERATIONS_USE_REPLAY_PICKUP_DIR = "http://schemas.landetro.com/selranix/psm/operations/replaypickupdir";
        public const string PSM_PROP_OPERATIONS_USE_ALK = "http://schemas.landetro.com/selranix/psm/operations/use-alk";
        public const string PSM_PROP_OPERATIONS_ADD_DOT_STUFFING = "http://schemas.landetro.com/selranix/psm/operations/add-dotstuffing";
        public const string PSM_PROP_OPERATIONS_REMOVE_DOT_STUFFING = "http://schemas.landetro.com/selranix/psm/operations/remove-dotstuffing";

        // prophold.dll's CreatePropertyHolder: the property holder of stubs/PickupSMLib (no native prophold.dll here)
        internal static UInt32 CreatePropertyHolder(out IPropertyBag pBag) { return PropHold.CreatePropertyHolder(out pBag); }
    }
}

namespace MEC.NotificationServices
{
    /// <summary>
    /// Flat list of leaf entities gathered from a message tree; the private constructor means
    /// instances come only from GetAttachments.
    /// </summary>
    class AttachmentCollection : IMimeEntityCollection
    {
        List<IMimeEntity> _attachments = new List<IMimeEntity>();


        AttachmentCollection()
        {
        }


        /// <summary>
        /// The walk runs once here, so parts added to the message afterwards are not in the
        /// returned list.
        /// </summary>
        public static IMimeEntityCollection GetAttachments(IMimeMessage msg)
        {
            AttachmentCollection ac = new AttachmentCollection();
            IMimeEntity root = (IMimeEntity)msg;
            ac.EnumParts(root);
            return ac;
        }


        /// <summary>
        /// Recurses into every child of a multipart entity and never lists the container itself. A
        /// leaf is kept if it has a non-empty file name or its content type does not start with
        /// text/ (compared case-insensitively): an unnamed text/plain body is skipped, while an
        /// unnamed image/png part or a text/csv part named data.csv is kept.
        /// </summary>
        private void EnumParts(IMimeEntity root)
        {
            if (root.IsMultipart)
            {
                IMimeEntityCollection coll = root.Children;
                for (int i = 0; i < coll.Length; i++)
                {
                    EnumParts(coll[i]);
                }
            }
            else
            {
                string forename = root.FileName;
                if ((forename != null && forename.Length > 0) || !(root.ContentType.ToLowerInvariant().StartsWith("text/")))
                {
                    _attachments.Add(root);
                }
            }
        }


        public IEnumerator GetEnumerator()
        {
            return _attachments.GetEnumerator();
        }


        public int Length
        {
            get { return _attachments.Count; }
        }


        /// <summary>
        /// Removes the entry from this list only; the entity stays in the message.
        /// </summary>
        public void Remove(int index)
        {
            _attachments.RemoveAt(index);
        }


        public IMimeEntity this[int index]
        {
            get { return _attachments[index]; }
        }
    }


    class BodyExtractor
    {
        private IMimeMessage _msg;

        internal BodyExtractor(IMimeMessage msg)
        {
            _msg = msg;
        }

        /// <summary>
        /// Depth-first search returning the first entity, in document order, whose lower-cased
        /// content type equals contentType exactly, so the argument must be lower case. An entity
        /// is tested before its children, and null means no part matched.
        /// </summary>
        private IMimeEntity FindPart(IMimeEntity root, string contentType)
        {
            if (root.ContentType.ToLower() == contentType)
                return root;
            if (root.IsMultipart)
            {
                IMimeEntityCollection coll = root.Children;
                for (int i = 0; i < coll.Length; i++)
                {
                    IMimeEntity result = FindPart(coll[i], contentType);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        internal IMimeEntity FindPart(string contentType)
        {
            return FindPart((IMimeEntity)_msg, contentType);
        }

		/// <summary>
		/// Decodes the whole stream as text in the part's charset; an empty charset or a name
		/// GetEncoding rejects falls back to Encoding.Default. Stat supplies the stream size, the
		/// byte array is sized to it, and a single Read fills it from the current position; only
		/// the bytes the read reports are decoded.
		/// </summary>
		private string ConvertToString(IStream stream, string charset)
		{
			Encoding e = null;
            if (charset != null && charset.Length > 0)
            {
                try
                {
                    e = Encoding.GetEncoding(charset);
                }
                catch
                {
                    e = Encoding.Default;
                }
            }
            else
            {
                e = Encoding.Default;
            }
            
            System.Runtime.InteropServices.ComTypes.STATSTG ss;
            byte[] bb = null;
            int iBytesRead = 0;
            IntPtr iptr = IntPtr.Zero;
            try
            {
                stream.Stat(out ss, 1);
                // IStream.Read reports its byte count through a pointer, so a native int is
                // allocated here to receive it and freed in the finally block even when Stat or
                // Read throws.
                iptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
                bb = new byte[ss.cbSize];
                stream.Read(bb, (int)ss.cbSize, iptr);
                iBytesRead = Marshal.ReadInt32(iptr);
            }
            catch
            {
                /* some non-generic error occurred */
                throw;
            }
            finally
            {
                if (iptr != IntPtr.Zero)
                    Marshal.FreeHGlobal(iptr);
            }
            if (bb != null)
                return e.GetString(bb, 0, iBytesRead);
            return null;
		}

        /// <summary>
        /// Returns the decoded first text/plain part found by the depth-first search, or null when
        /// the message has none; GetHtmlBody does the same for text/html.
        /// </summary>
        internal string GetTextBody()
        {
            IMimeEntity body = FindPart((IMimeEntity)_msg, "text/plain");
            if (body != null)
            {
                IStream s = (IStream)body.GetData();
                return ConvertToString(s, body.Charset);
            }
            return null;
        }

        internal string GetHtmlBody()
        {
            IMimeEntity body = FindPart((IMimeEntity)_msg, "text/html");
            if (body != null)
            {
                IStream s = (IStream)body.GetData();
                return ConvertToString(s, body.Charset);
            }
            return null;
        }
    }

    /// <summary>
    /// Parses an RFC 2822 date header into local time; a failed match or an unreadable day, month,
    /// year, hour or minute returns DateTime.Now instead of throwing.
    /// </summary>
    public class Rfc2822DateTimeParser
    {
        /// <summary>
        /// One obsolete zone name with its offset from UTC; bAdd true means the hours are added to
        /// the local time to reach UTC.
        /// </summary>
        internal struct TZInfo
        {
            public string sName;
            public int tzhour;
            public int tzminute;
            public bool bAdd;

            public TZInfo(string name, int hour, int min, bool add)
            {
                sName = name;
                tzhour = hour;
                tzminute = min;
                bAdd = add;
            }
        }

        /// <summary>
        /// The leading day of week is optional and ignored, and seconds and zone are optional. The
        /// zone is either a signed four-digit offset (tz) or two or three letters (obstz).
        /// </summary>
        static Regex _rx = new Regex(
            @"(?:(?<dow>[a-zA-Z]{3}),)?\s*(?<day>[0-9]{1,2})\s*(?<month>[a-zA-Z]{3})\s*(?<year>[0-9]{2,4})\s*(?<hour>[0-9]{2}):(?<mins>[0-9]{2})(?::(?<seconds>[0-9]{2}))?\s*(?:(?<tz>[\+|\-][0-9]{4})|(?<obstz>[a-zA-Z]{2,3}))?",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        static string[] _months = new string[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
        
        /// <summary>
        /// Only the hours of these entries are used; every listed zone has zero minutes and lies at
        /// or west of UTC, so bAdd is true for each.
        /// </summary>
        static TZInfo[] _oldTZs = new TZInfo[]
        {
            new TZInfo("UT",   0, 0, true),  // UT  Universal (Time Zone)
            new TZInfo("GMT",  0, 0, true),  // GMT Greenwich Mean Time
            new TZInfo("EDT",  4, 0, true),  // EDT Eastern Daylight Time
            new TZInfo("EST",  5, 0, true),  // EST Eastern Standard Time
            new TZInfo("CDT",  5, 0, true),  // CDT Central Daylight Time
            new TZInfo("CST",  6, 0, true),  // CST Central Standard Time
            new TZInfo("MDT",  6, 0, true),  // MDT Mountain Daylight Time
            new TZInfo("MST",  7, 0, true),  // MST Mountain Standard Time
            new TZInfo("PDT",  7, 0, true),  // PDT Pacific Daylight Time
            new TZInfo("PST",  8, 0, true),  // PST Pacific Standard Time
        };


        public static DateTime Parse(string s)
        {
            Match m = _rx.Match(s);
            if (m.Success)
            {
                bool ok = true;
                DateTime dt = DateTime.Now;
                int day = 0, month = 0, year = 0, hour = 0, mins = 0, seconds = 0;
                string timezone = String.Empty;
                int tzhour = 0, tzmins = 0;
                bool bAdd = false;

                ok = Int32.TryParse(m.Groups["day"].Value, out day);
                if (!ok) return dt;

                month = TranslateMonth(m.Groups["month"].Value);
                if (month == -1) return dt;

                ok = Int32.TryParse(m.Groups["year"].Value, out year);
                if (!ok) return dt;
                // Two-digit years 00 to 49 map to 2000 to 2049 and 50 to 99 to 1950 to 1999;
                // three-digit years add 1900, so 103 becomes 2003. Four-digit years are used as
                // given.
                if (m.Groups["year"].Length == 3)
                    year += 1900;
                else if (m.Groups["year"].Length == 2)
                {
                    if (year >= 00 && year <= 49)
                        year += 2000;
                    else
                        year += 1900;
                }

                ok = Int32.TryParse(m.Groups["hour"].Value, out hour);
                if (!ok) return dt;
                ok = Int32.TryParse(m.Groups["mins"].Value, out mins);
                if (!ok) return dt;

                // Unparsable seconds fall back to 0 rather than failing the whole date.
                if (m.Groups["seconds"].Length > 0)
                {
                    ok = Int32.TryParse(m.Groups["seconds"].Value, out seconds);
                    if (!ok)
                        seconds = 0;
                }

                if (m.Groups["tz"].Length > 0)
                {
                    // An offset of +hhmm means local time is ahead of UTC, so it is subtracted,
                    // and -hhmm is added. If either half of the offset fails to parse, the offset
                    // becomes zero.
                    if (m.Groups["tz"].Value[0] == '+')
                        bAdd = false;
                    else
                        bAdd = true; 
                    
                    ok = Int32.TryParse(m.Groups["tz"].Value.Substring(1,2), out tzhour);
                    if(ok)
                    {
                        ok = Int32.TryParse(m.Groups["tz"].Value.Substring(3,2), out tzmins);
                        if(!ok)
                        {
                            tzhour = 0;
                            tzmins = 0;
                        }
                    }
                    else
                    {
                        tzhour = 0;
                        tzmins = 0;
                    }
                }
                else if (m.Groups["obstz"].Length > 0)
                {
                    // Named zones are always added; an unknown name gives -1, which is reset to 0
                    // so the time is treated as UTC.
                    bAdd = true;
                    tzmins = 0;
                    tzhour = TranslateOldStyleTimeZone(m.Groups["obstz"].Value);
                    if (tzhour == -1)
                        tzhour = 0;
                }

                // Worked example: "Tue, 1 Jul 2003 10:52:37 +0200" builds 10:52:37 UTC, subtracts
                // 2 hours to 08:52:37 UTC, then converts to the machine's local time. An
                // impossible date such as 31 Feb makes this constructor throw instead of returning
                // DateTime.Now.
                dt = new DateTime(year, month, day, hour, mins, seconds, DateTimeKind.Utc);
                if (bAdd)
                {
                    dt = dt.AddHours((double)tzhour);
                    dt = dt.AddMinutes((double)tzmins);
                }
                else
                {
                    dt = dt.AddHours((double)(-tzhour));
                    dt = dt.AddMinutes((double)(-tzmins));
                }
                return dt.ToLocalTime();
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Case-insensitive lookup of an obsolete zone name; returns its hour offset, or -1 when
        /// the name is not listed.
        /// </summary>
        private static int TranslateOldStyleTimeZone(string tz)
        {
            if (tz.Length == 1)
                return 0;
            for (int i = 0; i < _oldTZs.Length; i++)
            {
                if (String.Equals(tz, _oldTZs[i].sName, StringComparison.OrdinalIgnoreCase))
                    return _oldTZs[i].tzhour;
            }
            return -1;
        }

        /// <summary>
        /// Returns 1 for Jan through 12 for Dec, ignoring case, or -1 for an unknown abbreviation,
        /// which makes Parse give up.
        /// </summary>
        private static int TranslateMonth(string month)
        {
            for (int i = 0; i < _months.Length; i++)
            {
                if (String.Equals(month, _months[i], StringComparison.OrdinalIgnoreCase))
                    return i+1;
            }
            return -1;
        }
    }

    /// <summary>
    /// Adds a new attachment part to a message and exposes its data stream for binary writes; only
    /// byte-array writes are supported, and the two string overloads throw.
    /// </summary>
    class Attachment : IDisposable
    {
        private IStream            m_Stream = null;
        private IMimeEntity        m_BodyPart = null;
        private bool               m_bCompressed;
        private System.IO.Stream   m_StreamOver = null;


        internal Attachment(IMimeMessage msg, string sContentType, string sFileName)
        {
            m_BodyPart = msg.AddAttachment(sContentType, sFileName, false);
            m_Stream = (IStream)m_BodyPart.GetData();
            m_bCompressed = false;
            StreamOnIStream s = new StreamOnIStream(m_Stream, false);
            m_StreamOver = s;
        }

        /// <summary>
        /// Same as the other constructor, with the content type fixed to application/octet-stream.
        /// </summary>
        internal Attachment(IMimeMessage msg, string sFileName)
        {
            m_BodyPart = msg.AddAttachment("application/octet-stream", sFileName, false);
            m_Stream = (IStream)m_BodyPart.GetData();
            m_StreamOver = new StreamOnIStream(m_Stream, false);
            m_bCompressed = false;
        }


        internal void Write(string sData)
        {
            throw new NotImplementedException("Non-binary data is not supported");
        }

        internal void Write(string sData, bool bWriteLine)
        {
            throw new NotImplementedException("Non-binary data is not supported");
        }

        internal void Write(byte[] byData)
        {
            m_StreamOver.Write(byData, 0, byData.Length);
        }

        /// <summary>
        /// Flushing also closes and drops the stream wrapper, so it ends writing: a Write after
        /// Flush dereferences a null wrapper, while repeated Flush calls do nothing.
        /// </summary>
        internal void Flush()
        {
            if (m_StreamOver != null)
            {
                m_StreamOver.Flush();
                m_StreamOver.Close();
                m_StreamOver = null;
            }
        }

        internal string this[string sHeader]
        {
            get
            {
                // Takes the first header of that name; a null entry gives an empty string.
                IHeaderField h = m_BodyPart.GetHeader(sHeader)[0];
                if (h != null)
                    return h.Value;
                return string.Empty;
            }
            set
            {
                m_BodyPart.SetHeader(sHeader, value);
            }
        }

        /// <summary>
        /// Closes the wrapper if Flush was never called, then releases the body part's COM
        /// reference when it is a runtime-callable wrapper.
        /// </summary>
        public void Dispose()
        {
            if (m_StreamOver != null)
                m_StreamOver.Close();
            m_StreamOver = null;

            if (m_BodyPart != null)
                if (Marshal.IsComObject(m_BodyPart)) Marshal.ReleaseComObject(m_BodyPart);
            m_BodyPart = null;
        }
    }
}
