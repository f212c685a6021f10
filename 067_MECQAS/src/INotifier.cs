/*
 * Declares the two notification sends: one to the manager and one to the item's local users.
 */
using System.Collections;

namespace MEC.QAS
{
    internal interface INotifier
    {
        void NotifyUser(Item item, IDictionary hashLocalDomains, string xmlPropertiesString, string managerEmail);
        void NotifyManager(string xmlPropertiesString, string managerEmail);
    }
}
