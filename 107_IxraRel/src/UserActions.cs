// The module's button actions (UserActions, which the module's button handlers call): each button asks
// the running module to perform its action on the selected message (readMailItem: the button is on the
// read-mail window, Tag 1). Marks move the message as the server's settings say (MoveToJunk / MoveToInbox);
// list buttons mark it and add its sender (or the sender's domain) to that list.
namespace IxraRel
{
    using MEC.Outlook.Core;

    internal static class UserActions
    {
        private static AntiSpamAction SpamMark
        {
            get { return AntiSpamAction.ThisIsSpam | (Properties.Settings.Default.MoveToJunk ? AntiSpamAction.MoveToJunk : AntiSpamAction.None); }
        }

        private static AntiSpamAction HamMark
        {
            get { return AntiSpamAction.ThisIsHam | (Properties.Settings.Default.MoveToInbox ? AntiSpamAction.MoveToInbox : AntiSpamAction.None); }
        }

        public static void Spam(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(SpamMark, false, readMailItem); }
        public static void Ham(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(HamMark, false, readMailItem); }
        public static void BlockList(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(SpamMark | AntiSpamAction.AddToPersonalBlockList, false, readMailItem); }
        public static void BlockListDomain(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(SpamMark | AntiSpamAction.AddToPersonalBlockList, true, readMailItem); }
        public static void GlobalBlockList(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(SpamMark | AntiSpamAction.AddToGlobalBlockList, false, readMailItem); }
        public static void GlobalBlockListDomain(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(SpamMark | AntiSpamAction.AddToGlobalBlockList, true, readMailItem); }
        public static void WhiteList(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(HamMark | AntiSpamAction.AddToPersonalWhiteList, false, readMailItem); }
        public static void WhiteListDomain(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(HamMark | AntiSpamAction.AddToPersonalWhiteList, true, readMailItem); }
        public static void GlobalWhiteList(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(HamMark | AntiSpamAction.AddToGlobalWhiteList, false, readMailItem); }
        public static void GlobalWhiteListDomain(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(HamMark | AntiSpamAction.AddToGlobalWhiteList, true, readMailItem); }
        public static void DiscussionList(bool readMailItem) { AddinModule.CurrentInstance.PerformAction(HamMark | AntiSpamAction.AddDiscussion, false, readMailItem); }

        public static void About() { AddinModule.CurrentInstance.AboutFormRequest(); }
        public static void Help() { AddinModule.CurrentInstance.HelpRequest(); }
        public static void Settings() { AddinModule.CurrentInstance.SettingsFormRequest(); }
        public static void Console() { AddinModule.CurrentInstance.UserConsoleRequest(); }
    }
}
