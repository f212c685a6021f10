/*
 * Sends the two notification messages through fixed templates. NotifyManager addresses a message
 * from and to the manager address. NotifyUser gathers the item's To, Cc and sender addresses with
 * GetUsersString and resolves each one. It adds as recipients only those whose domain is in the
 * local-domain table, with the manager as sender, and submits only if at least one local recipient
 * was found. Both methods resolve the template against the same properties XML, and the
 * constructor creates a resolver and manager separate from NAPlugin's.
 */
using MEC.NotificationServices;
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using MEC.ConfigurationServices;

namespace MEC.QAS
{
    internal class Notifier : INotifier
    {
        private const char UserSeperator = ';';
        
        private const string NotifyManagerTemplateUrl = "http://templates.landetro.com/notifymanager";
        private const string NotifyUserTemplateUrl = "http://templates.landetro.com/notifyuser";

        private readonly string _cat;
        private readonly INAPluginManager _nAPluginManager;
        private readonly INAPluginAddressResolver _nAPluginAddressResolver;


        public Notifier(IHost host, string cat)
        {
            _cat = cat;
            _nAPluginAddressResolver = new NAPluginAddressResolver(host, _cat);
            _nAPluginManager = new NAPluginManager(host, _cat);
        }

        public void NotifyManager(string xmlPropertiesString, string managerEmail)
        {
            Trace.WriteLine(String.Format("ProcessItem: sending notification to manager[{0}]...", managerEmail), _cat);

            // The notification object is disposed when the block ends, after Submit.
            using (var notificationObject = new NotificationObject(NotifyManagerTemplateUrl))
            {
                Trace.WriteLine("ProcessItem: notification created...", _cat);

                var me = new MessageEnvelope();
                me.Sender = managerEmail;
                me.AddRecipient(managerEmail);
                notificationObject.ResolveTemplates(xmlPropertiesString);
                notificationObject.Submit(me);

                Trace.WriteLine("ProcessItem: manager notification sent", _cat);
            }
        }

        public void NotifyUser(Item item, IDictionary hashLocalDomains, string xmlPropertiesString, string managerEmail)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            Trace.WriteLine("ProcessItem: sending notification to user(s)...", _cat);
            using (var notificationObject = new NotificationObject(NotifyUserTemplateUrl))
            {
                Trace.WriteLine("ProcessItem: notification created...", _cat);

                var me = new MessageEnvelope();
                me.Sender = managerEmail;

                string strUsers = GetUsersString(item);

                Trace.WriteLine(String.Format("ProcessItem: users in the item[{0}], checking for local ones...", strUsers), _cat);

                string[] users = strUsers.Split(new Char[]{UserSeperator});

                bool needToNotify = false;
                foreach (string userToProcess in users)
                {
                    string address = _nAPluginAddressResolver.ExtractAddress(userToProcess);

                    Trace.WriteLine(String.Format("ProcessItem: checking user[{0}]...", address), _cat);

                    if (_nAPluginManager.IsLocal(hashLocalDomains, address))
                    {
                        needToNotify = true;
                        Trace.WriteLine(String.Format("ProcessItem: local user found[{0}], adding to the recipient list...", address), _cat);
                        me.AddRecipient(address);
                    }
                }

                // With no local recipient the template is never resolved and nothing is sent.
                if (needToNotify)
                {
                    notificationObject.ResolveTemplates(xmlPropertiesString);
                    notificationObject.Submit(me);

                    Trace.WriteLine("ProcessItem: notification sent", _cat);
                }
                else
                {
                    Trace.WriteLine("ProcessItem: no local recipients found, ignoring notification...", _cat);
                }
            }
        }

        private static string GetUsersString( Item item)
        {
            var sb = new StringBuilder();

            if (item.Properties[ItemSchema.PROPID_ItemAddrTo] != null)
            {
                sb.Append(NAPluginAddressResolver.JoinRecipientList(item.Properties[ItemSchema.PROPID_ItemAddrTo].ToString()));
            }

            if (item.Properties[ItemSchema.PROPID_ItemAddrCc] != null)
            {
                if (NotEndsWithSemicolon(sb))
                {
                    sb.Append(UserSeperator);
                }

                sb.Append(item.Properties[ItemSchema.PROPID_ItemAddrCc].ToString());
            }

            if (item.Properties[ItemSchema.PROPID_ItemSenderAddrType] != null)
            {
                if(NotEndsWithSemicolon(sb))
                {
                    sb.Append(UserSeperator);
                }

                sb.AppendFormat("{0}:", item.Properties[ItemSchema.PROPID_ItemSenderAddrType]);
                sb.Append(item.Properties[ItemSchema.PROPID_ItemSenderEmailAddress]);
            }

            if (EndsWithSemicolon(sb))
            {
                sb.Remove(sb.Length - 1, 1);
            }

            // If none of those properties produced text, display To and Cc are used instead, as in
            // ConvertPropsToXML.
            if (sb.Length == 0)
            {
                sb = new StringBuilder();

                sb.Append(item.Properties[ItemSchema.PROPID_ItemDisplayTo]);
                if (NotEndsWithSemicolon(sb))
                {
                    sb.Append(UserSeperator);
                }

                sb.Append(item.Properties[ItemSchema.PROPID_ItemDisplayCc]);

                if (EndsWithSemicolon(sb))
                {
                    sb.Remove(sb.Length - 1, 1);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Both helpers return false for an empty builder, so they are not each other's negation
        /// and no separator is added to an empty builder.
        /// </summary>
        private static bool EndsWithSemicolon(StringBuilder usersString)
        {
            return (usersString.Length > 0 && usersString[usersString.Length - 1] == UserSeperator);
        }

        private static bool NotEndsWithSemicolon(StringBuilder usersString)
        {
            return (usersString.Length > 0 && usersString[usersString.Length - 1] != UserSeperator);
        }
    }
}
