/*
 * Detects configuration changes by polling a "Refresh" value under the antispam engine
 * configuration key in the registry and comparing it with the last value seen.
 */
using System;
using MailEssentials.Logger;
using MailEssentials.Utilities;
using Microsoft.Win32;

namespace MEC.ReportingActivity
{
    internal class RefreshContextHelper
    {
        static readonly ILoggerEx Log = MailEssentials.Logger.LogManager.GetLogger("ReportingActivity");
        static readonly Object Padlock = new object();
        readonly IRegistryServices _registryServices;

        /// <summary>
        /// Starts at 0, so the first call reports a change only when the stored value is not 0.
        /// </summary>
        int _refreshContextValue = 0;
        readonly string _contextRefreshStore;

        public RefreshContextHelper()
            : this(new RegistryServices())
        {
            Log.Info("DEBUG: _contextRefreshStore = {0}", _contextRefreshStore);
        }

        public RefreshContextHelper(IRegistryServices registryServices)
        {
            _registryServices = registryServices;
            _contextRefreshStore = RegistryHelper.GetAntispamRegistryPath(null) + "\\Engines\\ENGCFG";
        }

        /// <summary>
        /// Example: stored values 0 and then 3 give false and then true, and a further call that
        /// still reads 3 gives false. Any difference counts, including a decrease. The static lock
        /// makes the read and the update of the remembered value one step across threads.
        /// </summary>
        public bool IsConfigurationChanged()
        {
            lock (Padlock)
            {
                var refreshreg = _registryServices.GetValue(RegistryHive.LocalMachine, _contextRefreshStore, "Refresh", RegistryView.Default);
                var refresh = (int) refreshreg;
                Log.Info("REFRESHCONTEXT::[{0}][{1}]", refresh, _refreshContextValue);

                if (_refreshContextValue == refresh) return false; // no change
                _refreshContextValue = refresh;
                return true;
            }
        }
    }
}
