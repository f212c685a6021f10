/*
 * After an update run, this plugin picks an email template from the download and update final
 * states in the shared parameter table, fills in placeholder values and sends the message to the
 * administrator address. The host calls DoWork, which passes the table to Notify. Notify may store
 * an error text in the table and then calls _notify with a template name. _notify builds the
 * placeholder table, resolves the template and submits it, and it only traces failures in creating
 * or sending the notification.
 */
using System;
using LANDETRO.Common.AutoUpdate.Base;
using Microsoft.Win32;
using System.Diagnostics;

using MEC.NotificationServices;

namespace MEC.AutoUpdate
{
    /// <summary>
    /// Only DoWork does real work here: Init always returns true, and Uninit only writes a trace.
    /// </summary>
    public class AuNotify : IAUPlugin
    {
        private const string CATEGORY = "AutoUpdate";

        public struct AUNOTIFYPROPERTY
		{
			/// <summary>
			/// Notify stores the chosen download or update error text under this key, and _notify
			/// reads it for the [UPDATERERROR] placeholder.
			/// </summary>
			public const string UPDATERERRORMESSAGE = "AUNOTIFY_UPDATERERRORMESSAGE";
		}

		public AuNotify()
		{
			Trace.WriteLine("AuNotify::AuNotify()", CATEGORY);
		}

        public bool Init()
        {
            Trace.WriteLine("AuNotify::Init()", CATEGORY);
            return true;
        }

        public void DoWork(System.Collections.Hashtable parm, IAUCoreContext aucore)
        {
            Trace.WriteLine("AuNotify::DoWork()", CATEGORY);
            Notify(parm);
        }

        public void Uninit() 
        {
            Trace.WriteLine("AuNotify::Uninit()", CATEGORY);
        }

        private bool is_gp_sent(System.Collections.Hashtable parm, string val)
        {
            using (RegistryKey gpkey = Registry.LocalMachine.OpenSubKey((string)parm["MSECPROPERTY_SUITEREGISTRYROOT"] + "\\licsvc"))
            {
                Object o = gpkey.GetValue(val);
                if (o == null) //if gp doesn't exist, always send notifications
                {
                    return false;
                }
                else // if gp exists and is not zero, notification has already been sent
                {
                    return ((int)o == 0) ? false : true;
                }
            }
        }

        private void set_gp_flag(System.Collections.Hashtable parm, string val)
        {
            using (RegistryKey gpkey = Registry.LocalMachine.OpenSubKey((string)parm["MSECPROPERTY_SUITEREGISTRYROOT"] + "\\licsvc", true))
            {
                gpkey.SetValue(val, 1);
            }
        }

        private void clear_gp_flag(System.Collections.Hashtable parm, string val)
        {
            using (RegistryKey gpkey = Registry.LocalMachine.OpenSubKey((string)parm["MSECPROPERTY_SUITEREGISTRYROOT"] + "\\licsvc", true))
            {
                gpkey.SetValue(val, 0);
            }
        }

        private void Notify(System.Collections.Hashtable parm)
        {
            Trace.WriteLine("AuNotify::Notify()", CATEGORY);
          

            // Any of the six unsuccessful download states selects the download-error template.
            // Each cast unboxes the value, so the table must hold a DOWNLOADFINALSTATE under this
            // key, or the cast throws.
            if  (
					(DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_ERRORONDOWNLOAD ||
						(DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_KEYEXPIRED ||
						(DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_KEYINVALID ||
						(DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_LICDISABLED ||
						(DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_ERRORNOTSTARTED ||
						(DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADUNSUCCESSFUL_ERRORONCONNECTION
					)
            {
                if (parm["DOWNLOADFINALSTATEERROR"] != null)
                {
                    // Without this copy, [UPDATERERROR] shows "n/a" unless an earlier value is
                    // already in the table.
                    parm[AUNOTIFYPROPERTY.UPDATERERRORMESSAGE] = parm["DOWNLOADFINALSTATEERROR"];
                }
                _notify(parm, "auerrordownload");
            }
            else if (
						(DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADSUCCESSFUL_ISLATESTVERSION
						&& (UPDATEFINALSTATE)parm["UPDATEFINALSTATE"] == UPDATEFINALSTATE.UPDATESUCCESSFUL
					)
            {
                // This branch must come before the last ISLATESTVERSION branch. That branch
                // catches the remaining case: the latest version was downloaded but the update
                // state is not UPDATESUCCESSFUL.
                if ((bool)parm["MSECPROPERTY_NOTIFYONSUCCESS"])
                {
                    // The key only has to be present to choose the erp template. Its value is read
                    // later in _notify.
                    if (parm.ContainsKey("http://schemas.landetro.com/selranix/repository/erplevel"))
                    {
                        _notify(parm, "auupdatederp");
                    }
                    else
                    {
                        _notify(parm, "auupdated");
                    }
                }
                else
                {
                    Trace.WriteLine("Update successful notifications disabled", CATEGORY);
                }
            }
            else if (
						(DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADSUCCESSFUL_NOTLATESTVERSION
						&& (bool)parm["CHECKUPDATES"]
					)
            {
                // If newer files exist but CHECKUPDATES is false, no branch matches and no message
                // is sent. Any download state not tested here also sends nothing.
                _notify(parm, "aunewfilesavail");
            }
            else if 
						(
							(DOWNLOADFINALSTATE)parm["DOWNLOADFINALSTATE"] == DOWNLOADFINALSTATE.DOWNLOADSUCCESSFUL_ISLATESTVERSION
						)
            {
                if (parm["UPDATEFINALSTATEERROR"] != null)
                {
                    // The update error text takes the place of any download error text for the
                    // [UPDATERERROR] placeholder.
                    parm[AUNOTIFYPROPERTY.UPDATERERRORMESSAGE] = parm["UPDATEFINALSTATEERROR"];
                }
                if (parm.ContainsKey("http://schemas.landetro.com/selranix/repository/erplevel"))
                {
                    _notify(parm, "auerrorupdateerp");
                }
                else
                {
                    _notify(parm, "auerrorupdate");
                }
            }
        }

        private void _notify(System.Collections.Hashtable parm, string strTemplate)
        {
            Trace.WriteLine("Template: " + strTemplate, CATEGORY);

			// The keys are bracketed placeholders, and ResolveTemplates replaces each one in the
			// template with its value.
			System.Collections.Hashtable replaceString = new System.Collections.Hashtable();

			//Template string from the parm
			replaceString["[ENGINE]"] = (string)parm["MSECPROPERTY_DISPLAYNAME"];
			replaceString["[SALES]"] = (string)parm["MSECPROPERTY_SALESEMAIL"];

			replaceString["[DATETIMESTAMP]"] = DateTime.Now.ToString();

            // [LICDAYSLEFT] is added only when the days-left value exists. It is stored as a boxed
            // int, not a string.
            if (parm.Contains("MSECPROPERTY_UPDATEDAYSLEFT"))
            {
                replaceString["[LICDAYSLEFT]"] = (int)parm["MSECPROPERTY_UPDATEDAYSLEFT"];
            }

            if (parm.Contains("http://schemas.landetro.com/selranix/repository/erplevel"))
            {
                // This cast needs an int under the erp key, or it throws before any notification
                // object is created.
                replaceString["[ERPLEVEL]"] = (int)parm["http://schemas.landetro.com/selranix/repository/erplevel"];
            }

            replaceString["[PRODUCTNAMESHORT]"] = (string)parm["MSECPROPERTY_PRODUCTSHORTNAME"];
			
			try
			{
				// Reading the machine name can throw. The fallback text keeps the placeholder
				// filled, so sending still goes ahead.
				replaceString["[SERVERNAME]"] = Environment.MachineName;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error: Failed to get local machine name: " + ex.Message, CATEGORY);
				replaceString["[SERVERNAME]"] = "<unknown>";
			}

			if (parm[AUNOTIFYPROPERTY.UPDATERERRORMESSAGE] != null)
			{
                replaceString["[UPDATERERROR]"] = (string)parm[AUNOTIFYPROPERTY.UPDATERERRORMESSAGE];
			}
			else
			{
				replaceString["[UPDATERERROR]"] = "n/a";
			}

          
            try
            {
                // The template name is appended to a fixed base identifier, for example
                // "auerrordownload". The outer catch handles a failure to create the object, the
                // inner catch handles a failure to send, and neither rethrows.
                using (NotificationObject notification = new NotificationObject("http://templates.landetro.com/" + strTemplate))
                {
                    try
                    {
                        MessageEnvelope ev = new MessageEnvelope();
                        
                        // The administrator address is both the sender and the only recipient.
                        ev.Sender = (string)parm["ADMINISTRATOREMAIL"];
						ev.AddRecipient((string)parm["ADMINISTRATOREMAIL"]);
										   
                        // Templates are resolved before Submit, so the message that is sent
                        // carries the substituted values.
                        notification.ResolveTemplates(replaceString);
                        notification.Submit(ev);
                    }
                    catch(Exception e)
                    {
                      Trace.WriteLine("error: _notify exception: " + e.Message, CATEGORY);
                    }
                }
            }
            catch (Exception exFailedToCreateNotifyObject)
            {
                Trace.WriteLine("Failed to create notification object: " + exFailedToCreateNotifyObject.Message, CATEGORY);
            }

        }
    }
}
