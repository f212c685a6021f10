/*
 * Builds the item-specific XML fragments for the notification templates and answers local-domain
 * and culture questions. ConvertPropsToXML passes the item's properties through
 * ProcessCollectionInfo, which cleans each value with UnicodeStringHelper and writes it as an
 * element. To and Cc lists are gathered into a ';'-separated buffer that becomes <itemrecipients>,
 * with each entry resolved by the address resolver. GetCustomProps writes the action state and the
 * current time after SetThreadCulture has applied the installed language, which is fetched over
 * remoting. IsLocal checks an address's domain against a shared table.
 */
using MEC.NotificationServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using MEC.QAS.Helpers;

namespace MEC.QAS
{
    internal class NAPluginManager : INAPluginManager
    {
        private const string EnCultureName = "en";
        private const char EmailDomainSplitter = '@';

        private const string ActionXmlTemplate = "<action>{0}</action>";
        private const string ShortDateXmlTemplate = "<shortdate>{0}</shortdate>";
        private const string LongDateXmlTemplate = "<longdate>{0}</longdate>";
        private const string Time24XmlTemplate = "<time24>{0}</time24>";
        private const string Time12XmlTemplate = "<time12>{0}</time12>";

        private const string DayMonthYearSlashedTemplate = "dd/MM/yyyy";
        private const string DateMonthYearSpacedTemplate = "dd MMMM yyyy";
        private const string HourMinuteSecondTemplate = "HH:mm:ss";
        private const string HourMinuteSecondAmPm = "hh:mm:ss tt";

        private const string KeyNameForwardSlash = "/";

        private const string ItemThreadReportKeyName = "itemthreatreport";
        private const string ItemStructureKeyName = "itemstructure";
        private const string ItemSenderEmailKeyName = "itemsenderemailaddress";
        private const string ItemAddressToKeyName = "itemaddrto";
        private const string ItemAddressCCKeyName = "itemaddrcc";

        private const char EmailAddressEndingChar = ';';

        private const string CDataTemplate = "<{0}><![CDATA[{1}]]></{0}>";
        private const string AddressTypeAndUnicodeFormat = "{0}:{1}";
        private const string KeyNameAndUnicodeFormat = "<{0}>{1}</{0}>";

        private const string ItemRecipientsXmlOpening = "<itemrecipients>";
        private const string ItemRecipientsXmlClosing = "</itemrecipients>";

        private const string RecipientXmlTemplate = "<recipient><![CDATA[{0}]]></recipient>";

        private const string CDataEnd = "]]>";
        private const string CDataEndSplit = "]]]]><![CDATA[>";

        private readonly string _cat;
        private readonly INAPluginAddressResolver _nAPluginAddressResolver;

        private CultureInfo _cultureInfo;

        public NAPluginManager(IHost host, string cat)
        {
            _cat = cat;
            _nAPluginAddressResolver = new NAPluginAddressResolver(host, cat);
        }

        public string ConvertPropsToXML(IDictionary collection)
        {
            if (collection == null) 
            {
                throw new ArgumentNullException("collection");
            }

            var propsXmlBuilder = new StringBuilder();
            var recipientsBuilder = new StringBuilder();

            ProcessCollectionInfo(collection, propsXmlBuilder, recipientsBuilder);

            // ProcessCollectionInfo ends each list with ';'; dropping the last one keeps Split
            // from giving a trailing empty entry.
            if (recipientsBuilder.Length > 0 && recipientsBuilder[recipientsBuilder.Length - 1] == EmailAddressEndingChar)
            {
                recipientsBuilder.Remove(recipientsBuilder.Length - 1, 1);
            }

            // Used only when no To or Cc property gave addresses: display To and Cc are joined by
            // one ';', and a null value appends nothing, so 'Ann; Bob' and 'Cy' give 'Ann;
            // Bob;Cy'.
            if (recipientsBuilder.Length == 0)
            {
                recipientsBuilder = new StringBuilder();

                recipientsBuilder.Append(collection[ItemSchema.PROPID_ItemDisplayTo]);

                if (recipientsBuilder.Length > 0 && recipientsBuilder[recipientsBuilder.Length - 1] != EmailAddressEndingChar)
                {
                    recipientsBuilder.Append(EmailAddressEndingChar);
                }

                recipientsBuilder.Append(collection[ItemSchema.PROPID_ItemDisplayCc]);

                if (recipientsBuilder.Length > 0 && recipientsBuilder[recipientsBuilder.Length - 1] == EmailAddressEndingChar)
                {
                    recipientsBuilder.Remove(recipientsBuilder.Length - 1, 1);
                }
            }

            // The element is written even when there are no recipients.
            propsXmlBuilder.Append(ItemRecipientsXmlOpening);

            if (recipientsBuilder.Length > 0)
            {
                // ExtractAddress trims each entry, so ' Bob' is handled as 'Bob'; an empty
                // segment, as in 'a;;b', gives an empty <recipient>.
                string[] recipients = recipientsBuilder.ToString().Split(new Char[] { EmailAddressEndingChar });

                foreach (string recipientToProcess in recipients)
                {
                    propsXmlBuilder.AppendFormat(RecipientXmlTemplate, EscapeCData(_nAPluginAddressResolver.ExtractAddress(recipientToProcess)));
                }
            }

            propsXmlBuilder.Append(ItemRecipientsXmlClosing);

            return propsXmlBuilder.ToString();
        }

        public Configuration.Base.IRemotingHelper GetRemotingHelperInstance()
        {
            // A new activator and helper are created on every call.
            RemotingActivator oRACT = new RemotingActivator();
            return (Configuration.Base.IRemotingHelper)oRACT.GetObject(typeof(Configuration.Base.IRemotingHelper));
        }

        public string GetCustomProps(Item item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            var sb = new StringBuilder();
            Trace.WriteLine("Setting Culture...", _cat);
            // The culture is applied before formatting, so month names, the date separator that
            // '/' stands for in 'dd/MM/yyyy', and the AM/PM designator follow the installed
            // language.
            SetThreadCulture();
            Trace.WriteLine("Setting Culture...ok", _cat);
            var today = DateTime.Now;
            // ACTION
            sb.AppendFormat(ActionXmlTemplate, item.State.GetState(ItemStateSchema.ID_ACTION));

            sb.AppendFormat(ShortDateXmlTemplate, today.ToString(DayMonthYearSlashedTemplate));
    
            sb.AppendFormat(LongDateXmlTemplate, today.ToString(DateMonthYearSpacedTemplate));

            // At 14:05:09, time24 is '14:05:09' and time12 is '02:05:09' followed by the PM
            // designator.
            sb.AppendFormat(Time24XmlTemplate, today.ToString(HourMinuteSecondTemplate));

            sb.AppendFormat(Time12XmlTemplate, today.ToString(HourMinuteSecondAmPm));

            return sb.ToString();
        }

        public bool IsLocal(IDictionary hashLocalDomains, string user)
        {
            if (hashLocalDomains == null)
            {
                throw new ArgumentNullException("hashLocalDomains");
            }

            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            int pos = user.IndexOf(EmailDomainSplitter);
            if (pos == -1)
            {
                return false;
            }

            if (user.Length > (pos + 1))
            {
                string domain = user.Substring(pos + 1);

                lock (hashLocalDomains.SyncRoot)
                {
                    return hashLocalDomains.Contains(domain);
                }
            }

            throw new ArgumentException(string.Format("user can't end with \"{0}\"", EmailDomainSplitter));
        }

        /// <summary>
        /// The first call fetches the installed language remotely. A non-English name becomes a
        /// cached CultureInfo that ignores user overrides, and later calls reapply it only where
        /// the thread's culture differs, as on another thread. English caches nothing, so each call
        /// repeats the remote query and leaves the thread culture alone. An unknown culture name
        /// makes the CultureInfo constructor throw.
        /// </summary>
        public void SetThreadCulture()
        {
            if (_cultureInfo == null)
            {
                var remotingHelper = GetRemotingHelperInstance();
                string currentCulture = remotingHelper.GetInstalledLanguage();
                if (!(currentCulture.Equals(EnCultureName, StringComparison.OrdinalIgnoreCase)))
                {
                    _cultureInfo = new CultureInfo(currentCulture, false); // culture only defines the formatting of dates, not the language of .NET messages. Language of .Net messages is OS language only
                    Thread.CurrentThread.CurrentCulture = _cultureInfo;
                    Thread.CurrentThread.CurrentUICulture = _cultureInfo;
                    Trace.WriteLine(string.Format("Culture setting - {0}", currentCulture), _cat);
                }
                else
                {
                    Trace.WriteLine("Culture english... skipping", _cat);
                }
            }
            else
            {
                if (_cultureInfo.Name == Thread.CurrentThread.CurrentCulture.Name)
                {
                    Trace.WriteLine("Culture already set... skipping", _cat);
                }
                else
                {
                    Thread.CurrentThread.CurrentCulture = _cultureInfo;
                    Thread.CurrentThread.CurrentUICulture = _cultureInfo;
                    Trace.WriteLine(String.Format("Culture setting cached - {0}", _cultureInfo.Name), _cat);
                }
            }
        }

        private void ProcessCollectionInfo(IDictionary collection, StringBuilder propsXmlBuilder, StringBuilder recipientsBuilder)
        {
            foreach (DictionaryEntry entry in collection)
            {
                string keyName = entry.Key.ToString();

                // Only keys under ItemSchema.PROP_NAMESPACE are used. The remainder loses every
                // '/' and is lowercased, so 'Item/Structure' becomes 'itemstructure', which then
                // serves as the element name.
                if (keyName.StartsWith(ItemSchema.PROP_NAMESPACE))
                {
                    keyName = keyName.Substring(ItemSchema.PROP_NAMESPACE.Length).Replace(KeyNameForwardSlash, string.Empty).ToLower();

                    // These two are written as plain elements, not CDATA, after invalid characters
                    // are replaced.
                    if (keyName == ItemThreadReportKeyName ||
                        keyName == ItemStructureKeyName)
                    {
                        var value = UnicodeStringHelper.GetUnicodedString(entry.Value.ToString());
                        propsXmlBuilder.AppendFormat(KeyNameAndUnicodeFormat, keyName, value);
                        continue;
                    }
                    if (keyName == ItemSenderEmailKeyName)
                    {
                        string addrType = (string)collection[ItemSchema.PROPID_ItemSenderAddrType];
                        if (addrType != null && addrType.Length > 0)
                        {
                            var value = UnicodeStringHelper.GetUnicodedString(entry.Value.ToString());
                            var full = String.Format(AddressTypeAndUnicodeFormat, addrType, value);

                            propsXmlBuilder.AppendFormat(CDataTemplate, keyName, EscapeCData(_nAPluginAddressResolver.ExtractAddress(full)));
                        }
                        else
                        {
                            var value = UnicodeStringHelper.GetUnicodedString(entry.Value.ToString());
                            propsXmlBuilder.AppendFormat(CDataTemplate, keyName, EscapeCData(_nAPluginAddressResolver.ExtractAddress(value)));
                        }
                        continue;
                    }
                    // To and Cc go into recipientsBuilder instead of the XML, each followed by ';'
                    // so the next list starts a new entry; null values are skipped.
                    if (keyName == ItemAddressToKeyName || keyName == ItemAddressCCKeyName)
                    {
                        if (entry.Value != null)
                        {
                            recipientsBuilder.Append(NAPluginAddressResolver.JoinRecipientList(UnicodeStringHelper.GetUnicodedString(entry.Value.ToString())));
                            if (recipientsBuilder.Length > 0 && recipientsBuilder[recipientsBuilder.Length - 1] != EmailAddressEndingChar)
                            {
                                recipientsBuilder.Append(EmailAddressEndingChar);
                            }
                        }
                        continue;
                    }

                    // Any other property becomes a CDATA element, and a null value gives an empty
                    // one.
                    string value2 = UnicodeStringHelper.GetUnicodedString(entry.Value == null ? string.Empty : entry.Value.ToString());
                    propsXmlBuilder.AppendFormat(CDataTemplate, keyName, EscapeCData(value2));
                }
            }
        }

        /// <summary>
        /// Null passes through and formats as empty text.
        /// </summary>
        private static string EscapeCData(string value)
        {
            return value == null ? null : value.Replace(CDataEnd, CDataEndSplit);
        }
    }
}
