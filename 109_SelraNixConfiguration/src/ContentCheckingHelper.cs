/*
 * Supports the content-checking condition pages. ProcessConditionUpdate removes the grid's
 * selected condition from the page's list and, for a saved rule, also asks the remoting helper to
 * delete it, splitting a merged condition into its parts first. PopulateBodyConditions folds flat
 * 'text~div~operand' entries into grouped KeywordFilteringBody items whose operands are joined
 * with ';', which is the form ProcessConditionUpdate later splits. The 'rule' query parameter
 * chooses the path: 'new' marks an unsaved rule, and any other value supplies the parent ID from
 * its first '{' on.
 */
using MailEssentials.StringsProvider;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Collections;
using Telerik.Web.UI;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class ContentCheckingHelper
    {
        /// <summary>
        /// Boundaries of the operand bands tested in PopulateBodyConditions; each case is chosen by
        /// which half-open range an operand falls in.
        /// </summary>
        private const uint Operand1 = 0x1000000;
        private const uint Operand2 = 0x2000000;
        private const uint Operand10 = 0x10000000;
        private const uint Operand11 = 0x11000000;
        private const uint Operand12 = 0x12000000;
        private const uint Operand20 = 0x20000000;
        private const uint Operand40 = 0x40000000;
        private const uint Operand41 = 0x41000000;
        private const uint Operand50 = 0x50000000;
        private const uint Operand51 = 0x51000000;
        private const string ParamRule = "rule";

        /// <summary>
        /// Returns true when the removal counts as handled. toSave is set only on the 'new' path,
        /// where the change lives in pageList alone.
        /// </summary>
        public static bool ProcessConditionUpdate(HttpRequest request, RadGrid radGrid, List<KeywordFilteringBody> pageList, bool isSubjectList, 
            Func<string, string, List<ContCheckSubBodyObj>> parseMethod, ref bool toSave)
        {
            CheckNull(request, "request");
            CheckNull(radGrid, "radGrid");
            CheckNull(pageList, "pageList");
            CheckNull(parseMethod, "parseMethod");

            bool isHandled = false;
            string queryString = request.QueryString[ParamRule];
            if (!string.IsNullOrWhiteSpace(queryString) && queryString.Equals("new", StringComparison.OrdinalIgnoreCase))
            {
                bool isGridEmpty = true;
                if (isSubjectList)
                {
                    // For a subject list the 'new' path proceeds only when a grid row is selected;
                    // other lists proceed regardless.
                    isGridEmpty = radGrid.SelectedItems.Count > 0;
                }

                if (isGridEmpty)
                {
                    string Word = GetGridValue("Word", radGrid);
                    string Operand = GetGridValue("Operand", radGrid);
                    // Finds the first entry whose Word and Operand both equal the selected row's
                    // values, ignoring case; with no match nothing is removed, but the call still
                    // reports handled.
                    int index = pageList.FindIndex((KeywordFilteringBody filterBody) =>
                    {
                        return filterBody.Word.Equals(Word, StringComparison.OrdinalIgnoreCase) & filterBody.Operand.Equals(Operand, StringComparison.OrdinalIgnoreCase);
                    });

                    if (index >= 0)
                    {
                        pageList.RemoveAt(index);
                    }

                    toSave = true;
                    isHandled = true;
                }
            }
            else
            {
                MasterClass.LogDebug("BTN_ConditionREMOVE_Click");

                try
                {
                    // FindIndex yields at most one match, so this list holds zero or one entry.
                    List<KeywordFilteringBody> toRemoveList = new List<KeywordFilteringBody>();
                    string Word = GetGridValue("Word", radGrid);
                    string Operand = GetGridValue("Operand", radGrid);
                    int index = pageList.FindIndex((KeywordFilteringBody filterBody) =>
                    {
                        return filterBody.Word.Equals(Word, StringComparison.OrdinalIgnoreCase) & filterBody.Operand.Equals(Operand, StringComparison.OrdinalIgnoreCase);
                    });

                    if (index >= 0)
                    {
                        toRemoveList.Add(pageList[index]);
                    }

                    if (toRemoveList.Count > 0)
                    {
                        MasterClass.LogDebug("Marked for Delete: " + toRemoveList.Count);
                        List<ContCheckSubBodyObj> theListToPasFOrDelete = new List<ContCheckSubBodyObj>();

                        //Get parentId of condition
                        string parentId = GetParentId(request);

                        foreach (KeywordFilteringBody bodyFilter in toRemoveList)
                        {
                            pageList.Remove(bodyFilter);
                            // In this branch the parameter is not 'new', so this test only
                            // separates a saved rule from a missing or blank parameter. A missing
                            // or blank parameter is removed locally and reported handled without a
                            // remote call.
                            if (!string.IsNullOrWhiteSpace(queryString) && !queryString.Equals("new", StringComparison.OrdinalIgnoreCase))
                            {
                                // A ';' after the first character marks a merged condition; one at
                                // position 0 is treated as a single condition.
                                if (bodyFilter.Operand.IndexOf(';') > 0)
                                {
                                    MasterClass.LogDebug("Merged Condition Splitting");
                                    //merged condition
                                    string[] mergedOperand = bodyFilter.Operand.Split(';');
                                    // The i-th parsed sub-condition is paired with the i-th
                                    // operand, so operands '536870912;0' pair with the first two
                                    // parsed words. If parseMethod returns more items than there
                                    // are operands, the index throws and the catch below returns
                                    // false.
                                    List<ContCheckSubBodyObj> theSplittedList = parseMethod(bodyFilter.Word, parentId);
                                    //parse merged condition and delete all of them
                                    for (int i = 0; i < theSplittedList.Count; i++)
                                    {
                                        MasterClass.LogDebug(string.Format("Word: {0} Operand: {1}", theSplittedList[i].Word, mergedOperand[i]));
                                        theListToPasFOrDelete.Add(new ContCheckSubBodyObj(parentId, theSplittedList[i].Word, mergedOperand[i]));
                                    }
                                }
                                else
                                {
                                    MasterClass.LogDebug("Single Condition");
                                    MasterClass.LogDebug(string.Format("Word: {0} Operand: {1}", bodyFilter.Word, bodyFilter.Operand));
                                    //single condition, but needs to be deleted according to condition List
                                    theListToPasFOrDelete.Add(new ContCheckSubBodyObj(parentId, bodyFilter.Word, bodyFilter.Operand));
                                }
                            }
                        }

                        //Delete the other condition in case of merged condition
                        if (!string.IsNullOrWhiteSpace(queryString) && !queryString.Equals("new", StringComparison.OrdinalIgnoreCase))
                        {
                            // ErrorHandled and None count as handled; any other result is logged
                            // and false is returned, although the entry has already left pageList.
                            UpdateResults updateResults = GetResults(isSubjectList, theListToPasFOrDelete);

                            if (updateResults == UpdateResults.ErrorHandled || updateResults == UpdateResults.None)
                            {
                                isHandled = true;
                            }
                            else
                            {
                                MasterClass.LogDebug(string.Format("Unsupported results - {0}", updateResults));
                            }
                        }
                        else
                        {
                            isHandled = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    string listType = isSubjectList ? "Subject" : "BlockList";
                    MasterClass.LogDebug(string.Format($"Error: {listType} Update Remove: ") + ex);
                }
            }

            return isHandled;
        }

        /// <summary>
        /// An operand in [Operand20, Operand40) opens a group without a prefix. Inside a group, [0,
        /// Operand1) adds OR, [Operand1, Operand2) AND, [Operand40, Operand41) OR NOT and
        /// [Operand41, Operand50) AND NOT, and the group stays open. [Operand10, Operand11) adds
        /// OR, [Operand11, Operand12) AND, [Operand50, Operand51) OR NOT and from Operand51 up AND
        /// NOT, and these bands close the group. With no group open, each entry becomes its own
        /// item, prefixed only if it falls in a closing band.
        /// </summary>
        public static void PopulateBodyConditions(IList<KeywordFilteringBody> bodyconditions, IList<string> bodyList)
        {
            CheckNull(bodyconditions, "bodyconditions");
            CheckNull(bodyList, "bodyList");
            bool bodyCondition = false;

            string orReturnstr = string.Empty;
            string orValues = string.Empty;

            for (int i = 0; i < bodyList.Count; i++)
            {
                string[] seprateValues = bodyList[i].Split(new string[] { "~div~" }, StringSplitOptions.None);

                // Fewer than two parts throws InvalidOperationException; parts after the second
                // are ignored.
                if (seprateValues.Length < 2)
                {
                    throw new InvalidOperationException($"List contains invalid data {bodyList[i]}");
                }

                string value = seprateValues[0];
                // int.Parse throws on non-numeric text or values above int.MaxValue. Against the
                // uint constants the int is widened, so a negative operand matches no band.
                int operand = int.Parse(seprateValues[1]);

                orValues += operand.ToString();
                if (operand >= Operand20 && operand < Operand40)
                {
                    bodyCondition = true;
                }
                else
                {
                    if (operand >= Operand1 && operand < Operand2 && bodyCondition)
                    {
                        value = " AND " + value;
                    }

                    if (operand >= 0 && operand < Operand1 && bodyCondition)
                    {
                        value = " OR " + value;
                    }

                    if (operand >= Operand40 && operand < Operand41 && bodyCondition)
                    {
                        value = " OR NOT " + value;
                    }

                    if (operand >= Operand41 && operand < Operand50 && bodyCondition)
                    {
                        value = " AND NOT " + value;
                    }

                    if (operand >= Operand11 && operand < Operand12)
                    {
                        value = " AND " + value;
                        bodyCondition = false;
                    }

                    if (operand >= Operand10 && operand < Operand11)
                    {
                        value = " OR " + value;
                        bodyCondition = false;
                    }

                    if (operand >= Operand50 && operand < Operand51)
                    {
                        value = " OR NOT " + value;
                        bodyCondition = false;
                    }

                    if (operand >= Operand51)
                    {
                        value = " AND NOT " + value;
                        bodyCondition = false;
                    }
                }

                orReturnstr += value;

                // Example: 'w1~div~536870912', 'w2~div~0' and 'w3~div~268435456' yield one item
                // with text 'w1 OR w2 OR w3' and operands '536870912;0;268435456'. A group still
                // open after the last entry is never added.
                if (!bodyCondition)
                {
                    bodyconditions.Add(new KeywordFilteringBody(orReturnstr, orValues));
                    orReturnstr = string.Empty;
                    orValues = string.Empty;
                }
                else
                {
                    orValues += ";";
                }
            }
        }

        /// <summary>
        /// Sends the collected sub-conditions to the subject-list or body-list delete call of the
        /// remoting helper.
        /// </summary>
        private static UpdateResults GetResults(bool isSubjectList, List<ContCheckSubBodyObj> theListToPasFOrDelete)
        {
            IRemotingHelper RH = MasterClass.GetRemotingHelperInstance();

            UpdateResults updateResults;
            if (isSubjectList)
            {
                updateResults = RH.DeleteContentCheckSubjectList(theListToPasFOrDelete);
            }
            else
            {
                updateResults = RH.DeleteContentCheckBodyList(theListToPasFOrDelete);
            }

            return updateResults;
        }

        /// <summary>
        /// Reads a data-key value of the selected row from SelectedValues; for a key absent from it
        /// the Hashtable indexer returns null and ToString throws NullReferenceException.
        /// </summary>
        private static string GetGridValue(string key, RadGrid radGrid)
        {
            return ((Hashtable)radGrid.SelectedValues)[key].ToString();
        }

        /// <summary>
        /// Returns the 'rule' parameter from its first '{' to the end, so 'x{12}' gives '{12}'; a
        /// missing parameter or one without '{' gives an empty string.
        /// </summary>
        private static string GetParentId(HttpRequest request)
        {
            string qs = request.QueryString[ParamRule];
            int start = qs == null ? -1 : qs.IndexOf('{');
            return start < 0 ? string.Empty : qs.Substring(start);
        }

        private static void CheckNull(object data, string paramName)
        {
            if (data == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }
    }
}
