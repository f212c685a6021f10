/*
 * Pulls a bare email address out of a recipient string such as "Name" <user@host> or user@host,
 * returning an empty string when the text is not one acceptable address. ExtractEmailAddress walks
 * the string once as a three-state machine (outside angle brackets, inside them, inside double
 * quotes), appending accepted characters to a buffer and setting flags that decide the final
 * result. Any exception is caught and kept for GetException instead of being thrown.
 */
namespace MEC.QuarantineDigest
{
    using System;

    [Serializable]
    public class EmailHelper
    {
        // Fields
        private Exception m_exception;

        // Methods
        public Exception GetException()
        {
            return this.m_exception;
        }

        public string ExtractEmailAddress(string sFullRecipient)
        {
            // Cleared first so GetException reflects only the most recent call on this instance.
            this.m_exception = null;
            if (string.IsNullOrEmpty(sFullRecipient))
            {
                return string.Empty;
            }
            try
            {
                char ch;
                string input = "";
                char previousChar = ' ';
                int index = 0;
                bool invalid = false;
                bool complete = false;
                // savedState remembers which state to return to when a quoted string closes.
                EXTRACT_STATE state = EXTRACT_STATE.ES_POSSIBLEEMAILADDRESS;
                EXTRACT_STATE savedState = EXTRACT_STATE.ES_POSSIBLEEMAILADDRESS;
                bool lastWasDot = false;
                // hasSpace marks text outside brackets that cannot be a bare address and forces an
                // empty result unless a later '<' clears it; hasAt tracks the single '@' allowed
                // outside quotes.
                bool hasSpace = false;
                bool hasAt = false;
                string allowedCharacters = "!#$%&'*+-/=?^_`{|}~.";
                for (; (index < sFullRecipient.Length) && !complete && !invalid; index++)
                {
                    ch = sFullRecipient[index];
                    switch (ch)
                    {
                        case '"':
                            // A second quote closes the quoted string; one opening after an '@'
                            // outside quotes is rejected. The quote itself is buffered, and a
                            // following '<' discards it with the display name.
                            if (state == EXTRACT_STATE.ES_QUOTEDSTRING)
                            {
                                state = savedState;
                            }
                            else if (hasAt)
                            {
                                invalid = true;
                            }
                            else
                            {
                                savedState = state;
                                state = EXTRACT_STATE.ES_QUOTEDSTRING;
                            }
                            input = input + ch;
                            break;

                        case '<':
                            switch (state)
                            {
                                case EXTRACT_STATE.ES_POSSIBLEEMAILADDRESS:
                                    input = "";
                                    hasSpace = false;
                                    hasAt = false;
                                    state = EXTRACT_STATE.ES_EMAILADDRESS;
                                    break;
                                case EXTRACT_STATE.ES_EMAILADDRESS:
                                    invalid = true;
                                    break;
                                case EXTRACT_STATE.ES_QUOTEDSTRING:
                                    input = input + ch;
                                    break;
                            }
                            break;

                        case '>':
                            switch (state)
                            {
                                case EXTRACT_STATE.ES_POSSIBLEEMAILADDRESS:
                                    invalid = true;
                                    break;
                                case EXTRACT_STATE.ES_EMAILADDRESS:
                                    invalid = false;
                                    // The loop stops here, so '>' is not buffered and anything
                                    // after it is ignored.
                                    complete = true;
                                    break;
                                case EXTRACT_STATE.ES_QUOTEDSTRING:
                                    input = input + ch;
                                    break;
                            }
                            break;

                        case '@':
                            if ((state == EXTRACT_STATE.ES_POSSIBLEEMAILADDRESS) || (state == EXTRACT_STATE.ES_EMAILADDRESS))
                            {
                                if (hasAt)
                                {
                                    invalid = true;
                                }
                                else
                                {
                                    hasAt = true;
                                }
                            }
                            input = input + ch;
                            break;

                        case '.':
                            if ((((state != EXTRACT_STATE.ES_QUOTEDSTRING) && (previousChar == '.')) || ((state != EXTRACT_STATE.ES_QUOTEDSTRING) && (previousChar == '@'))) || ((index == 0) || (index == (sFullRecipient.Length - 1))))
                            {
                                invalid = true;
                            }
                            else
                            {
                                input = input + ch;
                            }
                            break;

                        case ' ':
                            switch (state)
                            {
                                case EXTRACT_STATE.ES_QUOTEDSTRING:
                                    input = input + ch;
                                    break;
                                case EXTRACT_STATE.ES_POSSIBLEEMAILADDRESS:
                                    input = input + ch;
                                    hasSpace = true;
                                    break;
                                case EXTRACT_STATE.ES_EMAILADDRESS:
                                    // Spaces are not allowed between the angle brackets.
                                    invalid = true;
                                    break;
                            }
                            break;

                        default:
                            if (state == EXTRACT_STATE.ES_QUOTEDSTRING)
                            {
                                input = input + ch;
                            }
                            else if (((ch >= 'a') && (ch <= 'z')) || ((ch >= 'A') && (ch <= 'Z')) || ((ch >= '0') && (ch <= '9')))
                            {
                                input = input + ch;
                                lastWasDot = false;
                            }
                            else if (allowedCharacters.IndexOf(ch) != -1)
                            {
                                input = input + ch;
                                if (ch == '.')
                                {
                                    if (!lastWasDot)
                                    {
                                        lastWasDot = true;
                                    }
                                    else
                                    {
                                        invalid = true;
                                    }
                                }
                                else
                                {
                                    lastWasDot = false;
                                }
                            }
                            else if (state == EXTRACT_STATE.ES_POSSIBLEEMAILADDRESS)
                            {
                                hasSpace = true;
                            }
                            else
                            {
                                invalid = true;
                            }
                            break;
                    }
                    previousChar = ch;
                }
                if (invalid || hasSpace || !hasAt || (state == EXTRACT_STATE.ES_QUOTEDSTRING))
                {
                    input = string.Empty;
                }
                return input;
            }
            catch (Exception exception)
            {
                // Failures are reported through GetException rather than thrown to the caller.
                this.m_exception = exception;
                return string.Empty;
            }
        }

        // Nested Types
        private enum EXTRACT_STATE
        {
            /// <summary>
            /// Outside angle brackets, where the text may be the address itself or a display name.
            /// </summary>
            ES_POSSIBLEEMAILADDRESS,
            ES_EMAILADDRESS,
            /// <summary>
            /// Inside double quotes, where '&lt;', '&gt;', spaces and other characters are copied
            /// as they are.
            /// </summary>
            ES_QUOTEDSTRING
        }
    }
}
