// Stand-in for Office's LanguageSettings (Microsoft.Office.Core): the language IDs of the running Office
// application; here the UI language is the LCID of the process's UI culture.
using System.Globalization;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2 }

    public class LanguageSettings
    {
        public int get_LanguageID(MsoAppLanguageID id)
        {
            return CultureInfo.CurrentUICulture.LCID;
        }
    }
}
