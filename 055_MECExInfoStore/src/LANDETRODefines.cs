/*
 * Shared constants: extensions for cookie and bookmark files, plus the user key name, pass phrase,
 * salt, vector, iteration count, key size and hash name used for password encryption.
 */
using System;

namespace MEC.ExInfoStore
{
    internal static class FILE_EXT
    {
        internal const String COOKIE = "xml";
        /// <summary>
        /// Utilities.LoadBookMarks searches a folder for files with this extension.
        /// </summary>
        internal const String BOOKMARK = "bkm";
    }

    internal static class ENCRYPTION
    {
        internal const string GFIME_MOVEEXCH_USER = "GFIME_MOVEEXCH_USER";
        internal const Int32 ITERATIONS = 2;
        internal const Int32 KEY_SIZE = 256;
        internal const string ALGO = "SHA1";
        // the setup wizard's (064, MoveToExchangePage), which encrypts the password that this scan decrypts
        internal const string PASS_PHRASE = "{PASSPHRASE-PLACEHOLDER}";
        internal const string SALT = "{SALT-PLACEHOLDER}";
        internal const string VECTOR = "@1B2c3D4e5F6g7H8";
    }
}
