/*
 * Operator flags placed in high bits of a uint; Or is 0, meaning no And bit.
 */
using System;

namespace MailEssentials.Configuration.Sections
{
    [Flags]
    public enum ExpressionOperator : uint
    {
        Not = 1 << 30,
        LeftBracket = 1 << 29,
        RightBracket = 1 << 28,
        And = 1 << 24,
        Or = 0
    }
}
