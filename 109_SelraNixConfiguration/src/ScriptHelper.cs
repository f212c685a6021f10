/*
 * Builds JavaScript function source as C# strings for ASP.NET Web Forms pages. Each method splices
 * the rendered ClientID of a server control into the script so the browser code can find that
 * element with document.getElementById, and several also splice in localized alert text from an
 * MEStringsProvider at generation time. The generated functions call one another by fixed names:
 * addCondition and updateSelected call validateCondition, so the output of
 * GetValidateConditionScript must be on the same page. Other calls assume page functions or
 * globals named checkEmail, updatePage, syncHiddenFields, lbConditions, removeCondition and
 * insertCondition. Only GetRemoveUser wraps its output in a script element; the rest return bare
 * function text.
 */
using System;
using MailEssentials.StringsProvider;
using System.Web.UI.WebControls;
using System.Text;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Holds only static members and keeps no state, so each call builds a fresh string from its
    /// arguments alone.
    /// </summary>
    public class ScriptHelper
    {
        /// <summary>
        /// Emits a function named validateSubjectCondition that tidies and checks a boolean keyword
        /// condition typed into the given TextBox. It returns true only when the text neither
        /// starts nor ends with an operator and has no two operators in a row. Its body matches
        /// GetValidateConditionScript except for the function name and the explicit CRLF line
        /// endings, so a change to the rules belongs in both. There is no null check, so a null
        /// TextBox fails with a NullReferenceException when ClientID is read.
        /// </summary>
        public static string GetScriptValidateScriptCondition(TextBox TXB_SubjectCondition,MEStringsProvider StringsProvider1)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("function validateSubjectCondition()\r\n");
            builder.Append("{\r\n");
            builder.Append(string.Format("\tvar inputField = document.getElementById(\"{0}\");\r\n",TXB_SubjectCondition.ClientID));
            // An empty field returns false without an alert, so the caller gets a failure with no
            // message.
            builder.Append("   if(inputField.value.length==0) return false;\r\n");
            builder.Append("\tvar invalid = false;\r\n");
            builder.Append("\tvar oldtext=\"\";\r\n");
            builder.Append("\tvar newtext=\"\";\r\n");
            // Each pass changes only the first match of each pattern, because the regexes have no
            // g flag and string replace with a string pattern replaces one occurrence. The loop
            // repeats until a pass changes nothing. For example, "a  AND  b" becomes "a AND b" on
            // the first pass, and the second pass finds nothing left to change and stops.
            builder.Append("\tdo\r\n");
            builder.Append("\t{\r\n");
            builder.Append("\t\toldtext = inputField.value;\r\n");
            builder.Append("\t\tnewtext = inputField.value.toString();\r\n");
            builder.Append("\t\trExp = /\\r/;\r\n");
            builder.Append("\t\tnewtext = newtext.replace(rExp,\" \");\r\n");
            builder.Append("\t\trExp = /\\n/;\r\n");
            builder.Append("\t\tnewtext = newtext.replace(rExp,\" \");\r\n");
            builder.Append("\t\trExp = /\\t/;\r\n");
            builder.Append("\t\tnewtext = newtext.replace(rExp,\" \");\r\n");
            builder.Append("\t\tnewtext = newtext.replace(\"AND  \",\"AND \");\r\n");
            builder.Append("\t\tnewtext = newtext.replace(\"  AND\",\" AND\");\r\n");
            builder.Append("\t\tnewtext = newtext.replace(\"OR  \",\"OR \");\r\n");
            builder.Append("\t\tnewtext = newtext.replace(\"  OR\",\" OR\");\t\t\r\n");
            builder.Append("\t\tnewtext = newtext.replace(\"OR NOT  \",\"OR NOT \");\r\n");
            builder.Append("\t\tnewtext = newtext.replace(\"  OR NOT\",\" OR NOT\");\t\t\r\n");
            builder.Append("\t\tnewtext = newtext.replace(\"AND NOT  \",\"AND NOT \");\r\n");
            builder.Append("\t\tnewtext = newtext.replace(\"  AND NOT\",\" AND NOT\");\r\n");
            builder.Append("\t\t//newtext = newtext.replace(chr(13),\"\");\r\n");
            // The leading-whitespace regex removes the whole run in one pass, but the trailing one
            // removes a single character per pass, so the loop is what trims a long tail of
            // spaces.
            builder.Append("\t\trExp = /^\\s*/;\r\n");
            builder.Append("\t\tnewtext = newtext.replace(rExp,\"\");\r\n");
            builder.Append("\t\trExp = /\\s$/;\r\n");
            // The normalized text is written back into the field, so the user sees the tidied
            // condition even if validation later fails.
            builder.Append("\t\tinputField.value = newtext.replace(rExp,\"\");\r\n");
            builder.Append("\t\t\r\n");
            builder.Append("\t}\r\n");
            // The exit test compares against the value just written, so the loop ends on the first
            // pass that leaves the text unchanged.
            builder.Append("\twhile(oldtext!=inputField.value);\r\n");
            builder.Append("\tvar fieldText = inputField.value;\r\n");
            builder.Append("\t\r\n");
            // The operator checks are case-sensitive, so a lowercase "and" at either end is not
            // flagged. The start checks need whitespace or the end of the text after the word, so
            // a leading word such as "ANDROID" is not rejected. Because "^OR\s" also matches "OR
            // NOT x", a leading OR NOT is rejected too.
            builder.Append("\trExp = /^AND\\s|^AND$/;\r\n");
            builder.Append("\tif (fieldText.match(rExp)!=null)\r\n");
            builder.Append("\t{\r\n");
            builder.Append("\t\tinvalid = true;\r\n");
            builder.Append("\t}\r\n");
            builder.Append("\trExp = /^OR\\s|^OR$/;\r\n");
            builder.Append("\tif (fieldText.match(rExp)!=null)\r\n");
            builder.Append("\t{\r\n");
            builder.Append("\t\tinvalid = true;\r\n");
            builder.Append("\t}\r\n");
            builder.Append("\trExp = /\\sAND$/;\r\n");
            builder.Append("\tif (fieldText.match(rExp)!=null)\r\n");
            builder.Append("\t{\r\n");
            builder.Append("\t\tinvalid = true;\r\n");
            builder.Append("\t}\r\n");
            builder.Append("\trExp = /\\sOR$/;\r\n");
            builder.Append("\tif (fieldText.match(rExp)!=null)\r\n");
            builder.Append("\t{\r\n");
            builder.Append("\t\tinvalid = true;\r\n");
            builder.Append("\t}\r\n");
            builder.Append("\trExp = /\\sAND\\sNOT$/;\r\n");
            builder.Append("\tif (fieldText.match(rExp)!=null)\r\n");
            builder.Append("\t{\r\n");
            builder.Append("\t\tinvalid = true;\r\n");
            builder.Append("\t}\r\n");
            builder.Append("\trExp = /\\sOR\\sNOT$/;\r\n");
            builder.Append("\tif (fieldText.match(rExp)!=null)\r\n");
            builder.Append("\t{\r\n");
            builder.Append("\t\tinvalid = true;\r\n");
            builder.Append("\t}\r\n");
            builder.Append("\tif (invalid == true)\r\n");
            builder.Append("\t{\r\n");
            // The localized message is looked up once, when the script is built, and placed inside
            // a double-quoted JavaScript string literal.
            builder.Append("\t\talert(\""+StringsProvider1.GetString("/ContentCheckingAdd5_ascx.jsConditionCannotStartEndWithOperator")+"\");\r\n");
            builder.Append("\t\treturn false;\r\n");
            builder.Append("\t}\r\n");
            builder.Append("\telse\r\n");
            builder.Append("\t{\r\n");
            // This only runs when the start and end checks pass. It rejects two operators next to
            // each other, such as "a AND OR b". "a AND NOT b" passes, because NOT by itself is not
            // one of the second group's alternatives.
            builder.Append("\t\trExp = /(AND|OR|OR\\sNOT|AND\\sNOT)\\s(AND|OR|OR\\sNOT|AND\\sNOT)/;\r\n");
            builder.Append("\t\tif (fieldText.match(rExp)!=null)\r\n");
            builder.Append("\t\t{\r\n");
            builder.Append("\t\t\talert(\""+StringsProvider1.GetString("/ContentCheckingAdd5_ascx.jsNeedOperand")+"\");\r\n");
            builder.Append("\t\t\treturn false;\r\n");
            builder.Append("\t\t}\r\n");
            builder.Append("\t\treturn true;\r\n");
            builder.Append("\t}\r\n");
            builder.Append("}\r\n");
            builder.Append("\r\n");
            return builder.ToString();
        }


        /// <summary>
        /// Emits validateServer, which accepts a value that matches either the hostname-style
        /// pattern (letters or digits at both ends, with word characters, dots or hyphens between)
        /// or the dotted four-number pattern. Otherwise it falls back to validateIPv6. Only a
        /// successful IPv6 check rewrites the TextBox value, adding square brackets. Hostname and
        /// IPv4 input leave the field as it was. There are no null checks, so a null TextBox fails
        /// when ClientID is read.
        /// </summary>
        public static string GetValidateServerIPScript(TextBox textBox)
        {
            // validateIPv6 removes the first "[" and first "]", then records every colon position.
            // prevpos starts at -10 so a colon at index 0 is not taken as part of "::", and a
            // second "::" fails. The checks reject more than 7 colons, fewer than 7 without "::",
            // and a trailing colon that is not part of "::". Each group may hold at most 4
            // characters, and only digits, a to f and colons are allowed. For "fe80::1", the
            // colons are at 2 and 3. The sentinel 7 is added, the groups measure 2, 0 and 3, and
            // the field becomes "[fe80::1]".
            string script = @"function validateServer(strserver)
            {
            	var serverregex = /(^[0-9A-Za-z][\w\.-]*[0-9A-Za-z]$)|([0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3})/;
            	if (serverregex.test(strserver)==true)
            	{
            		return true;
            	}
            	else if(validateIPv6(strserver))
            	{
            	return true;
            	}
            	else
            	{
            		return false;
            	}
            }
            function validateIPv6(strServer)
            {
            	var startpos =0;
            	var findpos = 0;
            	var prevpos = -10;
            	var arraypos = 0;
            	doublecolon = false;
            	invalidchar = false;
            	var colons = new Array();
            	strServer = strServer.replace(/[[]/, '');
            	strServer = strServer.replace(/]/, '');
            do
            {
            	findpos = strServer.indexOf(':', startpos);
            	if (prevpos+1 == findpos)
            	{
            	if (doublecolon)
            	{
            		invalidchar = true;
            	}
            		doublecolon = true;
            	}
            	if(findpos != -1)
            	{
            		colons[arraypos] = findpos;
            		startpos = findpos + 1;
            		prevpos = findpos;
            		arraypos ++;
            	}
            }while((findpos != -1) && (!invalidchar))
            if(invalidchar)
            {
            return false;
            }
            if(colons.length > 7)
            {
            	return false;
            }
            if((colons.length < 7) && (!doublecolon))
            {
            	return false;
            }
            if (colons[colons.length-1] == strServer.length-1)
            {
            	if (colons[colons.length-1] != colons[colons.length-2]+1)
            	{
            		return false;
            	}
            }
            colons[arraypos] = strServer.length;
            prevpos = 0;
            startpos = 0;
            for(var i = 0; i < colons.length; i++)
            {
            	startpos = colons[i];
            	if((startpos-prevpos)> 4)
            	{
            		return false;
            	}
            	prevpos = startpos+1;
            }
            var tempchar = '';
            var tempstr = '';
            for(var j=0; j<strServer.length; j++)
            {
	            tempstr=strServer.toLowerCase();
	            tempchar=tempstr.charAt(j);
	            if(((!isNaN(tempchar)) || ((tempchar >= 'a') && (tempchar <= 'f'))) || tempchar == ':')
	            {}
	            else
	            {return false;}
            }
            strServer= '[' + strServer + ']';
            document.getElementById("""+ textBox.ClientID+@""").value = strServer;
            return true
            }";


            // The TextBox id sits in the middle of the verbatim string, joined by concatenation,
            // and the caller must supply the script element.
            return script;
        }

        /// <summary>
        /// Emits addWord and addCondition for the condition TextBox. addWord appends the word with
        /// a space on each side, and the normalization in validateCondition later collapses the
        /// extra spaces next to operators. addCondition calls validateCondition before its own
        /// empty check, so the field may already be tidied, or an alert shown, by then.
        /// addCondition returns true only for a non-empty, valid condition. An empty field returns
        /// false after the alert, and an invalid one falls through and returns undefined.
        /// </summary>
        public static string GetAddWordScript(TextBox textBox, MEStringsProvider stringsProvider)
        {
            // Both arguments are checked before any text is built, because ClientID and GetString
            // are used while the string is built.
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            if (stringsProvider == null)
            {
                throw new ArgumentNullException("stringsProvider");
            }

            StringBuilder builder = new StringBuilder();
            // AppendLine ends each line with Environment.NewLine, unlike the explicit CRLF used in
            // the first method.
            builder.AppendLine("function addWord(word)")
                .AppendLine("{")
                .AppendLine("\tvar inputField = document.getElementById(\"" + textBox.ClientID + "\");")
                .AppendLine("\tinputField.focus();")
                .AppendLine("\tinputField.value = inputField.value + \" \" + word + \" \";\t")
                .AppendLine("}")
                .AppendLine("function addCondition()")
                .AppendLine("{")
                .AppendLine("\tvar inputField = document.getElementById(\"" + textBox.ClientID + "\");")
                .AppendLine("\tvar valid = false;")
                .AppendLine("\tvalid = validateCondition();")
                .AppendLine("   if (inputField.value.trim().length == 0) ")
                .AppendLine("\t{")
                .AppendLine("\t    alert('" + stringsProvider.GetString("/WhitelistKeywordBody_ascx._ctl0:invalidKeyword") + "')")
                .AppendLine("       return false;")
                .AppendLine("\t}")
                .AppendLine("\telse if (inputField.value != \"\" && valid==true)")
                .AppendLine("\t{")
                .AppendLine("       return true;")
                .AppendLine("\t}")
                .AppendLine("}")
                .AppendLine(string.Empty);
            return builder.ToString();
        }

        /// <summary>
        /// Emits updateSelected, which replaces the selected entry of the page-level lbConditions
        /// list with the edited condition. Validation runs first, so the field is normalized before
        /// the empty check. The old entry is removed and the new one is inserted at the saved
        /// index, so the condition keeps its position. With no selection (index -1) or an invalid
        /// condition, nothing changes and no message is shown. The function returns nothing, and
        /// sIdx is assigned without var, so it becomes a global.
        /// </summary>
        public static string GetUpdateSelectedScript(TextBox textBox, MEStringsProvider stringsProvider)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            if (stringsProvider == null)
            {
                throw new ArgumentNullException("stringsProvider");
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("function updateSelected()")
                .AppendLine("{")
                .AppendLine("\tvar inputField = document.getElementById(\"" + textBox.ClientID + "\");")
                .AppendLine("\tvar valid = validateCondition();")
                .AppendLine("\tsIdx = lbConditions.selectedIndex;")
                .AppendLine("   if (inputField.value.trim().length == 0) ")
                .AppendLine("\t{")
                .AppendLine("\t    alert('" + stringsProvider.GetString("/WhitelistKeywordBody_ascx._ctl0:invalidKeyword") + "')")
                .AppendLine("\t}")
                .AppendLine("\telse ")
                .AppendLine("\t{")
                .AppendLine("\t    if (sIdx > -1 && valid==true)")
                .AppendLine("\t    {")
                .AppendLine("\t    \tremoveCondition();")
                .AppendLine("\t    \tinsertCondition(sIdx);")
                .AppendLine("\t    }")
                .AppendLine("\t}")
                .AppendLine("}");

            return builder.ToString();
        }

        /// <summary>
        /// Emits validateCondition, the function that addCondition and updateSelected call by name.
        /// Its tidying loop, operator checks and message keys are the same as in
        /// validateSubjectCondition, so the two must be kept in step.
        /// </summary>
        public static string GetValidateConditionScript(TextBox textBox, MEStringsProvider stringsProvider)
        {
            if (textBox == null)
            {
                throw new ArgumentNullException("textBox");
            }

            if (stringsProvider == null)
            {
                throw new ArgumentNullException("stringsProvider");
            }

            StringBuilder builder = new StringBuilder();
            // Returning false leaves the field normalized, because the write-back happens before
            // any rule is tested.
            builder.AppendLine("function validateCondition()")
                .AppendLine("{")
                .AppendLine("\tvar inputField = document.getElementById(\"" + textBox.ClientID + "\");")
                .AppendLine("   if(inputField.value.length==0) return false;")
                .AppendLine("\tvar invalid = false;")
                .AppendLine("\tvar oldtext=\"\";")
                .AppendLine("\tvar newtext=\"\";")
                .AppendLine("\tdo")
                .AppendLine("\t{")
                .AppendLine("\t\toldtext = inputField.value;")
                .AppendLine("\t\tnewtext = inputField.value.toString();")
                .AppendLine("\t\trExp = /\\r/;")
                .AppendLine("\t\tnewtext = newtext.replace(rExp,\" \");")
                .AppendLine("\t\trExp = /\\n/;")
                .AppendLine("\t\tnewtext = newtext.replace(rExp,\" \");")
                .AppendLine("\t\trExp = /\\t/;")
                .AppendLine("\t\tnewtext = newtext.replace(rExp,\" \");")
                .AppendLine("\t\tnewtext = newtext.replace(\"AND  \",\"AND \");")
                .AppendLine("\t\tnewtext = newtext.replace(\"  AND\",\" AND\");")
                .AppendLine("\t\tnewtext = newtext.replace(\"OR  \",\"OR \");")
                .AppendLine("\t\tnewtext = newtext.replace(\"  OR\",\" OR\");\t\t")
                .AppendLine("\t\tnewtext = newtext.replace(\"OR NOT  \",\"OR NOT \");")
                .AppendLine("\t\tnewtext = newtext.replace(\"  OR NOT\",\" OR NOT\");\t\t")
                .AppendLine("\t\tnewtext = newtext.replace(\"AND NOT  \",\"AND NOT \");")
                .AppendLine("\t\tnewtext = newtext.replace(\"  AND NOT\",\" AND NOT\");")
                .AppendLine("\t\t//newtext = newtext.replace(chr(13),\"\");")
                .AppendLine("\t\trExp = /^\\s*/;")
                .AppendLine("\t\tnewtext = newtext.replace(rExp,\"\");")
                .AppendLine("\t\trExp = /\\s$/;")
                .AppendLine("\t\tinputField.value = newtext.replace(rExp,\"\");")
                .AppendLine("\t\t")
                .AppendLine("\t}")
                .AppendLine("\twhile(oldtext!=inputField.value);")
                .AppendLine("\tvar fieldText = inputField.value;")
                .AppendLine("\t")
                .AppendLine("\trExp = /^AND\\s|^AND$/;")
                .AppendLine("\tif (fieldText.match(rExp)!=null)")
                .AppendLine("\t{")
                .AppendLine("\t\tinvalid = true;")
                .AppendLine("\t}")
                .AppendLine("\trExp = /^OR\\s|^OR$/;")
                .AppendLine("\tif (fieldText.match(rExp)!=null)")
                .AppendLine("\t{")
                .AppendLine("\t\tinvalid = true;")
                .AppendLine("\t}")
                .AppendLine("\trExp = /\\sAND$/;")
                .AppendLine("\tif (fieldText.match(rExp)!=null)")
                .AppendLine("\t{")
                .AppendLine("\t\tinvalid = true;")
                .AppendLine("\t}")
                .AppendLine("\trExp = /\\sOR$/;")
                .AppendLine("\tif (fieldText.match(rExp)!=null)")
                .AppendLine("\t{")
                .AppendLine("\t\tinvalid = true;")
                .AppendLine("\t}")
                .AppendLine("\trExp = /\\sAND\\sNOT$/;")
                .AppendLine("\tif (fieldText.match(rExp)!=null)")
                .AppendLine("\t{")
                .AppendLine("\t\tinvalid = true;")
                .AppendLine("\t}")
                .AppendLine("\trExp = /\\sOR\\sNOT$/;")
                .AppendLine("\tif (fieldText.match(rExp)!=null)")
                .AppendLine("\t{")
                .AppendLine("\t\tinvalid = true;")
                .AppendLine("\t}")
                .AppendLine("\tif (invalid == true)")
                .AppendLine("\t{")
                .AppendLine("\t\talert(\"" + stringsProvider.GetString("/ContentCheckingAdd5_ascx.jsConditionCannotStartEndWithOperator") + "\");")
                .AppendLine("\t\treturn false;")
                .AppendLine("\t}")
                .AppendLine("\telse")
                .AppendLine("\t{")
                .AppendLine("\t\trExp = /(AND|OR|OR\\sNOT|AND\\sNOT)\\s(AND|OR|OR\\sNOT|AND\\sNOT)/;")
                .AppendLine("\t\tif (fieldText.match(rExp)!=null)")
                .AppendLine("\t\t{")
                .AppendLine("\t\t\talert(\"" + stringsProvider.GetString("/ContentCheckingAdd5_ascx.jsNeedOperand") + "\");")
                .AppendLine("\t\t\treturn false;")
                .AppendLine("\t\t}")
                .AppendLine("\t\treturn true;")
                .AppendLine("\t}")
                .AppendLine("}")
                .AppendLine(string.Empty);
            return builder.ToString();
        }

        /// <summary>
        /// Emits setLdapPort, which fills the port box with the standard LDAPS port 636 when the
        /// SSL checkbox is ticked, and the plain LDAP port 389 when it is not. Any port the user
        /// typed is overwritten. When the checkbox is disabled, the function leaves the port
        /// unchanged.
        /// </summary>
        public static string GetSetLdapPortScript(CheckBox checkBoxSSL, TextBox txtPort)
        {
            if (checkBoxSSL == null)
            {
                throw new ArgumentNullException("checkBoxSSL");
            }

            if (txtPort == null)
            {
                throw new ArgumentNullException("txtPort");
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("function setLdapPort()")
                .AppendLine("{")
                .AppendLine("\tvar sslcheckbox = document.getElementById(\"" + checkBoxSSL.ClientID + "\");")
                .AppendLine("\tvar ldapport = document.getElementById(\"" + txtPort.ClientID + "\");")
                .AppendLine("\tif (sslcheckbox.disabled == false)")
                .AppendLine("\t{")
                .AppendLine("\t\tif (sslcheckbox.checked)")
                .AppendLine("\t\t{")
                .AppendLine("\t\t\tldapport.value=\"636\"")
                .AppendLine("\t\t}")
                .AppendLine("\t\telse")
                .AppendLine("\t\t{")
                .AppendLine("\t\t\tldapport.value=\"389\"")
                .AppendLine("\t\t}")
                .AppendLine("\t}")
                .AppendLine("}");

            return builder.ToString();
        }

        /// <summary>
        /// Emits verifyEmail, which runs the page-level checkEmail on the TextBox value. Only a
        /// strict false shows the given message and returns false. Any other result returns
        /// whatever updatePage returns.
        /// </summary>
        public static string GetVerifyEmailScript(TextBox txtEmailTest, string alertMessage)
        {
            if (txtEmailTest == null)
            {
                throw new ArgumentNullException("txtEmailTest");
            }

            // IsNullOrWhiteSpace also rejects a message made only of spaces, so the alert never
            // shows blank text. The message is inserted into the script as given.
            if (string.IsNullOrWhiteSpace(alertMessage))
            {
                throw new ArgumentException("alertMessage cannot be null or white space.");
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("function verifyEmail()")
                .AppendLine("{")
                .AppendLine("\tvar emailtestbox = document.getElementById(\"" + txtEmailTest.ClientID + "\");")
                .AppendLine("\tcEmail = checkEmail(emailtestbox.value);")
                .AppendLine("\tif (cEmail==false)")
                .AppendLine("\t{")
                .AppendLine("\t\talert(\"" + alertMessage + "\");")
                .AppendLine("\t\treturn false;")
                .AppendLine("\t}")
                .AppendLine("\telse")
                .AppendLine("\t{")
                .AppendLine("\t\treturn updatePage();")
                .AppendLine("\t}")
                .AppendLine("}");

            return builder.ToString();
        }
        /// <summary>
        /// Emits a complete script element with removeuser, which removes the selected option from
        /// the list. It then rebuilds the hidden input from the remaining option values, each
        /// followed by a semicolon, so options "a" and "b" give "a;b;". Finally it passes the list
        /// and the two hidden fields to syncHiddenFields. With no selection, the function does
        /// nothing. The ids arrive as plain strings and are used without checks.
        /// </summary>
        public static string GetRemoveUser(string lsbUsersClientID, string hiddenInput1ClientID, string hdfEmailAddressesTextClientID, string hdfEmailAddressesValueClientID)
        {
            StringBuilder builder = new StringBuilder();
            // The script element tags are part of the returned text, so this output must not be
            // wrapped in another script element.
            builder.AppendLine("<script type=\"text/javascript\">")
            .AppendLine("function removeuser()")
            .AppendLine("{")
            .AppendLine(string.Format("\tvar list = document.getElementById(\"{0}\");", lsbUsersClientID))
            .AppendLine("\tif (list.selectedIndex > -1)")
            .AppendLine("\t{")
            .AppendLine("\tlist.remove(list.selectedIndex);")
            .AppendLine(string.Format("\tvar testBox = document.getElementById(\"{0}\");", hiddenInput1ClientID))
            .AppendLine("\ttestBox.value=\"\";")
            .AppendLine("\tvar i;")
            .AppendLine("\tfor (i=0;i<list.options.length;i++)")
            .AppendLine("\t{")
            .AppendLine("\t\ttestBox.value=testBox.value+list.options[i].value+\";\";")
            .AppendLine("\t}")
            .AppendLine(string.Format("       syncHiddenFields(document.getElementById('{0}'), ", lsbUsersClientID))
            .AppendLine(string.Format("           document.getElementById('{0}'), ", hdfEmailAddressesTextClientID))
            .AppendLine(string.Format("           document.getElementById('{0}')); ", hdfEmailAddressesValueClientID))
            .AppendLine("\t}")
            .AppendLine("}")
            .AppendLine("</script>");
            return builder.ToString();
        }
 }
}
