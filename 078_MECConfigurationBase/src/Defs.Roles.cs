/*
 * Roles combine by bitwise OR, and BasicUser is zero, meaning no flags.
 */
using System;
namespace MEC.Configuration.Base
{
    [Flags]
    public enum Roles
    {
        BasicUser = 0,
        FullConfigAdmin = 1,
        QuarAdmin = 2,
        ReportingAdmin = 4,
        RssAccess = 8,
        Disabled = 16
    };

};
