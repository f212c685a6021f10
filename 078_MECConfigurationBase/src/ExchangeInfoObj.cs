/*
 * Stores one server record in which an integer version code is turned into an ExchangeVersion
 * value each time the code is set, alongside separate role flags.
 */
using System;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Binary serialization copies fields directly, so modExch and the ExchangeVersion backing
    /// field are both stored, and the ModExch setter does not run on restore.
    /// </summary>
    [Serializable()]
    public class ExchangeInfoObj
    {
        public string Id { get; set; }
        private int modExch;
        public int ModExch
        {
            get { return modExch; }
            // Every assignment overwrites ExchangeVersion; for example, 4 yields e2010.
            set
            {
                modExch = value;
                switch (modExch)
                {
                    case 0: this.ExchangeVersion = ExchangeVersion.None; break;
                    case 1: this.ExchangeVersion = ExchangeVersion.e2000; break;
                    case 2: this.ExchangeVersion = ExchangeVersion.e2003; break;
                    case 3: this.ExchangeVersion = ExchangeVersion.e2007; break;
                    case 4: this.ExchangeVersion = ExchangeVersion.e2010; break;
                    case 5: this.ExchangeVersion = ExchangeVersion.e2013; break;
                    case 6: this.ExchangeVersion = ExchangeVersion.e2016; break;
                    case 7: this.ExchangeVersion = ExchangeVersion.e2019; break;
                    case 8: this.ExchangeVersion = ExchangeVersion.e2025; break;
                    // Negative codes and codes above 8 map to Unknown, which is different from
                    // None for 0.
                    default: this.ExchangeVersion = ExchangeVersion.Unknown; break;
                }
            }
        }

        /// <summary>
        /// Nothing here sets the role flags from ModRole.
        /// </summary>
        public int ModRole { get; set; }
        public bool IsMailboxServer { get; set; }
        public bool IsHubTransportServer { get; set; }
        public bool IsEdgeServer { get; set; }
        public bool IsUnifiedMessagingServer { get; set; }
        public bool IsClientAccessServer { get; set; }
        public bool MoveToExchangeFodlerEnabled { get; set; }
        /// <summary>
        /// Setting this directly leaves ModExch unchanged, so the two can disagree.
        /// </summary>
        public ExchangeVersion ExchangeVersion { get; set; }
    }
}
