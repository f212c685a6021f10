/*
 * Builds a "ticks|hash" signature from a time and a subject text, or parses such a string back
 * into its two numbers.
 */
using System;

using MEC.TicketManager.Base;

namespace MEC.TicketManager.Base {
    [Serializable]
    public class TMSignature {
        private string signature = string.Empty;
        private Int64 scanDateTicks;
        private Int32 subjectHash;

        public TMSignature(DateTime date, string baseText) {
            const int bPart = 30;
            
            // The text is cut or padded with '-' to exactly 30 characters, so "abc" is hashed as
            // "abc" followed by 27 dashes.
            if (baseText.Length >= bPart) {
                baseText = baseText.Substring(0, bPart);
            } else {
                baseText = baseText.PadRight(bPart, '-');
            }

            this.subjectHash = StringExt.GetHashCode32(baseText);
            // Ticks come from the UTC form of the date.
            this.scanDateTicks = date.ToUniversalTime().Ticks;

            this.signature = string.Format("{0}|{1}", this.scanDateTicks, this.subjectHash);
        }

        /// <summary>
        /// Input must be "ticks|hash": a missing separator or non-numeric part throws, and the
        /// string is kept unchanged as the signature.
        /// </summary>
        public TMSignature(string decryptedSignature) {
            string[] parts = decryptedSignature.Split('|');
            
            this.scanDateTicks = Convert.ToInt64(parts[0]);
            this.subjectHash = Convert.ToInt32(parts[1]);
            this.signature = decryptedSignature;
        }
        
        public string Signature {
            get { return this.signature; }
        }

        public Int64 ScanDateTicks {
            get { return this.scanDateTicks; }
        }

        public Int32 SubjectHash {
            get { return this.subjectHash; }
        }
    }
}
