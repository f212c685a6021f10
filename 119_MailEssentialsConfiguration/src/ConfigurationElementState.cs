/*
 * Four internal element states numbered 0 to 3, with New as 0 and Modified last.
 */
using System.Data.OleDb;
using System.Reflection.Emit;
using System.Data.Common;
using MailEssentials.Logger;
using MailEssentials.Utilities;
using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration
{
    internal enum ConfigurationElementState
    {
        New = 0,
        Fetching,
        /// <summary>Fetch completed without any modifications.</summary>
        Backed,
        Modified
    }
}
