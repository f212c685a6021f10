/*
 * Choices for an infected message: per-item handling, or one whole-message action.
 */
namespace Ninja.Plugins.AVPlugin
{
    public enum InfectedMessageHandlingOptions
    {
        HandleInfectedItemsIndividually,
        QuarantineMessage,
        DeleteMessage,
        DeliverAsIs
    }
}
