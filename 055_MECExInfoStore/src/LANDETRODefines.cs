using System;

namespace MEC.ExInfoStore
{
    internal static class FILE_EXT
    {
        internal const String COOKIE = "xml";
        internal const String BOOKMARK = "bkm";
    }

    internal static class ENCRYPTION
    {
        internal const string GFIME_MOVEEXCH_USER = "GFIME_MOVEEXCH_USER";
        internal const Int32 ITERATIONS = 2;
        internal const Int32 KEY_SIZE = 256;
        internal const string ALGO = "SHA1";
        internal const string PASS_PHRASE = "PASS_PHRASE_PLACEHOLDER";
        internal const string SALT = "SALT_PLACEHOLDER";
        internal const string VECTOR = "IV_PLACEHOLDER16";
    }
}
