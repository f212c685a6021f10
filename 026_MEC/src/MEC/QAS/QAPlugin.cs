/*
 * Quarantine action plugin for a mail-scanning host. ProcessItem acts on an item when a blocking
 * rule asks for quarantine or the scan failed. An inbound Microsoft 365 item in scope is only
 * flagged for pass-through. Any other item is stored, on a central host over WCF (IsSavedOnHost)
 * when centralization is enabled and that call succeeds, otherwise in the local quarantine store.
 * An action form can then be mailed, built from the item's properties as XML. Init must run first:
 * it loads the plugin priority table, the store service and the form's base URL, while
 * rule-database settings are re-read lazily whenever their update sequence number changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANDETRO.UserLookups;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Configuration;
using System.Linq;
using SelraNix.ML.QSS;

using MEC.ConfigurationServices;
using System.ServiceModel;
using MEC.Configuration.Base;
using System.Security.Cryptography.X509Certificates;
using MEC.NotificationServices;
using System.Globalization;
using System.Threading;
using SelraNix.ML;

namespace MEC.QAS
{
    /// <summary>
    /// The host calls Init once, then ProcessItem for each item; Uninit only flips isStopping.
    /// Every piece of per-instance state below is filled either by Init or lazily by ProcessItem's
    /// configuration reload.
    /// </summary>
    public class QAPlugin : IPlugin
    {
        /// <summary>
        /// Set by Init; ExtractAddress queries it for the directory service on every Exchange
        /// address it resolves, so nothing that formats addresses works before Init.
        /// </summary>
        protected IHost _host = null;
        /// <summary>
        /// PLUGIN_ID to PLUGININFO (display name and threat priority), filled once in Init.
        /// ConvertPropsToXML, AddCustomProps and AuditDHAction cast lookups from it straight to
        /// PLUGININFO, so every threat plugin id in a threat report needs an entry here.
        /// </summary>
        private Hashtable _hashPlugins = new Hashtable();
        /// <summary>
        /// Used as a set of lower-cased local domain names (the values are always true). It is
        /// cleared and rebuilt under its own lock on a configuration reload, and IsLocal reads it
        /// under the same lock.
        /// </summary>
        private Hashtable _hashLocalDomains = new Hashtable();
        private static string _cat = "QAPlugin";
        /// <summary>
        /// Folder holding the raw message files; ProcessItem joins it with each item's
        /// PROPID_ItemRawDataFile to find the content to quarantine.
        /// </summary>
        private string _sMiddleQueue;
        private const int _iBufferSize = 50*1024;
        /// <summary>
        /// Sender address of the action form, taken from MANAGEREMAIL on every configuration
        /// reload.
        /// </summary>
        private string _sManagerEmail;
        /// <summary>
        /// Form recipient used only when centralization is disabled and action forms are enabled;
        /// it is either MANAGEREMAIL or SENDTOUSER depending on QUARANTINEOPTION.
        /// </summary>
        private string _sDestinationEmail = "";

        /// <summary>
        /// Action form switch (ENABLEQAF) from the general rule, refreshed on each reload.
        /// </summary>
        private bool _bEnableQAF;
        /// <summary>
        /// Directory harvest protection switch; when true ProcessItem checks recipients before
        /// quarantining and may drop the item instead.
        /// </summary>
        private bool _bEnableQDH;
        /// <summary>
        /// When true, a dropped harvest item is written to _sQDHLogFile by AuditDHAction.
        /// </summary>
        private bool _bQDHLogEnabled;

        /// <summary>
        /// Last configuration sequence number applied. Starting at -1 means the first real value
        /// read differs and forces a load; a value of -1 read from the database forces a reload on
        /// every item.
        /// </summary>
        private int _iUSN = -1;
        /// <summary>
        /// Log path for harvest drops; a relative value is resolved against _sLogDir in
        /// DoLogPlainText.
        /// </summary>
        private string _sQDHLogFile = string.Empty;
        /// <summary>
        /// Internal and checked for null in Init, so a caller can assign the rule database before
        /// Init and Init will keep it instead of creating one through the activator.
        /// </summary>
        internal MEC.ConfigurationServices.IRuleDb _cfg;
        /// <summary>
        /// Directory lookup opened by ReloadDSSettings and used only by CheckRecipients; it is
        /// replaced whenever the connection string changes.
        /// </summary>
        private IGFIUserLocator _userLookups;
        /// <summary>
        /// Ends with a backslash, so DoLogPlainText can append a bare file name to it.
        /// </summary>
        private string _sLogDir = string.Empty;
        /// <summary>
        /// Base URL placed in every action form as &lt;baseurl&gt;; its source is chosen in Init.
        /// </summary>
        private string _sMSECUrl = string.Empty;
        /// <summary>
        /// Connection string of the currently open _userLookups, compared in ReloadDSSettings to
        /// avoid reopening an unchanged directory.
        /// </summary>
        private string _connectionString = string.Empty;

        /// <summary>
        /// Culture cached by SetCulture; it stays null when the installed language is "en".
        /// </summary>
        private CultureInfo ci;

        /// <summary>
        /// Created at the end of Init's URL block; IsSavedOnHost runs its CheckForResubmission on a
        /// new thread after the first success that follows a failure.
        /// </summary>
        private HostResubmission hostResubmission;
        private QuarantineStoreServices quarantineStoreServices;
        /// <summary>
        /// Set only by Uninit; public so other components holding this instance can see the plugin
        /// is shutting down.
        /// </summary>
        public bool isStopping = false;
        /// <summary>
        /// WCF factory for the central quarantine service. EnsureChannelFactoryOpened rebuilds it
        /// whenever it is not Opened, and IsSavedOnHost closes it when the centralization settings
        /// object changes.
        /// </summary>
        private ChannelFactory<MEC.Configuration.Base.IQuarantine> factory;
        /// <summary>
        /// Created lazily by the CentralizationSettings getter. ReloadDSSettings calls it directly,
        /// so it depends on CentralizationSettings having been read at least once, which Init does.
        /// </summary>
        private MEC.Configuration.Base.IRemotingHelper remoteHelper;
        /// <summary>
        /// Modification stamp that matched the cached centralizationSettings when they were last
        /// fetched.
        /// </summary>
        private DateTime? centralizationLastModified;
        private MEC.Configuration.Base.CentralizationObj centralizationSettings;
        /// <summary>
        /// Cleared whenever a central submission throws; the next successful submission sees it
        /// false and starts resubmission.
        /// </summary>
        bool isLastHostSubmissionSuccess = true;
        /// <summary>
        /// Starts at MinValue so the first CentralizationSettings read always asks the remote side
        /// for its modification stamp.
        /// </summary>
        DateTime lastModifedCheck = DateTime.MinValue;
        public QAPlugin()
        {
        }

        /// <summary>
        /// Virtual so the appSettings source can be replaced; returns null for a missing key, which
        /// callers treat like an empty value.
        /// </summary>
        protected virtual string GetConfiguration(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Returns false only when the plugin list cannot be read. A failure while reading the form
        /// URL is only logged and Init still returns true, so hostResubmission and possibly
        /// quarantineStoreServices stay unset.
        /// </summary>
        public bool Init( IHost Host )
        {
            this._host = Host;
            Trace.WriteLine( "Initializing...", _cat );
            // An empty or missing MalwareMiddleQueuePath falls back to ProductPath joined with
            // "MiddleQueue".
            _sMiddleQueue = GetConfiguration( "MalwareMiddleQueuePath" );
            if( null == _sMiddleQueue || 0 == _sMiddleQueue.Length )
            {
                _sMiddleQueue = Path.Combine( GetConfiguration( "ProductPath" ), "MiddleQueue" );
            }
            Trace.WriteLine( string.Format( "MiddleQueue[{0}]", _sMiddleQueue ), _cat );
            // Plain concatenation rather than Path.Combine; the trailing backslash is what
            // DoLogPlainText relies on.
            _sLogDir = GetConfiguration( "ProductPath" ) + @"\Logs\";
            Trace.WriteLine( string.Format( "Logdir[{0}]", _sLogDir ), _cat );
            MEC.RemotingActivator activator = new MEC.RemotingActivator();
            if( null == this._cfg )
            {
                Trace.WriteLine( "Creating CS instance...", _cat );
                _cfg = (MEC.ConfigurationServices.IRuleDb)activator.GetObject(
                    typeof( MEC.ConfigurationServices.IRuleDb ) );
            }
            Trace.WriteLine( "Loading plugin list...", _cat );
            try
            {
                // Each SCANPLUGIN row gives a display name and priority keyed by PLUGIN_ID; a
                // repeated id overwrites the earlier row, so the last one wins.
                MEC.ConfigurationServices.IRule rule = _cfg.Read( "Rule://scanplugins/plugins" );
                MEC.ConfigurationServices.IRuleValueList col = rule.GetValueEx( "SCANPLUGIN" );
                for( int i = 0; i < col.Count; i++ )
                {
                    PLUGININFO pi;
                    pi.sPluginName = col.GetValue( "PLUGIN_DISPLAYNAME", i ).ToString( );
                    // The cast needs the stored priority to be a boxed Int32; any other type
                    // throws and Init returns false.
                    pi.iPluginThreatPriority = (Int32)col.GetValue( "PLUGIN_THREATPRIORITY", i );
                    _hashPlugins[col.GetValue( "PLUGIN_ID", i )] = pi;
                }
                // Both handles are closed only on success; on an exception Init returns false
                // without closing them.
                col.Close( );
                rule.Close( );
            }
            catch( Exception exx )
            {
                Trace.WriteLine( string.Format( "ERROR: failed to load plugin list[{0}]", exx ), _cat );
                return false;
            }

            //Read RegistryKey.ini
            try
            {
                // The remoting helper gives the user-level quarantine settings consulted below
                // when centralization is off.
                IRemotingHelper helper = this.GetRemotingHelperInstance();
                QuarantineSettingsObj obj = helper.SelectFromQuarantine();
                quarantineStoreServices = GetQuarantineStoreServices(activator);
                // Seeding PreviousCentralization here means IsSavedOnHost sees no change, and so
                // does not close the factory, on its first call.
                PreviousCentralization = this.CentralizationSettings;
                //check for Centralization, if Enabled then UI url should be read from centralization config
                if (this.CentralizationSettings.QuarantineSettings.Status == CentralizationStatus.Enabled)
                {
                    this._sMSECUrl = CentralizationSettings.QuarantineSettings.HostURL;
                    Trace.WriteLine(string.Format("QuarantineUrl from config - {0}", this._sMSECUrl), _cat);
                }
                else if (string.IsNullOrEmpty(obj.UserSettingsObj.QuarantineUrl))
                {
                    string sPath = GetConfiguration("ProductPath") + @"\" + "registrykey.ini";
                    this._sMSECUrl = GetStringVal(sPath);
                    Trace.WriteLine(string.Format("QuarantineUrl from reg - {0}", _sMSECUrl), _cat);
                }
                else
                {
                    this._sMSECUrl = obj.UserSettingsObj.QuarantineUrl;
                    Trace.WriteLine(string.Format("QuarantineUrl from config - {0}", this._sMSECUrl), _cat);
                }
                hostResubmission = new HostResubmission(this);
            }
            catch( Exception exx )
            {
                Trace.WriteLine( string.Format( "ERROR: failed to read UI url - {0}", exx ), _cat );

            }

            Trace.WriteLine( "Initializing...ok", _cat );
            return( true );
        }
        /// <summary>
        /// Virtual so the store service can be supplied without the activator; the result is stored
        /// in quarantineStoreServices and used by ProcessItem.
        /// </summary>
        protected virtual QuarantineStoreServices GetQuarantineStoreServices(MEC.RemotingActivator activator)
        {
            return (QuarantineStoreServices)activator.GetObject(
                    typeof(QuarantineStoreServices));
        }

        /// <summary>
        /// Reads WEBAddress from the default section of the given ini file through the product's
        /// registry-file reader.
        /// </summary>
        protected virtual string GetStringVal(string sPath)
        {
            LANDETRORegistry reg = new LANDETRORegistry(sPath);
            return reg.GetStringVal(string.Empty, "WEBAddress");
        }
        protected List<string> GetRecipientList(MEC.Item item)
        {
                StringBuilder sbDestinations = new StringBuilder();
                sbDestinations.Append(item.Properties[MEC.ItemSchema.PROPID_ItemAddrTo]);
                // A separator is added only when To is non-empty and does not already end in ';',
                // so no empty entry appears between To and Cc.
                if (sbDestinations.Length > 0 && sbDestinations[sbDestinations.Length - 1] != ';')
                {
                    sbDestinations.Append(';');
                }
                sbDestinations.Append(item.Properties[MEC.ItemSchema.PROPID_ItemAddrCc]);

                // A trailing ';' (from Cc, or from To when Cc is empty) is dropped before
                // splitting.
                if (sbDestinations.Length > 0 && sbDestinations[sbDestinations.Length - 1] == ';')
                {
                    sbDestinations.Remove(sbDestinations.Length - 1, 1);
                }

                // RemoveEmptyEntries together with the trim and whitespace filter turn "a; ;b"
                // into ["a", "b"].
                return sbDestinations.ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).Where(r => !string.IsNullOrWhiteSpace(r)).ToList();
         }
  
        /// <summary>
        /// Returns true when the item was handled: quarantined, flagged for pass-through, dropped
        /// by harvest protection, or not quarantined at all. Returns false when any exception
        /// reaches the outer catch. Only the harvest path changes flags, by adding DROP_ITEM.
        /// </summary>
        public bool ProcessItem( MEC.Item item, Hashtable infringedRules, ref PluginFlags flags )
        {
            Trace.WriteLine( "ProcessItem: >>", _cat );

            MEC.ConfigurationServices.IRule rule = null;
            MEC.ConfigurationServices.IRuleValueList col = null;
            string notificationRecipient = "";

            try
            {
                Trace.WriteLine( string.Format( "ProcessItem: message-id[{0}]",
                    item.Properties[MEC.ItemSchema.PROPID_ItemMessageId] ), _cat );

                // Set by any blocking rule whose ACTIONTYPE is 0; only an item with bQuar set, or
                // with a failed scan, goes through the quarantine flow.
                bool bQuar = false;
                // Hashtable order is not defined, but a delete rule always clears bQuar and stops
                // the loop. So a quarantine rule and a delete rule on the same item always end in
                // deletion and no quarantine.
                foreach( MEC.ConfigurationServices.IRule infringedRule in infringedRules.Values )
                {
                    // BLOCK must be a boxed bool and ACTIONTYPE a boxed int, or the cast throws
                    // and ProcessItem returns false.
                    bool bBlock = (bool)infringedRule.GetValue( "BLOCK" );
                    if( bBlock )
                    {
                        int iAction = (int)infringedRule.GetValue( "ACTIONTYPE" );
                        // ACTIONTYPE 0 means quarantine, while 1 or 2 are treated as delete; any
                        // other value is ignored and enumeration continues.
                        if( 0 == iAction )
                        {
                            string ruleid = infringedRule.GetValue( "RECORDID" ).ToString( );
                            bQuar = true;
                            Trace.WriteLine( string.Format( "ProcessItem: rule [{0}] is configured for quarantine", ruleid ), _cat );
                        }
                        else if( 1 == iAction || 2 == iAction )
                        {
                            string ruleid = infringedRule.GetValue( "RECORDID" ).ToString( );
                            Trace.WriteLine( string.Format( "ProcessItem: rule [{0}] is configured for delete, stopping rules enumeration", ruleid ), _cat );
                            string state = item.State.GetState( MEC.ItemStateSchema.ID_ACTION );
                            // The action state is a comma-separated history, so an existing "X"
                            // becomes "X, Deleted", and an empty state becomes "Deleted".
                            if( state.Length > 0 ) state += ", ";
                            state += "Deleted";
                            item.State.SetState( MEC.ItemStateSchema.ID_ACTION, state );
                            bQuar = false;
                            break;
                        }
                    }
                }

                // A failed scan enters the quarantine flow even when a delete rule cleared bQuar
                // above.
                if( bQuar || MEC.ItemHelpers.IsFailedScan( item ) )
                {
                    #region Pass-through quarantine flow
                    // In Microsoft365 quarantine mode, inbound messages with any recipient in the effective scope
                    // (resolved GraphDomains, else SMTP relay rules) are marked for pass-through and are NOT saved
                    // to the ME quarantine store. Messages that are not inbound, or whose direction is missing,
                    // follow the existing flow.
                    // Any internal error falls back to the existing quarantine flow.
                    try
                    {
                        System.Diagnostics.Trace.WriteLine("ProcessItem: evaluating MS365 quarantine mode flow", _cat);

                        // A null helper leaves ms365Settings null, which counts as "not enabled"
                        // and falls through to the normal flow.
                        var remote = this.GetRemotingHelperInstance();
                        System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - remoting helper " + (remote != null ? "available" : "NULL"), _cat);

                        var ms365Settings = remote != null ? remote.GetMs365GraphSettings() : null;
                        System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - settings " + (ms365Settings != null ? "loaded" : "NULL"), _cat);

                        if (ms365Settings != null &&
                            ms365Settings.QuarantineMode == Ms365QuarantineMode.Microsoft365)
                        {
                            System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode is enabled (Microsoft365)", _cat);

                            // A missing or null direction property becomes SCANDIRECTION_UNKNOWN,
                            // which is not inbound and so never takes the pass-through branch.
                            var directionObj = item.Properties != null &&
                                               item.Properties.ContainsKey(MEC.ItemSchema.PROPID_ItemScanDirection)
                                ? item.Properties[MEC.ItemSchema.PROPID_ItemScanDirection]
                                : null;

                            // Convert.ToInt32 accepts any convertible boxed number or numeric
                            // string; a non-numeric value throws into the catch below and falls
                            // back to the normal flow.
                            var itemDirection = (SCANDIRECTION)(directionObj != null
                                ? Convert.ToInt32(directionObj)
                                : (int)SCANDIRECTION.SCANDIRECTION_UNKNOWN);

                            System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - scan direction = " + itemDirection, _cat);

                            // Treat only inbound as pass-through.
                            if (itemDirection == SCANDIRECTION.SCANDIRECTION_INBOUND)
                            {
                                System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - inbound email detected, evaluating scope", _cat);

                                // Effective scope = tenant resolved GraphDomains or SMTP relay rules
                                var relayConfig = remote.ReadSMTPRelayConfig();
                                System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - SMTP relay config " + (relayConfig != null ? "loaded" : "NULL"), _cat);

                                var graphSyncState = remote.GetMs365GraphSyncState();
                                System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - graph sync state " + (graphSyncState != null ? "loaded" : "NULL"), _cat);

                                // The "as" cast yields null when the sync state is missing or of
                                // another type; the helper is then given null GraphDomains.
                                var graphDomains = (graphSyncState as MEC.Configuration.Base.Ms365GraphSyncStateBase)?.GraphDomains;
                                System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - GraphDomains count = " + (graphDomains != null ? graphDomains.Count.ToString() : "NULL"), _cat);

                                var effectiveDomains = MEC.Configuration.Base.SmtpRelayScopeHelper.ComputeMs365EffectiveDomainsFromIni(relayConfig, graphDomains);
                                System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - EffectiveDomains count = " + (effectiveDomains != null ? effectiveDomains.Count.ToString() : "NULL"), _cat);

                                // Recipients keep their address-type prefixes; matching them
                                // against the domains is left to SmtpRelayScopeHelper.
                                var recipients = GetRecipientList(item);
                                System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - recipients count = " + (recipients != null ? recipients.Count.ToString() : "NULL"), _cat);

                                bool inEffectiveScope = MEC.Configuration.Base.SmtpRelayScopeHelper.IsAnyRecipientInDomains(recipients, effectiveDomains);
                                System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - inEffectiveScope = " + inEffectiveScope, _cat);

                                if (inEffectiveScope)
                                {
                                    // Mark item for MS365 pass-through and let the product continue.
                                    // No ME quarantine store add, no quarantine action notification.
                                    item.Properties[MEC.ItemSchema.PROPID_ItemPassThroughQuarantine] = true;
                                    // Returning here skips the configuration reload, harvest
                                    // protection, the "Quarantined" action state and the action
                                    // form; flags are left unchanged.
                                    return true;
                                }

                                System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - not in scope; falling back to ME quarantine store", _cat);
                            }
                            else
                            {
                                System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode - scan direction is not inbound; falling back to ME quarantine store", _cat);
                            }
                        }
                        else
                        {
                            System.Diagnostics.Trace.WriteLine("ProcessItem: MS365 quarantine mode is not enabled; falling back to ME quarantine store", _cat);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Fall through to ME quarantine if MS365 quarantine mode evaluation fails unexpectedly.
                        System.Diagnostics.Trace.WriteLine("WARNING: MS365 quarantine mode evaluation failed; falling back to ME quarantine. " + ex, _cat);
                    }
                    #endregion

                    try
                    {
                        // Value 1 from the rule database is used as the configuration sequence
                        // number; any change from _iUSN triggers a full reload.
                        int iUSN = (int)this._cfg.GetDBValue( 1 );
                        if( -1 == iUSN || iUSN != _iUSN )
                        {
                            //need to re-get configuration
                            Trace.WriteLine( "ProcessItem: reading database settings...", _cat );
                            // The general rule supplies local domains, manager email and
                            // action-form options.
                            rule = _cfg.Read( "Rule://general/<General>" );
                            // Clearing and refilling under the lock keeps IsLocal from seeing a
                            // partly built set while another thread reads it.
                            lock( _hashLocalDomains )
                            {
                                _hashLocalDomains.Clear( );
                                Trace.WriteLine( "ProcessItem: reloading local domains...", _cat );
                                try
                                {

                                    col = rule.GetValueEx( "LOCALDOMAIN" );
                                    for( int i = 0; i < col.Count; i++ )
                                    {
                                        string s = col.GetValue( "LOCALDOMAIN", i ).ToString( );
                                        // Keys are lower-cased here and IsLocal lower-cases its
                                        // domain too, so "Example.COM" and "example.com" match.
                                        _hashLocalDomains[s.ToLower( )] = true;
                                    }
                                }
                                catch( System.Runtime.InteropServices.COMException comEx )
                                {
                                    Trace.WriteLine( string.Format( "ERROR: ProcessItem: failed to reload localdomains[{0}, {1}]", comEx.ErrorCode, comEx ), _cat );
                                    // Rethrowing reaches the catch below and then ProcessItem's
                                    // outer catch, which returns false. _iUSN is not updated, so
                                    // the next item retries the reload.
                                    throw;
                                }
                                Trace.WriteLine( "ProcessItem: reloading local domains...ok", _cat );
                            }
                            _sManagerEmail = rule.GetValue( "MANAGEREMAIL" ).ToString( );
                            _bEnableQAF = (bool)rule.GetValue( "ENABLEQAF" );
                            if( _bEnableQAF )
                            {
                                int iQuarOption = (int)rule.GetValue( "QUARANTINEOPTION" );
                                // QUARANTINEOPTION 0 sends forms to the manager; any other value
                                // uses the SENDTOUSER address.
                                if( 0 == iQuarOption )
                                {
                                    Trace.WriteLine( "ProcessItem: using administrator email...", _cat );
                                    _sDestinationEmail = rule.GetValue( "MANAGEREMAIL" ).ToString( );
                                }
                                else
                                {
                                    Trace.WriteLine( "ProcessItem: using user email...", _cat );
                                    _sDestinationEmail = rule.GetValue( "SENDTOUSER" ).ToString( );
                                }
                            }
                            else
                            {
                                Trace.WriteLine( "ProcessItem: quarantine action forms disabled...", _cat );
                            }
                            // The general rule is closed and nulled before the harvest rule is
                            // read into the same variable, so the finally block closes only what
                            // is still open.
                            rule.Close( );
                            rule = null;
                            rule = _cfg.Read( "Rule://quardirharvest/1" );
                            _bEnableQDH = (bool)rule.GetValue( "ENABLED" );
                            if( _bEnableQDH )
                            {
                                _bQDHLogEnabled = (bool)rule.GetValue( "LOG" );
                                _sQDHLogFile = (string)rule.GetValue( "LOGFILE" );
                                // The directory connection is refreshed only while harvest
                                // protection is enabled, since only CheckRecipients uses it.
                                ReloadDSSettings( );
                            }
                            // Stored only after every setting has been read, so a failure part way
                            // leaves the old number and forces another attempt.
                            _iUSN = iUSN;
                        }
                    }
                    catch( Exception exx )
                    {
                        Trace.WriteLine( string.Format( "ERROR: exception while reading configuration[{0}]", exx ), _cat );
                        throw;
                    }
                    finally
                    {
                        // Covers the exception path; on success both handles are already closed
                        // and null, so nothing is closed twice.
                        if( null != col )
                        {
                            col.Close( );
                            col = null;
                        }
                        if( null != rule )
                        {
                            rule.Close( );
                            rule = null;
                        }
                    }

                    if( _bEnableQDH )
                    {
                        Trace.WriteLine( "ProcessItem: quarantine recipient filtering is enabled, checking recipients...", _cat );
                        // CheckRecipients returns false only when every recipient is a local SMTP
                        // address that the directory cannot find.
                        if( !this.CheckRecipients( item ) )
                        {
                            Trace.WriteLine( "ProcessItem: inexistent recipients found, item is discarded", _cat );
                            flags |= PluginFlags.DROP_ITEM;
                            if( this._bQDHLogEnabled )
                            {
                                this.AuditDHAction( item, infringedRules );
                            }
                            // The dropped item is neither stored nor marked "Quarantined";
                            // DROP_ITEM tells the host to discard it.
                            return( true );
                        }
                        Trace.WriteLine( "ProcessItem: checking recipients...ok, proceeding with actions", _cat );
                    }
                    else
                    {
                        Trace.WriteLine( "ProcessItem: quarantine recipient filtering is disabled", _cat );
                    }
                    string id = String.Empty;
                    Trace.WriteLine( "ProcessItem: getting input interface...", _cat );
                    
                    // The local input interface is fetched before it is known whether the central
                    // host will take the item.
                    IQuarInput quarInput = this.quarantineStoreServices.getQuarInput();

                    try
                    {
                        // Raw data file of this item inside the middle queue; it is streamed to
                        // the central host or handed to the local store.
                        string sInfectionFileName = Path.Combine( this._sMiddleQueue,
                            item.Properties[MEC.ItemSchema.PROPID_ItemRawDataFile].ToString( ) );
                        Trace.WriteLine( "ProcessItem: adding quarantine item...", _cat );
                        // Add the container's name in the Item properties
                        if (item.Properties.ContainsKey(MEC.ItemSchema.PROPID_ItemServerName))
                        {
                            item.Properties[MEC.ItemSchema.PROPID_ItemServerName] = Environment.MachineName.ToUpper();
                        }
                        else
                        {
                            item.Properties.Add(MEC.ItemSchema.PROPID_ItemServerName, Environment.MachineName.ToUpper());
                        }
                        // IsSavedOnHost returns false both when centralization is disabled and
                        // when the central submission failed. In both cases the item is added to
                        // the local store instead.
                        if (!IsSavedOnHost(out notificationRecipient, sInfectionFileName, item.Properties))
                        {
                            // A non-OK store result throws, so the item is not marked
                            // "Quarantined" and ProcessItem returns false.
                            if (quarInput.addQuarItem(item.Properties, sInfectionFileName, out id) != QSSRESULT.QSS_OK)
                            {
                                Trace.WriteLine("Error: ProcessItem: failed to add quar item", _cat);
                                throw new ApplicationException(
                                "ProcessItem: failed to add quar item" );
                            }
                        }
                        // Marked only after a successful add, appending to any existing action
                        // history as in the delete branch.
                        string state = item.State.GetState( MEC.ItemStateSchema.ID_ACTION );
                        if( state.Length > 0 ) state += ", ";
                        state += "Quarantined";
                        item.State.SetState( MEC.ItemStateSchema.ID_ACTION, state );
                    }
                    catch( Exception ex )
                    {
                        Trace.WriteLine( "Error: ProcessItem: exception while processing[" + ex + "]", _cat );
                        throw;
                    }
                    // With centralization enabled, the recipient comes from the central host. When
                    // the host submission failed and the local store was used, the recipient is
                    // still empty and no form is sent.
                    if (this.CentralizationSettings.QuarantineSettings.Status != CentralizationStatus.Enabled)
                    {
                        if (this._bEnableQAF)
                        {
                            notificationRecipient = this._sDestinationEmail;
                        }
                    }
                    
                    if( !string.IsNullOrEmpty(notificationRecipient) )
                    {
                        Trace.WriteLine( "ProcessItem: preparing data for quarantine action form...", _cat );
                        // 50 KB initial capacity for the form data; the builder grows if needed.
                        StringBuilder sb = new StringBuilder( 50 * 1024 );
                        sb.Append( "<properties>" );
                        // This and AddCustomProps run outside the notification try, so an
                        // exception while building the XML reaches the outer catch and ProcessItem
                        // returns false even though the item is already stored.
                        this.ConvertPropsToXML( ref sb, item.Properties );
                        this.AddCustomProps( ref sb, item );
                        // The base URL lets the form template build links back to the quarantine
                        // interface.
                        sb.AppendFormat( "<baseurl><![CDATA[{0}]]></baseurl>", this._sMSECUrl );
                        sb.Append( "</properties>" );

                        #region Submit Notification
                        // Sending failures are only logged; the item stays quarantined and
                        // ProcessItem still returns true.
                        try
                        {
                            Trace.WriteLine( "ProcessItem: creating notification...", _cat );
                            // The template identifier selects the action-form template, which is
                            // filled from the properties XML built above.
                            using( NotificationObject no = new NotificationObject( "http://templates.landetro.com/quaractionform" ) )
                            {
                                // The manager address is the form's sender; the only recipient is
                                // the one chosen above.
                                MessageEnvelope me = new MessageEnvelope( );
                                me.Sender = this._sManagerEmail;
                                me.AddRecipient( notificationRecipient );
                                no.ResolveTemplates( sb.ToString( ) );
                                no.Submit( me );
                            }
                            Trace.WriteLine( "ProcessItem: notification sent successfully to " + notificationRecipient, _cat );
                        }
                        catch( Exception exx )
                        {
                            Trace.WriteLine( string.Format( "ERROR: ProcessItem: failed to send quarantine action form[{0}]",
                                exx ), _cat );
                        }
                        #endregion
                    }
                    else
                    {
                        Trace.WriteLine( "ProcessItem: Approval form will not be sent", _cat );
                    }
                } // if( bQuar )
            }
            catch( Exception ex )
            {
                // Any exception from configuration, storage or XML building ends here; the host
                // gets false.
                Trace.WriteLine( string.Format( "ERROR: ProcessItem: [{0}]", ex ), _cat );
                return( false );
            }
            finally
            {
                // Closes handles still open if the reload threw before its own finally ran, and
                // writes the exit trace.
                if( null != col )
                {
                    col.Close( );
                    col = null;
                }
                if( null != rule )
                {
                    rule.Close( );
                    rule = null;
                }
                Trace.WriteLine( "ProcessItem: <<", _cat );
                
            }
            return( true );
        }

        /// <summary>
        /// Builds a new factory when none exists or the current one is not Opened, for example
        /// after IsSavedOnHost closed it on a settings change. An opened factory is reused across
        /// submissions.
        /// </summary>
        void EnsureChannelFactoryOpened()
        {
            if (this.factory == null || this.factory.State != CommunicationState.Opened)
            {
                string strEndpoint = null;
                // A port of "0" leaves the port out of the URI, so the net.tcp scheme's default
                // port is used.
                if (CentralizationSettings.QuarantineSettings.RemotePort == "0")
                {
                    strEndpoint = string.Format("net.tcp://{0}/Quarantine",
                                                CentralizationSettings.QuarantineSettings.RemoteServer);
                }
                else
                {
                    strEndpoint = string.Format("net.tcp://{0}:{1}/Quarantine", CentralizationSettings.QuarantineSettings.RemoteServer,
                                                CentralizationSettings.QuarantineSettings.RemotePort);
                }

                Trace.WriteLine(string.Format("Endpoint: {0}", strEndpoint), _cat);

                // The DNS identity must match the identity presented by the service certificate,
                // or the connection is refused.
                EndpointAddress address = new EndpointAddress(new Uri(strEndpoint),
                                                                EndpointIdentity.CreateDnsIdentity("LANDETROMailEssentials"));
                // Transport security with a client certificate, streamed transfer for large
                // messages, maximum quotas, and ten-minute send and receive timeouts for slow
                // uploads.
                var binding = new NetTcpBinding()
                {
                    MaxReceivedMessageSize = Int32.MaxValue,
                    Security = new NetTcpSecurity()
                    {
                        Mode = SecurityMode.Transport,
                        Transport = new TcpTransportSecurity()
                        {
                            ClientCredentialType = TcpClientCredentialType.Certificate
                        }
                    },
                    TransferMode = TransferMode.Streamed,
                    ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas()
                    {
                        MaxArrayLength = Int32.MaxValue,
                        MaxBytesPerRead = Int32.MaxValue,
                        MaxDepth = Int32.MaxValue,
                        MaxNameTableCharCount = Int32.MaxValue,
                        MaxStringContentLength = Int32.MaxValue
                    },
                    SendTimeout = new TimeSpan(0, 10, 0),
                    ReceiveTimeout = new TimeSpan(0, 10, 0),
                };

                factory = new ChannelFactory<MEC.Configuration.Base.IQuarantine>(binding);
                factory.Endpoint.Address = address;
                // The client certificate is found by subject name in the local machine's personal
                // store. If none is found this throws, and IsSavedOnHost falls back to local
                // storage.
                factory.Credentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My,
                X509FindType.FindBySubjectName, "LANDETROMailEssentials");
                // The server certificate is accepted if it is in the trusted people store or
                // chains to a trusted root.
                factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.PeerOrChainTrust;
                factory.Credentials.ServiceCertificate.Authentication.TrustedStoreLocation = StoreLocation.LocalMachine;

                // Opening can throw (endpoint unreachable, certificate problems); callers handle
                // that as a failed submission.
                factory.Open();
            }
        }

        /// <summary>
        /// Sends one item to the central quarantine and returns true only on success while
        /// centralization is enabled. With no pre-built item, filePath and itemProps supply the
        /// content and metadata; resubmission passes a ready QuarantineItem with isFromResubmission
        /// set. notificationRecipient is empty unless the host returned one.
        /// </summary>
        public bool IsSavedOnHost(out string notificationRecipient, string filePath= null, Hashtable itemProps = null, MEC.Configuration.Base.QuarantineItem prePopulatedQuarItem = null, bool isFromResubmission = false)
        {
            notificationRecipient = "";
            try
            {
                //if user changes the configuration while Quarantine action plug-in has not restarted yet
                if (this.CentralizationSettings != this.PreviousCentralization)
                {
                    Trace.WriteLine("Quar host changed. Closing connection...", _cat);
                    if (factory != null)
                    {
                        this.factory.Close();
                    }

                    PreviousCentralization = this.CentralizationSettings;
                    Trace.WriteLine("Quar host changed. Closing connection...ok. Re-initializing.", _cat);
                }
                if (CentralizationSettings.QuarantineSettings.Status == CentralizationStatus.Enabled)
                {
                    this.EnsureChannelFactoryOpened();

                    // A new channel is created for each submission and closed or aborted before
                    // returning.
                    IQuarantine client = factory.CreateChannel(factory.Endpoint.Address);


                    QuarantineItem quarItem = new QuarantineItem();

                    if (prePopulatedQuarItem != null)
                    {
                        quarItem = prePopulatedQuarItem;
                    }
                    try
                    {
                        if (prePopulatedQuarItem == null)
                        {
                            // The whole raw message is copied into memory so the stream can be
                            // rewound before streaming it to the host.
                            using (var filestream = System.IO.File.OpenRead(filePath))
                            {
                                using (var mem = new MemoryStream((int)filestream.Length))
                                {
                                    filestream.CopyTo(mem);
                                    mem.Position = 0;

                                    Trace.WriteLine("Adding item ...", _cat);

                                    // A missing sender address type makes ToLower throw; the outer
                                    // catch then returns false and the item goes to the local
                                    // store.
                                    string addrType = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderAddrType];
                                    string emailAddress = (string)itemProps[MEC.ItemSchema.PROPID_ItemSenderEmailAddress];

                                    QuarantineEmailAddress sender = new QuarantineEmailAddress();
                                    sender.Address = emailAddress;
                                    // Any case of "smtp" gives an SMTP sender; every other type,
                                    // including an empty one, is treated as an Exchange address.
                                    if (addrType.ToLower() == "smtp")
                                    {
                                        sender.Type = AddressType.Smtp;
                                    }
                                    else
                                    {
                                        sender.Type = AddressType.Ex;
                                    }

                                    quarItem.MessageId = itemProps[ItemSchema.PROPID_ItemMessageId].ToString();
                                    quarItem.Sender = sender;
                                    quarItem.Subject = itemProps[ItemSchema.PROPID_ItemSubject].ToString();
                                    // The item id must parse as a GUID, otherwise Guid.Parse
                                    // throws and the submission counts as failed.
                                    quarItem.Id = Guid.Parse(itemProps[ItemSchema.PROPID_ItemId].ToString());
                                    quarItem.Direction = (SCANDIRECTION)Convert.ToInt32(itemProps[ItemSchema.PROPID_ItemScanDirection]);
                                    quarItem.DeliveryTime = Convert.ToDateTime(itemProps[ItemSchema.PROPID_ItemDeliveryTime]);
                                    quarItem.ScanTime = Convert.ToDateTime(itemProps[ItemSchema.PROPID_ItemScanDateTime]);
                                    quarItem.ScanResult = Convert.ToInt32(itemProps[ItemSchema.PROPID_ItemScanResult]);
                                    quarItem.Size = Convert.ToInt64(itemProps[ItemSchema.PROPNAME_ItemSize]);
                                    quarItem.SourceClassId = Convert.ToInt32(itemProps[ItemSchema.PROPID_ItemSourceClassId]);
                                    quarItem.SourceId = Convert.ToInt32(itemProps[ItemSchema.PROPID_ItemSourceId]);
                                    quarItem.Content = mem;
                                    quarItem.Type = ItemType.New;
                                    quarItem.MultiPartType = Convert.ToInt32(itemProps[ItemSchema.PROPID_ItemMultiPartType]);
                                    quarItem.PartCount = Convert.ToInt32(itemProps[ItemSchema.PROPID_ItemPartCount]);
                                    quarItem.ThreatsXML = itemProps[ItemSchema.PROPID_ItemThreatReport].ToString();
                                    quarItem.ServerName = itemProps[ItemSchema.PROPID_ItemServerName].ToString();  

                                    // Same To/Cc join as GetRecipientList, but the split below
                                    // keeps empty entries, so empty To and Cc yield one SMTP
                                    // recipient with an empty address.
                                    StringBuilder sbDestinations = new StringBuilder();
                                    sbDestinations.Append(itemProps[MEC.ItemSchema.PROPID_ItemAddrTo]);
                                    if (sbDestinations.Length > 0 && sbDestinations[sbDestinations.Length - 1] != ';')
                                    {
                                        sbDestinations.Append(';');
                                    }
                                    sbDestinations.Append(itemProps[MEC.ItemSchema.PROPID_ItemAddrCc]);
                                    if (sbDestinations.Length > 0 && sbDestinations[sbDestinations.Length - 1] == ';')
                                    {
                                        sbDestinations.Remove(sbDestinations.Length - 1, 1);
                                    }
                                    string[] recipients = sbDestinations.ToString().Split(';');
                                    foreach (string recipientInfo in recipients)
                                    {
                                        // The "EX:" prefix is matched case-insensitively; the
                                        // address is lower-cased and every "ex:" is removed, so
                                        // "EX:/o=Org/cn=Bob" becomes "/o=org/cn=bob".
                                        if (recipientInfo.StartsWith("EX:", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            QuarantineEmailAddress recipient = new QuarantineEmailAddress();
                                            recipient.Type = AddressType.Ex;
                                            recipient.Address = recipientInfo.ToLowerInvariant().Replace("ex:", string.Empty);
                                            quarItem.Recipients.Add(recipient);
                                        }
                                        else
                                        {
                                            QuarantineEmailAddress recipient = new QuarantineEmailAddress();
                                            recipient.Type = AddressType.Smtp;
                                            recipient.Address = recipientInfo.ToLowerInvariant().Replace("smtp:", string.Empty);
                                            quarItem.Recipients.Add(recipient);
                                        }
                                    }
                                    // Rewinds the stream so the streamed transfer sends the
                                    // content from its first byte.
                                    mem.Position = 0;
                                    client.Add(quarItem);
                                }
                            }
                        }
                        else
                        {
                            client.Add(quarItem);
                        }
                        // The host decides who receives the action form; ProcessItem uses this
                        // instead of its own settings when centralization is enabled.
                        notificationRecipient = client.GetNotificationRecipient();
                        ((ICommunicationObject)client).Close();
                    }
                    catch (Exception exp)
                    {
                        ((ICommunicationObject)client).Abort();
                        Trace.WriteLine(string.Format("Error: {0}", exp), _cat);
                        throw exp;
                    }                   
                }
                else
                {
                    // Returns false without touching isLastHostSubmissionSuccess, so disabling
                    // centralization never starts a resubmission.
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.isLastHostSubmissionSuccess = false;
                Trace.WriteLine("Error: Failed to save on host - " + ex, _cat);
                return false;
            }
            // Starts one resubmission thread on the first success after any failure. For example,
            // fail, fail, then success starts exactly one thread, and resubmitted items themselves
            // never start another.
            if (!this.isLastHostSubmissionSuccess && !isFromResubmission)
            {
                System.Threading.Thread resubmissionThread = new Thread(hostResubmission.CheckForResubmission);
                resubmissionThread.Start();
            }
            this.isLastHostSubmissionSuccess = true;
            return true;
        }

        /// <summary>
        /// True when any address that the given name resolves to is also an address of this
        /// machine. A blank name, or a DNS lookup that throws, gives false.
        /// </summary>
        public bool IsLocalMachine(string hostNameOrAddress)
        {
            if (String.IsNullOrWhiteSpace(hostNameOrAddress))
            {
                return false;
            }
            try
            {
                var hostIPs = System.Net.Dns.GetHostAddresses(hostNameOrAddress);
                var localIPs = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
                return hostIPs.Any(hostIP => localIPs.Contains(hostIP));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns cached centralization settings, asking the remote side for its modification
        /// stamp at most once a minute. New settings are fetched only when that stamp differs from
        /// the cached one, or when nothing is cached yet.
        /// </summary>
        public MEC.Configuration.Base.CentralizationObj CentralizationSettings
        {
            get
            {
                if (remoteHelper == null)
                {
                    remoteHelper = this.GetRemotingHelperInstance();
                }


                // For example, reads 30 seconds apart reuse the cache without a remote call; a
                // read 70 seconds after the last check asks for the stamp again.
                bool checkModified = ((DateTime.Now - lastModifedCheck).TotalMinutes >= 1);
                DateTime? lastModification = null;
                if (checkModified)
                {
                    lastModifedCheck = DateTime.Now;


                    lastModification = remoteHelper.GetCentralizationLastModified();
                }


                // Nullable comparison: two null stamps are equal, so a remote side that never
                // reports a stamp keeps the first settings loaded.
                if (centralizationSettings == null ||
                    (checkModified && (lastModification != centralizationLastModified)))
                {
                    centralizationLastModified = lastModification;
                    centralizationSettings = remoteHelper.GetCentralizationSettings();
                }
                return centralizationSettings;
            }
        }

        /// <summary>
        /// The settings object last used to build the channel; set by Init and updated by
        /// IsSavedOnHost when a change is seen.
        /// </summary>
        public MEC.Configuration.Base.CentralizationObj PreviousCentralization { get; set; }

        /// <summary>
        /// Does not close the channel factory or the directory connection; it only records that the
        /// plugin is stopping.
        /// </summary>
        public bool Uninit()
        {
            Trace.WriteLine("Uninit: ok", _cat);
            this.isStopping = true;
            return true;
        }

        /// <summary>
        /// Writes the item's properties as XML elements into sb. Properties under PROP_NAMESPACE
        /// become elements named by the rest of the key with slashes removed and lower-cased. After
        /// them come the top threat for each message part and a recipient list.
        /// </summary>
        private void ConvertPropsToXML(ref StringBuilder sb, Hashtable props)
        {
            StringBuilder exchangeRecips = new StringBuilder();

            foreach (DictionaryEntry de in props)
            {
                string key = de.Key.ToString();
                if (key.StartsWith(MEC.ItemSchema.PROP_NAMESPACE))
                {
                    key = key.Substring(MEC.ItemSchema.PROP_NAMESPACE.Length).
                        Replace("/", "").ToLower();
                    // Threat report and item structure are already XML and are inserted as markup
                    // rather than CDATA after invalid characters are blanked.
                    if (key == "itemthreatreport" || key == "itemstructure")
                    {
                        sb.AppendFormat("<{0}>{1}</{0}>", key, this.ValidateUnicodeString(de.Value.ToString()));
                    }
                    else if (key == "itemsenderemailaddress")
                    {
                        // When a sender address type exists the address is prefixed with it, for
                        // example "EX" and "/o=x" give "EX:/o=x", so ExtractAddress can resolve
                        // Exchange senders through the directory.
                        string sAddrType = (string)props[MEC.ItemSchema.PROPID_ItemSenderAddrType];
                        if (null != sAddrType && sAddrType.Length > 0)
                        {
                            sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", key, this.ExtractAddress(sAddrType + ":" + this.ValidateUnicodeString(de.Value.ToString())));
                        }
                        else
                        {
                            sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", key, this.ExtractAddress(this.ValidateUnicodeString(de.Value.ToString())));
                        }
                    }
                    else if (key == "itemaddrto" || key == "itemaddrcc")
                    {
                        // To and Cc are not written as their own elements; they are gathered with
                        // ';' separators and written later under <itemrecipients>.
                        if (null != de.Value)
                        {
                            exchangeRecips.Append(this.ValidateUnicodeString(de.Value.ToString()));
                            if (exchangeRecips.Length > 0 && exchangeRecips[exchangeRecips.Length - 1] != ';')
                            {
                                exchangeRecips.Append(';');
                            }
                        }
                    }

                    else
                        sb.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", key,
                            this.ValidateUnicodeString(de.Value.ToString()).Replace("]]>", "]]]]><![CDATA[>"));
                }
            }

            if (exchangeRecips.Length > 0 && exchangeRecips[exchangeRecips.Length - 1] == ';')
            {
                exchangeRecips.Remove(exchangeRecips.Length - 1, 1);
            }

            // For each part id only the threat from the highest-priority plugin is kept; on equal
            // priorities the threat seen first stays.
            sb.Append("<topthreatitemparts>");
            ThreatReport ds = new ThreatReport();
            using (var sr = new StringReader((string)props[MEC.ItemSchema.PROPID_ItemThreatReport]))
            {
                ds.ReadXml(sr);
            }
            Hashtable hashByPart = new Hashtable();
            foreach (ThreatReport.threatRow pi in ds.threat)
            {
                // For example, if part 2 already holds a priority-3 threat and a priority-5 threat
                // arrives, the priority-5 row replaces it; a second priority-3 row does not.
                if (null != hashByPart[pi.partid])
                {
                    PLUGININFO p1 = (PLUGININFO)_hashPlugins[pi.threatpluginid];
                    ThreatReport.threatRow pi2 = (ThreatReport.threatRow)hashByPart[pi.partid];
                    PLUGININFO p2 = (PLUGININFO)_hashPlugins[pi2.threatpluginid];
                    if (p1.iPluginThreatPriority > p2.iPluginThreatPriority)
                        hashByPart[pi.partid] = pi;
                }
                else
                {
                    hashByPart[pi.partid] = pi;
                }
            }
            // The item structure XML maps part ids to their filename, content type and size.
            XmlDocument xmlItemStructure = new XmlDocument();
            xmlItemStructure.LoadXml((string)props[MEC.ItemSchema.PROPID_ItemStructure]);
            foreach (DictionaryEntry de in hashByPart)
            {
                sb.Append("<part>");
                ThreatReport.threatRow pi = (ThreatReport.threatRow)de.Value;
                sb.AppendFormat("<threaterror><![CDATA[{0}]]></threaterror>", pi.threaterror);
                PLUGININFO p = (PLUGININFO)_hashPlugins[pi.threatpluginid];
                sb.AppendFormat("<threatpriority>{0}</threatpriority>", p.iPluginThreatPriority);
                sb.AppendFormat("<topthreatpluginname><![CDATA[{0}]]></topthreatpluginname>", p.sPluginName);
                if (!pi.isitemlevel)
                {
                    // Takes the filename of the element holding the matching partid, falling back
                    // to its content-type when there is no filename. If neither exists, InnerText
                    // throws and form building fails.
                    XmlNode xmlNodePartname = xmlItemStructure.SelectSingleNode("//partid[.='" + pi.partid + "']/../filename");
                    if (null == xmlNodePartname) // try with HTML messages which usually do not have filename
                    {
                        xmlNodePartname = xmlItemStructure.SelectSingleNode("//partid[.='" + pi.partid + "']/../content-type");
                    }
                    sb.AppendFormat("<filename><![CDATA[{0}]]></filename>", xmlNodePartname.InnerText);
                    xmlNodePartname = xmlItemStructure.SelectSingleNode("//partid[.='" + pi.partid +
                        "']/../size");
                    sb.AppendFormat("<size>{0}</size>", xmlNodePartname.InnerText);
                }
                else
                {
                    // Message-level threats have no part in the structure, so a fixed label stands
                    // in for the filename and no size is written.
                    sb.AppendFormat("<filename><![CDATA[message-level threat]]></filename>");
                }
                sb.Append("</part>");
            }
            sb.Append("</topthreatitemparts>");

            sb.Append("<itemrecipients>");

            // When no To/Cc property was present, the display To and Cc values are joined the same
            // way and used instead.
            if (exchangeRecips.Length == 0)//try using default recipients 
            {
                exchangeRecips = new StringBuilder();
                exchangeRecips.Append(props[MEC.ItemSchema.PROPID_ItemDisplayTo]);
                if (exchangeRecips.Length > 0 && exchangeRecips[exchangeRecips.Length - 1] != ';')
                {
                    exchangeRecips.Append(';');
                }
                exchangeRecips.Append(props[MEC.ItemSchema.PROPID_ItemDisplayCc]);

                if (exchangeRecips.Length > 0 && exchangeRecips[exchangeRecips.Length - 1] == ';')
                {
                    exchangeRecips.Remove(exchangeRecips.Length - 1, 1);
                }
            }

            if (exchangeRecips.Length > 0)
            {
                // Each entry goes through ExtractAddress, so Exchange entries appear as resolved
                // mail addresses where the directory allows.
                string[] recips = exchangeRecips.ToString().Split(';');
                foreach (string r in recips)
                {
                    sb.AppendFormat("<recipient><![CDATA[{0}]]></recipient>", this.ExtractAddress(r));
                }
            }

            sb.Append("</itemrecipients>");
        }

        /// <summary>
        /// Appends the action history, the current local date and time in several formats, and the
        /// full plugin list. SetCulture runs first so month names and AM/PM markers follow the
        /// installed language, and the "/" in the short date becomes that culture's date separator.
        /// </summary>
        private void AddCustomProps(ref StringBuilder sb, MEC.Item item)
        {
            Trace.WriteLine("Setting Culture...", _cat);
            this.SetCulture();
            Trace.WriteLine("Setting Culture...ok", _cat);

            DateTime dt = DateTime.Now;
            sb.AppendFormat("<action>{0}</action>", item.State.GetState(MEC.ItemStateSchema.ID_ACTION));
            sb.AppendFormat("<shortdate>{0}</shortdate>", dt.ToString("dd/MM/yyyy"));
            sb.AppendFormat("<longdate>{0}</longdate>", dt.ToString("dd MMMM yyyy"));
            sb.AppendFormat("<time24>{0}</time24>", dt.ToString("HH:mm:ss"));
            sb.AppendFormat("<time12>{0}</time12>", dt.ToString("hh:mm:ss tt"));
            // Lists every loaded plugin with its id, name and priority, not only those that
            // reported a threat.
            sb.AppendFormat("<plugins>");
            foreach (DictionaryEntry de in this._hashPlugins)
            {
                PLUGININFO pi = (PLUGININFO)de.Value;
                sb.AppendFormat("<plugin id=\"{0}\"><name><![CDATA[{1}]]></name><threatpriority>{2}</threatpriority></plugin>", de.Key, pi.sPluginName, pi.iPluginThreatPriority);
            }
            sb.AppendFormat("</plugins>");
        }

        /// <summary>
        /// Turns a possibly prefixed address into a display address. "smtp:" is stripped with the
        /// original case kept; "ex:" and "[ex:...]" are resolved through the directory to mail,
        /// then displayName, then cn; anything else comes back trimmed. If the user cannot be found
        /// or the lookup throws, the address without its prefix is returned.
        /// </summary>
        private string ExtractAddress(string sAddress)
        {
            bool bResolveUser = false;
            sAddress = sAddress.Trim( );
            string lowerAddress = sAddress.ToLower( );
            if( lowerAddress.StartsWith( "smtp:" ) )
            {
                return sAddress.Substring( 5 );
            }
            else if( lowerAddress.StartsWith( "ex:" ) )
            {
                lowerAddress = sAddress.Substring( 3 );
                bResolveUser = true;
            }
            else if( lowerAddress.StartsWith( "[ex:" ) )
            {
                // Drops the "[ex:" prefix and the closing bracket, so "[ex:abc]" (length 8) gives
                // Substring(4, 3) = "abc".
                lowerAddress = sAddress.Substring( 4, sAddress.Length - 5 );
                bResolveUser = true;
            }
            else
            {
                return( sAddress );
            }
            string sRealAddress = lowerAddress;
            if( bResolveUser )
            {
                try
                {
                    // Resolves through the host's directory service rather than _userLookups, so
                    // it does not depend on harvest protection being enabled.
                    IGFIUserLocator userLookups = (IGFIUserLocator)this._host.QueryForService( Services.DirectoryService );
                    IGFIUser user = userLookups.FindUser( SearchTypeEnum.NT_LOGON_NAME, lowerAddress );
                    if( null == user )
                    {
                        Trace.WriteLine( string.Format( "WARNING: Could not resolve user[{0}]", lowerAddress ), _cat );
                    }
                    else
                    {
                        user.Open( );
                        try
                        {
                            // A missing or null property throws on ToString; each fallback below
                            // catches that and moves on to the next attribute.
                            sRealAddress = user.GetProp( "mail" ).ToString( );
                        }
                        catch( Exception exx )
                        {
                            Trace.WriteLine( string.Format( "ERROR: failed to retrieve mail for[{0}] with error[{1}]", lowerAddress, exx ), _cat );
                            sRealAddress = string.Empty;
                        }
                        if( sRealAddress == String.Empty )
                        {
                            try
                            {
                                sRealAddress = user.GetProp( "displayName" ).ToString( );
                            }
                            catch( Exception exx )
                            {
                                Trace.WriteLine( string.Format( "ERROR: failed to retrieve displayName for[{0}] with error[{1}]", lowerAddress, exx ), _cat );
                                sRealAddress = string.Empty;
                            }
                        }
                        if( string.Empty == sRealAddress )
                        {
                            try
                            {
                                sRealAddress = user.GetProp( "cn" ).ToString( );
                            }
                            catch( Exception exx )
                            {
                                Trace.WriteLine( string.Format( "ERROR: failed to retrieve cn for[{0}] with error[{1}]", lowerAddress, exx ), _cat );
                                // If even cn cannot be read, the unresolved address without its
                                // prefix is used.
                                sRealAddress = lowerAddress;
                            }
                        }
                    }
                }
                catch( Exception exx )
                {
                    Trace.WriteLine( string.Format( "ERROR: failed to resolve Exchange address[{0}] with error[{1}]", lowerAddress, exx ), _cat );
                }
            }
            return( sRealAddress );
        }

        private string ValidateUnicodeString( string s )
        {
            StringBuilder sb = new StringBuilder( s.Length );
            for( int i = 0, l = s.Length; i < l; i++ )
            {
                char wc = s[i];
                // A high surrogate is kept only when the next character is a low surrogate; at the
                // end of the string it is always blanked.
                if( wc >= '\uD800' && wc <= '\uDBFF' ) // high surrogate?
                {
                    if( ( i + 1 ) < l )
                    {
                        char next = s[i + 1];
                        if( next < '\uDC00' || next > '\uDFFF' )
                            wc = ' ';
                    }
                    else
                        wc = ' ';
                }
                else if( wc < 0x20 && wc != 0x09 && wc != 0x0D && wc != 0x0A ) // chars < 0x20 are invalid; exception for TAB, CR, LF
                {
                    wc = ' ';
                }
                else if( wc >= '\uDC00' && wc <= '\uDFFF' )
                {
                    if( i > 0 )
                    {
                        char prev = s[i - 1];
                        if( prev < '\uD800' || prev > '\uDBFF' )
                            wc = ' ';
                    }
                    else
                        wc = ' ';
                }
                else if( '\uFFFF' == wc || '\uFFFE' == wc )
                {
                    wc = ' ';
                }
                else if( '\uFDD0' <= wc && wc <= '\uFDEF' )
                {
                    wc = ' ';
                }
                sb.Append( wc );
            }
            return( sb.ToString( ) );
        }

        /// <summary>
        /// Builds the directory connection string and reopens the user lookup when that string
        /// differs from the open one. Any exception is logged and swallowed. If it happens after
        /// the old lookup was closed, _userLookups stays null and CheckRecipients then keeps every
        /// item by catching the failure.
        /// </summary>
        public void ReloadDSSettings( )
        {
            System.Diagnostics.Trace.WriteLine( "ReloadDSSettings: >>", _cat );
            MEC.ConfigurationServices.IRule rule = null;
            try
            {
                bool isCLSID;
                string sConnectionString;
                rule = _cfg.Read( "Rule://ldapsettings/1" );
                // With LDAP enabled the string is a series of key=value; pairs built from the LDAP
                // rule, and a class chosen by CLSID is used instead of the default lookup class.
                if( (bool)rule.GetValue( "ENABLED" ) )
                {
                    System.Diagnostics.Trace.WriteLine( "ReloadDSSettings: LDAP is enabled, loading parameters...", _cat );
                    StringBuilder sb = new StringBuilder( );
                    sb.AppendFormat( "productpath={0};", GetConfiguration( "ProductPath" ) );
                    sb.AppendFormat( "server={0};", rule.GetValue( "SERVER" ) );
                    sb.AppendFormat( "port={0};", rule.GetValue( "PORT" ) );
                    sb.AppendFormat( "basedn={0};", rule.GetValue( "BASEDN" ) );
                    // The SSL flag is lower-cased so the string contains "true" or "false".
                    sb.AppendFormat( "usessl={0};", rule.GetValue( "SSL" ).ToString().ToLower() );
                    sb.Append( "version=3;" );
                    sb.Append( "searchlevel=subtree;" );
                    if( (bool)rule.GetValue( "ANONYMOUS" ) )
                    {
                        sb.Append( "bind=anonymous;" );
                    }
                    else
                    {
                        sb.Append( "bind=simple;" );
                        // Stored credentials are passed through Dec before being placed in the
                        // connection string.
                        sb.AppendFormat( "user={0};", this.Dec( rule.GetValue( "USER" ).ToString( ) ) );
                        sb.AppendFormat( "password={0};", this.Dec( rule.GetValue( "PASSWORD" ).ToString( ) ) );
                    }
                    sConnectionString = sb.ToString( );
                    isCLSID = true;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine( "ReloadDSSettings: AD is enabled, loading parameters...", _cat );
                    // Without LDAP, DSConnStr from the application settings is used, with
                    // "directorytype=ad" when it is missing or empty.
                    sConnectionString = GetConfiguration( "DSConnStr" );
                    if( null == sConnectionString || 0 == sConnectionString.Length )
                    {
                        System.Diagnostics.Trace.WriteLine( "ReloadDSSettings: connection string is missing from product.config, using default", _cat );
                        sConnectionString = "directorytype=ad";
                    }

                    var ti = remoteHelper.GetADSettings();
                    // Remote AD details from the helper are appended only for a non-local AD, and
                    // only when the string does not already mention "server" in any letter case.
                    if (!ti.IsLocalAD && !sConnectionString.ToLowerInvariant().Contains("server"))
                    {
                        sConnectionString = string.Format("{0};server={1}:{2};user={3};password={4};ssl={5}", sConnectionString,
                            ti.RemoteAD.Server,
                            ti.RemoteAD.Port,
                            ti.RemoteAD.Username,
                            ti.RemoteAD.Password,
                            ti.RemoteAD.IsSSL);
                    }

                    isCLSID = false;
                }
                rule.Close( );
                rule = null;
                //trace - don't show the password in the logs
                string sTmpConnStr = sConnectionString;
                // Everything from the first "password" onward is masked. For example
                // "server=a;user=b;password=c;ssl=true" is logged as
                // "server=a;user=b;password=******", so later keys are hidden too.
                int iIndex = -1;
                if( -1 < ( iIndex = sConnectionString.IndexOf( "password" ) ) )
                {
                    sTmpConnStr = sConnectionString.Substring( 0, iIndex );//write everything up to password 
                    sTmpConnStr += "password=******";//hide the password
                }



                if( sConnectionString != _connectionString )
                {

                    System.Diagnostics.Trace.WriteLine( string.Format( "ReloadDSSettings: connection string changed[{0}], reloading userlookups...", sTmpConnStr ), _cat );
                    try
                    {
                        IGFIDB db = null;
                        // The old lookup is closed and cleared before the new one is created, so
                        // at most one directory connection is held.
                        if( null != this._userLookups )
                        {
                            db = (IGFIDB)_userLookups;
                            db.Close( );
                            this._userLookups = null;
                        }
                        Type cls = typeof( LANDETROUserDBClass );
                        if( isCLSID )
                        {
                            cls = Type.GetTypeFromCLSID( new Guid( "982D9AAA-AC1C-4186-92CA-215140D51E6D" ) );
                        }
                        db = (IGFIDB)Activator.CreateInstance( cls );
                        // _connectionString is set only after Open succeeds, so a failed open is
                        // retried on the next reload.
                        db.Open(  0, sConnectionString );
                        this._userLookups = (IGFIUserLocator)db;
                        _connectionString = sConnectionString;
                    }
                    finally
                    {
                        System.Diagnostics.Trace.WriteLine( "ReloadDSSettings: connection string changed, reloading userlookups...finished", _cat );
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine( "ReloadDSSettings: connection string did not change: " + sTmpConnStr, _cat );
                }
            }
            catch( Exception exx )
            {
                System.Diagnostics.Trace.WriteLine( string.Format( "ERROR: ReloadDSSettings: failed to reload ds settings[{0}]", exx ), _cat );
            }
            finally
            {
                if( null != rule )
                {
                    rule.Close( );
                }
                System.Diagnostics.Trace.WriteLine( "ReloadDSSettings: <<", _cat );
            }
        }

        /// <summary>
        /// UTF-8 encodes the text, encrypts it with DataProtector using the user store, and returns
        /// the result as Base64; Dec reverses these steps.
        /// </summary>
        public string Enc( string strVal )
        {
            DataProtector dp = new DataProtector( DataProtector.Store.USE_USER_STORE );
            byte[] encVal = dp.Encrypt( System.Text.Encoding.UTF8.GetBytes( strVal ), null );
            return System.Convert.ToBase64String( encVal );
        }

        /// <summary>
        /// Base64-decodes, decrypts with DataProtector using the user store, and decodes the bytes
        /// as UTF-8; invalid Base64 throws FormatException.
        /// </summary>
        public string Dec( string strVal )
        {
            DataProtector dp = new DataProtector( DataProtector.Store.USE_USER_STORE );
            byte[] dencVal = dp.Decrypt( System.Convert.FromBase64String( strVal ), null );
            return System.Text.Encoding.UTF8.GetString( dencVal );
        }

        /// <summary>
        /// Returns false only when every recipient is an SMTP address in a local domain and none is
        /// found by user principal name. Any non-SMTP or remote recipient, or any lookup exception,
        /// returns true at once, and empty To and Cc yield one empty, non-SMTP entry, which also
        /// returns true.
        /// </summary>
        private bool CheckRecipients( MEC.Item item )
        {
            StringBuilder sbDestinations = new StringBuilder( );
            sbDestinations.Append( item.Properties[MEC.ItemSchema.PROPID_ItemAddrTo] );
            if( sbDestinations.Length > 0 && sbDestinations[sbDestinations.Length - 1] != ';' )
            {
                sbDestinations.Append( ';' );
            }
            sbDestinations.Append( item.Properties[MEC.ItemSchema.PROPID_ItemAddrCc] );

            if( sbDestinations.Length > 0 && sbDestinations[sbDestinations.Length - 1] == ';' )
            {
                sbDestinations.Remove( sbDestinations.Length - 1, 1 );
            }

            string[] recipientsArray = sbDestinations.ToString( ).Split( ';' );
            int iInexistentCount = 0;
            int iLocalCount = 0;
            int iRemoteCount = 0;
            foreach( string recipientInfo in recipientsArray )
            {
                if( recipientInfo.ToLower( ).StartsWith( "smtp:" ) )
                {
                    try
                    {
                        // Drops the five-character "smtp:" prefix; the remainder keeps its case
                        // for the domain check and the directory search.
                        string s = recipientInfo.Substring( 5 );
                        if( true == this.IsLocal( s ) )
                        {
                            ++iLocalCount;
                            IGFIUser user = _userLookups.FindUser(
                                SearchTypeEnum.USER_PRINCIPAL_NAME, s );
                            if( null == user )
                            {
                                Trace.WriteLine( "CheckRecipients: inexistent recipient found: " + s, _cat );
                                ++iInexistentCount;
                            }
                        } 
                        else 
                        {  
                            Trace.WriteLine( string.Format ("CheckRecipients: remote recipient encountered[{0}], stopping check", s ), _cat );
                            return true;
                        }
                    }
                    catch (Exception exx)
                    {
                        Trace.WriteLine(string.Format("WARNING: CheckRecipients: failed to resolve user[{0}], err[{1}], ignoring the rest", recipientInfo, exx), _cat);
                        return true;
                    }
                }
                else 
                {
                    Trace.WriteLine( string.Format( "CheckRecipients: non-smtp recipient encountered[{0}], stopping check", recipientInfo ), _cat );
                    return true;
                }
            }
            // The item is dropped only when at least one local recipient was checked and all of
            // them were missing.
            if( 0 == iRemoteCount && 0 < iLocalCount && iInexistentCount == iLocalCount )
            {
                Trace.WriteLine( "CheckRecipients: all local recipients are inexistent, dropping the item", _cat );
                return false;
            }
            return true;
        }

        private bool IsLocal( string sUser )
        {
            int iPos = sUser.IndexOf( '@' );
            if( -1 == iPos )
            {
                return false;
            }
            string domain = sUser.Substring( iPos + 1 );
            lock( _hashLocalDomains )
            {
                return _hashLocalDomains.ContainsKey( domain.ToLower( ) );
            }
        }

        /// <summary>
        /// Appends one quoted CSV line per call. The columns are delivery date, time, plugin name,
        /// message id, subject, sender, recipients, threat plugin, threat and action. A rooted log
        /// path is used as given, a relative one is placed under the product's Logs folder.
        /// </summary>
        private void DoLogPlainText( MEC.Item item, string sLogFile,
            string sPluginName,
            string sTxtRecips,
            string sThreat,
            string sThreatPlugin,
            string sActionPerformed )
        {
            string sFullLogFile = string.Empty;

            if( Path.IsPathRooted( sLogFile ) )
            {
                sFullLogFile = sLogFile;
            }
            else
            {
                sFullLogFile = _sLogDir + sLogFile;
            }

            // Locking this instance keeps concurrent calls from interleaving lines in the same
            // file.
            lock( this )
            {
                using( StreamWriter sr = new StreamWriter( sFullLogFile, true, Encoding.UTF8 ) )
                {
                    // The delivery time property must be a boxed DateTime, otherwise the cast
                    // throws.
                    DateTime dtSource = (DateTime)item.Properties[MEC.ItemSchema.PROPID_ItemDeliveryTime];
                    string sFrom = (string)item.Properties[MEC.ItemSchema.PROPID_ItemSenderEmailAddress];
                    // Falls back to the sender display name when there is no email address;
                    // otherwise the address type is prefixed so ExtractAddress can resolve
                    // Exchange senders.
                    if( null == sFrom || 0 == sFrom.Length )
                    {
                        sFrom = (string)item.Properties[MEC.ItemSchema.PROPID_ItemSenderName];
                    }
                    else
                    {
                        string sAddrType = (string)item.Properties[MEC.ItemSchema.PROPID_ItemSenderAddrType];
                        if( null != sAddrType && sAddrType.Length > 0 )
                            sFrom = sAddrType + ":" + sFrom;
                    }
                    if( null == sFrom )
                    {
                        sFrom = string.Empty;
                    }
                    sr.WriteLine( "\"{0}\",\"{8}\",\"{1}\",\"{7}\",\"{2}\",\"{3}\",\"{4}\",\"{9}\",\"{5}\",\"{6}\"",
                        dtSource.ToString( "dd/MM/yyyy" ),
                        sPluginName,
                        CsvField( item.Properties[MEC.ItemSchema.PROPID_ItemSubject] ),
                        CsvField( this.ExtractAddress(sFrom) ),
                        CsvField( sTxtRecips ), //[4]
                        CsvField( sThreat ),// [5] 
                        sActionPerformed,// [6]
                        item.Properties[MEC.ItemSchema.PROPID_ItemMessageId],
                        dtSource.ToString( "HH:mm:ss" ),
                        sThreatPlugin );
                    sr.Close( );
                }
            }

        }

        /// <summary>
        /// Doubles embedded quotes and turns CR and LF into spaces so a value stays inside one
        /// quoted CSV field; for example He said "hi" becomes He said ""hi"". Null becomes an empty
        /// field.
        /// </summary>
        private static string CsvField( object o )
        {
            if( null == o )
                return string.Empty;
            return o.ToString( ).Replace( "\"", "\"\"" ).Replace( "\r", " " ).Replace( "\n", " " );
        }

        /// <summary>
        /// Logs a harvest-protection drop: it finds the threat from the highest-priority plugin,
        /// builds a shortened recipient list, and writes a "Deleted" line to the harvest log.
        /// </summary>
        private void AuditDHAction( MEC.Item item, Hashtable infringedRules )
        {
            Trace.WriteLine( "AudotDHAction: searching for top threat...", _cat );
            ThreatReport ds = new ThreatReport();
            using (var sr = new StringReader((string)item.Properties[MEC.ItemSchema.PROPID_ItemThreatReport]))
            {
                ds.ReadXml(sr);
            }
            int iMaxPriority = 0;
            string sThreat = string.Empty;
            string sThreatPlugin = string.Empty;
            // Only priorities above zero count, and on equal priorities the first row wins; if no
            // plugin has a positive priority, the threat fields stay empty.
            foreach( ThreatReport.threatRow pi in ds.threat )
            {
                PLUGININFO p = (PLUGININFO)_hashPlugins[pi.threatpluginid];
                if( p.iPluginThreatPriority > iMaxPriority )
                {
                    iMaxPriority = p.iPluginThreatPriority;
                    sThreat = pi.threatdetail;
                    sThreatPlugin = p.sPluginName;
                }
            }


            Trace.WriteLine( "AuditDHAction: preparing recipient lists...", _cat );
            string[] recipientsArray = null;

            string sAddresses = string.Empty;
            // To and Cc are lower-cased and joined with ';' before splitting.
            if( null != item.Properties[MEC.ItemSchema.PROPID_ItemAddrTo] )
                sAddresses = item.Properties[MEC.ItemSchema.PROPID_ItemAddrTo].ToString( ).ToLower( );
            if( !sAddresses.EndsWith( ";" ) )
                sAddresses += ";";

            if( null != item.Properties[MEC.ItemSchema.PROPID_ItemAddrCc] )
                sAddresses += item.Properties[MEC.ItemSchema.PROPID_ItemAddrCc].ToString( ).ToLower( );
            // Repeated ";;" are collapsed and outer ';' trimmed so the split yields no empty
            // entries unless both lists are empty.
            while( -1 != sAddresses.IndexOf( ";;" ) )
                sAddresses = sAddresses.Replace( ";;", ";" );
            sAddresses = sAddresses.Trim( ';' );

            recipientsArray = sAddresses.Split( ';' );

            string sFirst20 = string.Empty;
            object[,] recipients = new object[recipientsArray.Length, 2];
            int iIndex = 0;
            foreach( string recip in recipientsArray )
            {
                // Each recipient is resolved for display and paired with its local flag in the
                // recipients array.
                string userResolved = ExtractAddress( recip );
                recipients[iIndex, 0] = userResolved;
                recipients[iIndex, 1] = IsLocal( userResolved );
                // At most 20 names are listed; a 21st or later recipient adds "; ..." once, so 25
                // recipients log 20 names followed by "; ...".
                if( iIndex < 20 )
                {
                    if( sFirst20.Length > 0 )
                        sFirst20 += "; ";
                    sFirst20 += userResolved;
                }
                else if( iIndex == 20 )
                {
                    sFirst20 += "; ...";
                }
                ++iIndex;
            }
            DoLogPlainText( item, this._sQDHLogFile, "Directory Harvest Protection", sFirst20,
                sThreat, sThreatPlugin, "Deleted" );
            Trace.WriteLine( "AuditDHAction: done", _cat );
        }
        /// <summary>
        /// Creates a new remoting proxy on every call; virtual so the helper can be supplied
        /// another way.
        /// </summary>
        public virtual  MEC.Configuration.Base.IRemotingHelper GetRemotingHelperInstance()
        {
            MEC.RemotingActivator activator = new MEC.RemotingActivator();
            MEC.Configuration.Base.IRemotingHelper helper =
                (MEC.Configuration.Base.IRemotingHelper)activator.GetObject( typeof( MEC.Configuration.Base.IRemotingHelper ) );
            return helper;
        }

        /// <summary>
        /// Applies the installed language to the calling thread only. The first call fetches the
        /// language and caches a CultureInfo unless it is "en". Later calls reapply the cached
        /// culture on any thread whose culture differs. While the language is "en", ci stays null
        /// and each call asks the remote helper again.
        /// </summary>
        private void SetCulture( )
        {

            if( this.ci==null )
            {
                string localeName = GetRemotingHelperInstance().GetInstalledLanguage();
                if( localeName.ToLower()!="en" )
                {
                    this.ci = new CultureInfo( localeName, false );
                    Thread.CurrentThread.CurrentCulture = ci;
                    Thread.CurrentThread.CurrentUICulture = ci;
                    Trace.WriteLine( string.Format( "Culture setting - {0}", localeName ), _cat );
                }
                else
                {
                    Trace.WriteLine( "Culture english... skipping", _cat );
                }
            }
            else
            {
                if( ci.Name == Thread.CurrentThread.CurrentCulture.Name )
                {
                    Trace.WriteLine( "Culture already set... skipping", _cat );
                }
                else
                {
                    Thread.CurrentThread.CurrentCulture = ci;
                    Thread.CurrentThread.CurrentUICulture = ci;
                    Trace.WriteLine( string.Format( "Culture setting cached - {0}", ci.Name ), _cat );
                }
            }
        }

    }//class

}//namespace
