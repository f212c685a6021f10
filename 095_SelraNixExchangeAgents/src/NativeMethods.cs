using System.Text;
using System.Runtime.InteropServices;

namespace SelraNix.ExchangeAgents
{
    class NativeMethods
    {
        private NativeMethods()
        { }

        public static GFISCANSLib.IPropertyBag CreatePropertyHolder() { return GFISCANSLib.PropertyHolder.CreatePropertyHolder(); }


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
