/*
 * Extension and helper methods that read, write and log entries in an Item's property table, keyed
 * by ItemSchema names. Typed reads convert stored values with Convert.ChangeType, and enum targets
 * go through their underlying integral type. The antispam-action and scan-result readers throw
 * when their key is absent, while the Try variants and the quarantine check return false instead.
 * Writers set one key directly or several through AddProps. The two envelope builders check their
 * arguments, supply a placeholder message id when none is given, and store the same mail data
 * under two different key sets with different shapes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MEC
{
    public static class ItemHelpers
    {
        public static T GetValue<T>(this Item item, string propertyName, T defaultValue = default)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // The name is trimmed before the test, so whitespace-only names are rejected as well
            // as empty ones.
            if (string.IsNullOrEmpty(propertyName.Trim()))
            {
                throw new ArgumentOutOfRangeException(nameof(propertyName));
            }

            var propertyValue = item.Properties[propertyName];
            // A Hashtable returns null both for a missing key and for a key stored as null, so
            // both cases yield defaultValue.
            if (propertyValue == null)
            {
                return defaultValue;
            }
            else if (typeof(T).IsEnum) //add support for enum types
            {
                // For an enum T the value is converted to the enum's underlying type and then
                // cast; e.g. a stored string "2" with an int-backed enum becomes int 2, then T. A
                // value ChangeType cannot convert throws, and the exception reaches the caller.
                var convertToType = Enum.GetUnderlyingType(typeof(T));
                return (T)Convert.ChangeType(propertyValue, convertToType);
            }

            return (T)Convert.ChangeType(propertyValue, typeof(T));
        }

        /// <summary>
        /// Not an extension method, so it is called as ItemHelpers.TryGetValue(item, ...).
        /// </summary>
        public static bool TryGetValue<T>(Item item, string propertyName, out T value)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (string.IsNullOrEmpty(propertyName.Trim()))
            {
                throw new ArgumentOutOfRangeException(nameof(propertyName));
            }

            // The out parameter must be set before any return; every false result leaves it at
            // default.
            value = default;

            var propertyValue = item.Properties[propertyName];

            if (propertyValue == null)
            {
                return false;
            }
            else if (propertyValue is T && typeof(T).IsEnum) //add support for enum types
            {
                // Reached only when the stored value already is a T; it is converted to the
                // underlying type before being cast back.
                var convertToType = Enum.GetUnderlyingType(typeof(T));
                value = (T)Convert.ChangeType(propertyValue, convertToType);
                return true;
            }

            try
            {
                // Enum values not stored as T also go through the underlying type; any conversion
                // failure is caught and reported as false rather than thrown.
                value = (T)Convert.ChangeType(propertyValue, typeof(T).IsEnum ? Enum.GetUnderlyingType(typeof(T)) : typeof(T));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes every property to Trace under logCategory, framed by header and footer lines.
        /// </summary>
        public static void DumpItemData(this Item item, string logCategory)
        {
            //Dump current item's properties
            Trace.WriteLine("=====Listing all item properties=====", logCategory);

            var enumerator = item.Properties.GetEnumerator();
            while (enumerator.MoveNext())
            {
                Trace.WriteLine($"key: {enumerator.Key} ", logCategory);

                // Interpolating an array prints only its type name, so the element count is
                // appended, and for 2-D arrays the bounds of both dimensions too.
                if (enumerator.Value is string[] vector)
                {
                    Trace.WriteLine($"value: [{enumerator.Value}][count: {vector.Length}]", logCategory);
                }
                else if (enumerator.Value is string[,] multidim)
                {
                    // E.g. a 2x3 array prints count 6, then bounds 0, 1 for the first dimension
                    // and 0, 2 for the second.
                    Trace.WriteLine($"value: [{enumerator.Value}][count: {multidim.Length}, {multidim.GetLowerBound(0)}, {multidim.GetUpperBound(0)}, {multidim.GetLowerBound(1)}, {multidim.GetUpperBound(1)}]", logCategory);
                }
                else
                {
                    Trace.WriteLine($"value: [{enumerator.Value}]", logCategory);
                }
            }
            Trace.WriteLine("=====End of Listing all item properties=====", logCategory);
        }

        /// <summary>
        /// Keys already present are overwritten; keys not in props are left unchanged.
        /// </summary>
        public static void AddProps(this Item item, IDictionary<string, object> props)
        {
            foreach (var v in props)
            {
                item.Properties[v.Key] = v.Value;
            }
        }

        /// <summary>
        /// Overwrites any existing value under the same name.
        /// </summary>
        public static void AddProp(this Item item, string name, object value) => item.Properties[name] = value;

        /// <summary>
        /// Stores a boxed int, the form GetAntispamAction and TryGetAntispamAction unbox.
        /// </summary>
        public static void SetAntispamAction(this Item item, int actionId) => item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION] = actionId;

        public static int GetAntispamAction(this Item item)
        {
            if (!item.Properties.ContainsKey(ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION))
            {
                throw new InvalidOperationException($"{nameof(ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION)} not found");
            }

            // The value is unboxed directly, so it must be a boxed int; any other type throws
            // InvalidCastException.
            return (int)item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION];
        }

        public static ItemScanResult GetItemScanResult(this Item item)
        {
            if (!item.Properties.ContainsKey(ItemSchema.PROPID_ItemScanResult))
            {
                throw new InvalidOperationException($"{nameof(ItemSchema.PROPID_ItemScanResult)} not found.");
            }

            // The value is parsed from its string form, so ints, longs and numeric strings all
            // work; e.g. "3" parses to 3 and is then cast to ItemScanResult.
            if (!long.TryParse(item.Properties[ItemSchema.PROPID_ItemScanResult].ToString(), out var itemScanResult))
            {
                throw new InvalidOperationException($"Failed to parse {nameof(ItemSchema.PROPID_ItemScanResult)} value.");
            }

            return (ItemScanResult)itemScanResult;
        }

        public static bool IsFailedScan(this Item item)
        {
            // GetItemScanResult throws when the key is missing or unparsable, so this method
            // throws in those cases too.
            ItemScanResult itemScanResult = item.GetItemScanResult();

            return itemScanResult == ItemScanResult.SCAN_RESULT_CRITICAL || itemScanResult == ItemScanResult.SCAN_RESULT_FAILED;
        }

        public static bool IsMs365PassThroughQuarantine(this Item item)
        {
            // Any failure, including a null item, a missing key or an unconvertible value, yields
            // false instead of an exception.
            try
            {
                if (item?.Properties == null)
                    return false;

                if (!item.Properties.ContainsKey(ItemSchema.PROPID_ItemPassThroughQuarantine))
                    return false;

                var itemPassThroughQuarantine = item.Properties[ItemSchema.PROPID_ItemPassThroughQuarantine];
                if (itemPassThroughQuarantine == null)
                    return false;

                // This should be either bool or a mime header string value
                if (itemPassThroughQuarantine is bool mime)
                    return mime;

                // Strings such as "True" or "false" are read here; anything else goes to the
                // numeric test, e.g. "1" gives true, "0" false, and non-numeric text throws and is
                // caught as false.
                if (bool.TryParse(itemPassThroughQuarantine.ToString(), out bool isMs365PassthroughQuarantine))
                    return isMs365PassthroughQuarantine;

                return Convert.ToInt32(itemPassThroughQuarantine) != 0;
            }
            catch
            {
                return false;
            }
        }

        public static bool TryGetAntispamAction(this Item item, out int actionId)
        {
            // Unlike GetAntispamAction, an absent key returns false with 0 instead of throwing; a
            // present value that is not an int still throws on the unbox.
            if (!item.Properties.ContainsKey(ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION))
            {
                actionId = 0;
                return false;//not set yet
            }

            actionId = (int)item.Properties[ItemSchema.MES_ACTIONS_PROP_CURRENT_ACTION];
            return true;
        }

        public static void SetAntispamBlockDetails(this Item item, int moduleId, string moduleName, string blockReport)
        {
            // Writes three separate keys through AddProp, each overwriting any earlier value.
            item.AddProp(ItemSchema.MES_ACTIONS_PROP_ACTIONING_MODULE_ID, moduleId);
            item.AddProp(ItemSchema.MES_ACTIONS_PROP_ACTIONING_MODULE_NAME, moduleName);
            item.AddProp(ItemSchema.MES_ACTIONS_PROP_MAIL_BLOCK_REPORT, blockReport);
        }

        public static void SetRawDataFileName(this Item item, string filename) => item.Properties[ItemSchema.PROPID_ItemRawDataFile] = filename;

        public static void AddAntispamSmtpEnvelop(this Item item, string sender, string[] recipients, string subject, string messageId = null)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            if (recipients == null)
            {
                throw new ArgumentNullException(nameof(recipients));
            }
            if (subject == null)
            {
                throw new ArgumentNullException(nameof(subject));
            }
            //create a true variable with the given number of recepients
            var recipientArray = new string[2, recipients.Length];
            // Builds a two-row table with one column per recipient: row 0 holds the address type
            // "SMTP" and row 1 the address; e.g. two recipients give a 2x2 array.
            for (var idx = 0; idx < recipients.Length; idx++)
            {
                recipientArray[0, idx] = "SMTP";
                recipientArray[1, idx] = recipients[idx];
            }

            if (string.IsNullOrEmpty(messageId))
            {
                // A null or empty messageId is replaced by a fixed placeholder id.
                messageId = "<TESTMSG0000000000000000ae@mailhost.test-lab.example>";
            }

            // The sender is stored as a one-element array and the recipients as the 2-D table
            // built above.
            item.AddProps(
                new Dictionary<string, object>
                    {
                        { ItemSchema.MES_ACTIONS_PROP_MAIL_MESSAGE_ID, messageId },
                        { ItemSchema.MES_ACTIONS_PROP_MAIL_SUBJECT, subject },
                        { ItemSchema.MES_ACTIONS_PROP_MAIL_RECIPIENT_LIST, recipientArray },
                        { ItemSchema.MES_ACTIONS_PROP_MAIL_SENDER, new[] { sender } }
                    }
                );
        }

        /// <summary>
        /// Tell the pipeline if the global action should take place, and what is the action value(to set as current action if global).
        /// </summary>
        /// <param name="item"></param>
        /// <param name="executeGlobalAction"></param>
        /// <param name="globalActionId"></param>
        public static void SetAntispamGlobalActioning(this Item item, bool executeGlobalAction, int globalActionId) => item.AddProps(
                new Dictionary<string, object>
                    {
                        { ItemSchema.MES_ACTIONS_PROP_TRIGGER_GLOBAL_ACTION, executeGlobalAction },
                        { ItemSchema.MES_ACTIONS_PROP_GLOBAL_ACTION, globalActionId }
                    });

        /// <summary>
        /// Unlike AddAntispamSmtpEnvelop, this writes the PROPID_ keys and uses flat shapes: each
        /// recipient r becomes the string "SMTP:r" in a one-dimensional array, and the sender is a
        /// plain string.
        /// </summary>
        public static void AddEmailsecuritySmtpEnvelop(this Item item, string sender, string[] recipients, string subject, string messageId = null)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            if (recipients == null)
            {
                throw new ArgumentNullException(nameof(recipients));
            }
            if (subject == null)
            {
                throw new ArgumentNullException(nameof(subject));
            }

            if (string.IsNullOrEmpty(messageId))
            {
                // The same fixed placeholder id is used when messageId is null or empty.
                messageId = "<TESTMSG0000000000000000ae@mailhost.test-lab.example>";
            }

            item.AddProps(new Dictionary<string, object>
                {
                    { ItemSchema.PROPID_ItemMessageId, messageId },
                    { ItemSchema.PROPID_ItemSubject, subject },
                    { ItemSchema.PROPID_ItemAddrTo, recipients.Select(x => $"SMTP:{x}").ToArray() },
                    { ItemSchema.PROPID_ItemSenderEmailAddress, sender }
                }
                );
        }
    }
}
