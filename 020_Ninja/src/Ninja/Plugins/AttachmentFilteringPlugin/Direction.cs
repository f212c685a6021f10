/*
 * Direction flags are powers of two starting at 2, so OutboundExternal|InboundExternal is 10; zero
 * has no name.
 */
using System;
using System.ComponentModel;

namespace Ninja.Plugins.AttachmentFilteringPlugin
{
    [Flags]
    public enum Direction
    {
        [Description("Outbound External")]
        OutboundExternal = 2,
        [Description("Outbound Internal")]
        OutboundInternal = 4,
        [Description("Inbound External")]
        InboundExternal = 8,
        [Description("Inbound Internal")]
        InboundInternal = 16
    }
}
