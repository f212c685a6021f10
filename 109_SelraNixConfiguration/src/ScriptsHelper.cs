using System.Text;

namespace SelraNix.Configuration
{
    public static class ScriptsHelper
    {
        public static string EncodeJsString(string str)
        {
            StringBuilder encodedString = new StringBuilder();

            // An empty input yields just the two quote characters; a null input throws when the
            // loop starts.
            encodedString.Append('\"');
            foreach (char c in str)
            {
                switch (c)
                {
                    case '\"':
                        encodedString.Append("\\\"");
                        break;
                    case '\\':
                        encodedString.Append("\\\\");
                        break;
                    case '\b':
                        encodedString.Append("\\b");
                        break;
                    case '\f':
                        encodedString.Append("\\f");
                        break;
                    case '\n':
                        encodedString.Append("\\n");
                        break;
                    case '\r':
                        encodedString.Append("\\r");
                        break;
                    case '\t':
                        encodedString.Append("\\t");
                        break;
                    default:
                        // Encode special chars...  <32 and >127
                        int i = (int)c;
                        if ( i < 32 || i > 127)
                        {
                            encodedString.AppendFormat("\\u{0:X04}", i);
                        }
                        else
                        {
                            encodedString.Append(c);
                        }
                        break;
                }
            }

            encodedString.Append('\"');

            return (encodedString.ToString());
        }

    }
}
