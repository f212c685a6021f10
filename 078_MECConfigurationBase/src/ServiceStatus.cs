/*
 * Holds a service's display name, status text and name as plain strings. The constructor stores
 * the three arguments as given, without null checks, and all three stay settable afterwards.
 */
namespace MEC.Configuration.Base
{
    using System;

    [Serializable()]
    public class ServiceStatus
    {
        private string displayName = string.Empty;
        private string status = string.Empty;
        private string name= string.Empty;

        public ServiceStatus(string displayName, string status, string name)
        {
            this.displayName = displayName;
            this.status = status;
            this.name = name;
        }
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public string Status
        {
            get { return status; }
            set { status = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
