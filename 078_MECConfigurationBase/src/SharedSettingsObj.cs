/*
 * Holds settings shared across the product: the administrator email, proxy options, local domains,
 * SMTP servers, VSAPI options, local users, a server list and which scanning engines are enabled.
 * The collections are created empty with the object, while SharedGroupsManager stays null until it
 * is assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class SharedSettingsObj
    {
        private List<SharedSettingsDomainsObj> localDomains = new List<SharedSettingsDomainsObj>();
        /// <summary>
        /// These ArrayList members are untyped, so readers must cast each element, and nothing
        /// stops a list from holding mixed element types.
        /// </summary>
        private ArrayList smtpServers = new ArrayList();
        private ArrayList vsapiOptions = new ArrayList();
        private ArrayList localUsers = new ArrayList();
        private ArrayList serverList = new ArrayList();
        public string AdministratorEmail { get; set; }
        public bool IsEnableProxy { get; set; }
        public string ProxyServer { get; set; }
        public Int32 ProxyPort { get; set; }
        public bool IsEnableProxyAuthentication { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }
        public List<SharedSettingsDomainsObj> LocalDomains
        {
            get { return localDomains; }
            set { localDomains = value; }
        }
        /// <summary>
        /// PreferredServer and BindingInstance are plain integers with no range check here.
        /// </summary>
        public int PreferredServer { get; set; }
        public ArrayList SmtpServers
        {
            get { return smtpServers; }
            set { smtpServers = value; }
        }
        public int BindingInstance { get; set; }
        public ArrayList VSAPIOptions
        {
            get { return vsapiOptions; }
            set { vsapiOptions = value; }
        }
        public ArrayList LocalUsers
        {
            get { return localUsers; }
            set { localUsers = value; }
        }
        public ArrayList ServerList
        {
            get { return serverList; }
            set { serverList = value; }
        }
        public ScanningGroupsManagerObj SharedGroupsManager { get; set; }
    }
    [Serializable]
    public class SharedSettingsDomainsObj
    {
        /// <summary>
        /// The parameterless constructor leaves Domain and Description null and Id at zero.
        /// </summary>
        public SharedSettingsDomainsObj()
        {
        }
        public SharedSettingsDomainsObj(string domain, string description)
        {
            this.Domain = domain;
            this.Description = description;
        }
        /// <summary>
        /// Neither constructor sets IsSelected or Id, so they start as false and zero.
        /// </summary>
        public bool IsSelected { get; set; }
        public string Domain { get; set; }
        public string Description { get; set; }
        public int Id { get; set; }
    }
    [Serializable]
    public class ScanningGroupsManagerObj
    {
        public bool IsAntiMalwareEnabled { get; set; }
        public bool IsContentFilteringEnabled { get; set; }
        public bool IsAntiSpamEnabled { get; set; }
    }
}
