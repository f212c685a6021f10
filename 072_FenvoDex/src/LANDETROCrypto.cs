/*
 * Encrypts and decrypts strings through native code. Raw P/Invoke declarations bind the Unicode
 * SimpleEncryptW and SimpleDecryptW entry points of separate x86 and x64 libraries. The Wrap
 * methods branch on pointer size and forward to SimpleCryptoLib.NativeMethods, and the managed
 * SimpleEncrypt and SimpleDecrypt sit on top of them. Each managed method calls its Wrap method
 * twice: first with no buffer to learn the output length, then with a StringBuilder sized from
 * that length. A nonzero status from either call yields null rather than an exception.
 */
namespace FenvoDex
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public static class LANDETROCrypto
    {
        // Remark: x86...

        [DllImport("gficryptolib_x86.dll", CharSet = CharSet.Unicode, EntryPoint = "SimpleDecryptW")]
        public static extern uint SimpleDecrypt32(
            [In] string szKey,
            [In] string szEncryptedData,
            [Out] StringBuilder szData,
            out uint cchDataSize);

        /// <summary>
        /// CharSet.Unicode marshals the strings as UTF-16, and the [Out] StringBuilder receives the
        /// characters the native side writes into it.
        /// </summary>
        [DllImport("gficryptolib_x86.dll", CharSet = CharSet.Unicode, EntryPoint = "SimpleEncryptW")]
        public static extern uint SimpleEncrypt32(
            [In] string szKey,
            [In] string szData,
            [Out] StringBuilder szEncryptedData,
            out uint cchDataSize);

        // Remark: x64...

        [DllImport("gficryptolib_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "SimpleDecryptW")]
        public static extern uint SimpleDecrypt64(
            [In] string szKey,
            [In] string szEncryptedData,
            [Out] StringBuilder szData,
            out uint cchDataSize);

        [DllImport("gficryptolib_x64.dll", CharSet = CharSet.Unicode, EntryPoint = "SimpleEncryptW")]
        public static extern uint SimpleEncrypt64(
            [In] string szKey,
            [In] string szData,
            [Out] StringBuilder szEncryptedData,
            out uint cchDataSize);

        // Remark: platform agnostic...

        public static uint SimpleEncryptWrap(
            string szKey,
            string szData,
            [Out] StringBuilder szEncryptedData,
            out uint cchDataSize)
        {
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, so the branch follows
            // the bitness of the process rather than of the OS.
            switch (IntPtr.Size)
            {
                case 4: // x86
                    return SimpleCryptoLib.NativeMethods.SimpleEncryptW(
                        szKey,
                        szData,
                        szEncryptedData,
                        out cchDataSize);
                case 8: // x64
                    return SimpleCryptoLib.NativeMethods.SimpleEncryptW(
                        szKey,
                        szData,
                        szEncryptedData,
                        out cchDataSize);
                // Any other pointer size throws, so callers of the managed wrappers can see this
                // exception even though status failures return null.
                default:
                    throw new Exception("Unknown platform ...");
            }
        }

        public static uint SimpleDecryptWrap(
            string szKey,
            string szEncryptedData,
            [Out] StringBuilder szData,
            out uint cchDataSize)
        {
            switch (IntPtr.Size)
            {
                case 4: // x86
                    return SimpleCryptoLib.NativeMethods.SimpleDecryptW(
                        szKey,
                        szEncryptedData,
                        szData,
                        out cchDataSize);
                case 8: // x64
                    return SimpleCryptoLib.NativeMethods.SimpleDecryptW(
                        szKey,
                        szEncryptedData,
                        szData,
                        out cchDataSize);
                default:
                    throw new Exception("Unknown platform ...");
            }
        }

        // Remark: high-level (managed) wrappers...

        public static string SimpleDecrypt(string szKey, string szEncryptedData)
        {
            // query output size (without actual decryption)
            uint cchDataSize = 0;
            // Passing a null buffer relies on the native call reporting the needed character count
            // in cchDataSize; a nonzero status means failure.
            uint result = SimpleDecryptWrap(szKey, szEncryptedData, null, out cchDataSize);
            if (result != 0)
            {
                // A failure is reported by returning null, so callers must check for null rather
                // than catch an exception.
                return null;
            }
            else
            {
                // send request (once buffer suitable size is known)
                cchDataSize++;
                // One is added for the terminating null character, so a reported count of 24 gives
                // a capacity of 25. The uint-to-int cast is unchecked by default, so a count above
                // int.MaxValue turns negative and the constructor throws.
                var sb = new StringBuilder((int)cchDataSize);
                result = SimpleDecryptWrap(szKey, szEncryptedData, sb, out cchDataSize);
                // The second call overwrites cchDataSize, and only a zero status returns the
                // filled text.
                return result == 0 ? sb.ToString() : null;
            }
        }

        public static string SimpleEncrypt(string szKey, string szData)
        {
            // query output size (without actual encryption)
            uint cchDataSize = 0;
            // This follows the same two-call sizing pattern as SimpleDecrypt, here over the
            // plaintext.
            uint result = SimpleEncryptWrap(szKey, szData, null, out cchDataSize);
            if (result != 0)
            {
                return null;
            }
            else
            {
                // send request (once buffer suitable size is known)
                cchDataSize++;
                // The extra slot from the increment above holds the terminator of the encrypted
                // text.
                var sb = new StringBuilder((int)cchDataSize);
                result = SimpleEncryptWrap(szKey, szData, sb, out cchDataSize);
                return result == 0 ? sb.ToString() : null;
            }
        }
    }
}
