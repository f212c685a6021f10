/*
 * Flags for combining conditions; Not uses a separate high bit, so it can be combined with And or
 * Or.
 */
using System;

namespace MailEssentials.Installer.Dependencies
{
    [Flags]
    public enum EvaluationOperator
    {
        And = 0x1,
        Or = 0x2,
        Not = 0x8000
    }
}
