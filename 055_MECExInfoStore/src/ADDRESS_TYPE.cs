/*
 * Holds the two address-type strings, EX and SMTP, as named constants.
 */
using System;

namespace MEC.ExInfoStore
{
    internal static class ADDRESS_TYPE
    {
        internal const String EX = "EX";
        internal const String SMTP = "SMTP";
    }
}
