using System.Text;
using System.Runtime.InteropServices;

namespace SelraNix.ExchangeAgents
{
    class NativeMethods
    {
        private NativeMethods()
        { }

        [DllImport("propbag_x64.dll", PreserveSig = false)]
        public static extern GFISCANSLib.IPropertyBag CreatePropertyHolder();


        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
        [return: MarshalAs(UnmanagedType.U4)]
        public static extern int GetTempFileName(
            [MarshalAs(UnmanagedType.LPTStr)]
            string lpPathName,
            [MarshalAs(UnmanagedType.LPTStr)]
            string lpPrefixString,
            [MarshalAs(UnmanagedType.U4)]
            uint uUnique,
            StringBuilder lpTempFileName);


    }//NativeMethods 
}//SelraNix.ExchangeAgents
