/*
 * Delete, quarantine or allow a message part or an attachment, allow a whole message, or take no
 * action.
 */
namespace Ninja.Plugins.AVPlugin
{
    public enum PluginAction
    {
        DeleteMessagePart,
        DeleteAttachment,
        QuarantineMessagePart,
        QuarantineAttachment,
        NoAction,
        AllowMessage,
        AllowAttachment
    }
}
