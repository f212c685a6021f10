/*
 * Base for ASP.NET pages that show rules in a Telerik RadGrid backed by a DataTable with enabled,
 * rule, status, priority and up/down image columns. Derived pages supply the table, how it is
 * stored between requests, how it is bound to the grid, and the per-rule database saves; this
 * class edits rows in response to grid actions. Ajax arguments are sent by prefix to handlers that
 * move a row up or down (exchanging priorities with its neighbour) or set its enabled flag, and
 * ProcessItemStatus applies one status to every ticked grid row. Each edit replaces a row with a
 * fresh copy rather than changing it in place, then stores or rebinds the table.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelraNix.Configuration.Utilities;
using Telerik.Web.UI;

namespace SelraNix.Configuration.Common
{
    /// <summary>
    /// Abstract page with list of rules with enable/disable status
    /// </summary>
    public abstract class ListPageBase : Page
    {
        protected string _enabled = "Enabled";
        protected string _disabled = "Disabled";

        // column name constants to bind
        protected String _rule = "Rule";
        protected String _status = "Status";
        protected String _priority = "Priority";

        /// <summary>
        /// Starts as the shared RulesTableSchema.Default; ProcessItemStatus uses it to find the
        /// columns when it replaces rows.
        /// </summary>
        private RulesTableSchema _schema = RulesTableSchema.Default;

        /// <summary>
        /// Grid whose Items ProcessItemStatus walks; grid items are matched to DataTable rows by
        /// position.
        /// </summary>
        protected abstract RadGrid RulesGrid { get; }


        /// <summary>
        /// Assigning null keeps the current schema, so the getter never returns null.
        /// </summary>
        public RulesTableSchema Schema
        {
            get
            {
                return _schema;
            }
            set
            {
                _schema = value ?? _schema;
            }
        }

        /// <summary>
        /// Each grid item whose chkIsEnabled box is ticked has its table row at the same position i
        /// replaced in place by a copy carrying the new status, and SaveRuleAction receives that
        /// row's rule name. Unticked items, or items without the box, only advance i. The whole
        /// table is stored and rebound once at the end. For example, with items 0 and 2 ticked,
        /// rows 0 and 2 get the status and the action runs twice.
        /// </summary>
        protected virtual void ProcessItemStatus(String status, Action<string> SaveRuleAction)
        {
            int i = 0;
            DataTable dataTable = GetDataTable();
            foreach (GridDataItem item in RulesGrid.Items)
            {
                var checkBox = FindControl(item, "chkIsEnabled") as CheckBox;
                if (checkBox == null || !checkBox.Checked)
                {
                    i++;
                    continue;
                }

                // WithSchema throws ArgumentException if the table lacks any schema column; the
                // copy goes back in at index i, so later items still line up with their rows.
                var replacedRow = dataTable.WithSchema(Schema).ReplaceRow(i, status);
                System.Diagnostics.Trace.WriteLine(string.Format("rule - {0}", replacedRow[_rule]), "ConfigurationUI");

                SaveRuleAction(replacedRow[_rule].ToString());

                i++;
            }

            StoreDataTable(dataTable);
            Rebind(dataTable);
        }

        /// <summary>
        /// Sets IsEnabled on every table row to the header box state and keeps that state in
        /// ViewState under TopCheckBox for later requests.
        /// </summary>
        protected virtual void ToggleSelectAll(CheckBox headerCheckBox)
        {
            if (headerCheckBox == null)
                throw new ArgumentNullException("headerCheckBox");

            ViewState["TopCheckBox"] = headerCheckBox.Checked;

            DataTable dataTable = GetDataTable();
            foreach (DataRow item in dataTable.Rows)
            {
                item["IsEnabled"] = headerCheckBox.Checked;
            }

            Rebind(dataTable);
        }

        /// <summary>
        /// Handlers here fetch the table with GetDataTable, edit it, then pass it to StoreDataTable
        /// and/or Rebind; the Save methods receive a rule name or id for persisting one rule's
        /// change.
        /// </summary>
        protected abstract DataTable GetDataTable();
        protected abstract void SaveEnableRuleToDB(string id);
        protected abstract void SaveDisableRuleToDB(string id);
        protected abstract void StoreDataTable(DataTable dataTable);
        protected abstract void Rebind(DataTable dataTable);
        protected abstract void SaveMoveDownToDB(string rule);

        protected abstract void SaveMoveUpToDB(string rule);

        // rule navigation
        protected virtual Control FindControl(Control control, string controlName)
        {
            CheckArgumentForNull(control, "control");

            // Control.FindControl searches only the current naming container, so on a miss each
            // child is searched recursively, depth-first; the first match wins and null means none
            // was found.
            Control c = control.FindControl(controlName);
            if (c == null)
            {
                foreach (Control c1 in control.Controls)
                {
                    c = FindControl(c1, controlName);
                    if (c != null)
                        break;
                }
            }

            return c;
        }

        // rule navigation
        protected virtual Control FindCheckBox(Control parentControl)
        {
            CheckArgumentForNull(parentControl, "parentControl");

            // Only the exact CheckBox type matches, since subclasses fail the GetType test, and
            // the row's chkIsEnabled box is skipped; the control itself is tested before its
            // children, depth-first.
            if (parentControl.GetType() == typeof(CheckBox) && parentControl.ID != "chkIsEnabled")
                return parentControl;

            foreach (Control c1 in parentControl.Controls)
            {
                parentControl = FindCheckBox(c1);
                if (parentControl != null)
                {
                    return parentControl;
                }
            }

            return null;
        }

        protected void CheckArgumentForNull(object argument, string argumentName)
        {
            if (argument == null)
                throw new ArgumentNullException(argumentName);
        }

        /// <summary>
        /// Unlike int.TryParse, a non-numeric string raises InvalidOperationException naming it;
        /// MoveUp and MoveDown catch and trace such errors.
        /// </summary>
        private int TryParseInt(string str)
        {
            int result;
            if (int.TryParse(str, out result))
                return result;

            throw new InvalidOperationException(string.Format("Int value was expected in {0}", str));
        }

        /// <summary>
        /// Sends the argument on by prefix. MoveUpN and MoveDownN reorder a row and are ignored
        /// unless multiPageEnabled. CheckItem_true_N and CheckItem_false_N set a row's flag, and
        /// any other argument does nothing. Because prefixes are compared with Substring, an
        /// argument shorter than a compared length throws.
        /// </summary>
        protected void HandleAjaxRequest(bool multiPageEnabled, string argument)
        {
            System.Diagnostics.Trace.WriteLine("radAjaxManager_AjaxRequest", "ConfigurationUI");

            CheckArgumentForNull(argument, "argument");

            if (argument.Substring(0, 6) == "MoveUp")
            {
                if (!multiPageEnabled)
                    return;

                MoveUp(argument);
            }
            else if (argument.Substring(0, 8) == "MoveDown")
            {
                if (!multiPageEnabled)
                    return;

                MoveDown(argument);
            }
            else if (argument.Substring(0, 9) == "CheckItem")
            {
                CheckItem(argument);
            }
        }

        /// <summary>
        /// Characters 10 to 13 decide the flag, and the numeric tail N maps to row N/2 - 1 (integer
        /// division), so CheckItem_true_6 enables row 2. That row is replaced at the same index by
        /// a copy with the new IsEnabled value, and the table is stored.
        /// </summary>
        private void CheckItem(string argument)
        {
            bool _check = false;
            if (argument.Substring(10, 4) == "true")
            {
                _check = true;
            }

            int _index = (_check) ? TryParseInt(argument.Replace("CheckItem_true_", string.Empty)) : TryParseInt(argument.Replace("CheckItem_false_", string.Empty));
            int rowindex = _index / 2 - 1;
            DataTable _dt = GetDataTable();
            var er1 = _dt.Rows[rowindex];
            var nr1 = _dt.NewRow();
            nr1["IsEnabled"] = _check;
            nr1[_rule] = er1[_rule];
            nr1[_status] = er1[_status];
            nr1[_priority] = er1[_priority];
            nr1["UpImg"] = er1["UpImg"];
            nr1["DownImg"] = er1["DownImg"];
            _dt.Rows.RemoveAt(rowindex);
            _dt.Rows.InsertAt(nr1, rowindex);

            StoreDataTable(_dt);
        }

        /// <summary>
        /// Swaps row N/2 - 1 with the row below it: the moved row's priority rises by one and the
        /// neighbour's falls by one. The last row is not moved, but the table is still rebound. Any
        /// failure is traced, and a freshly fetched table is rebound.
        /// </summary>
        private void MoveDown(string argument)
        {
            try
            {
                int _index = TryParseInt(argument.Replace("MoveDown", string.Empty));
                int rowindex = _index / 2 - 1;

                DataTable _dt = GetDataTable();
                if (rowindex < (_dt.Rows.Count - 1))
                {
                    var er1 = _dt.Rows[rowindex];
                    int _er = Convert.ToInt32(er1[_priority]);
                    var er2 = _dt.Rows[(rowindex + 1)];
                    int _er1 = Convert.ToInt32(er2[_priority]);

                    // For example, with A(p3) at 1 and B(p4) at 2, A' (p4) is inserted after B,
                    // then B' (p3) replaces B at index 1, leaving B', A'.
                    var nr2 = CreateNewRow(_dt, er1, _er + 1);
                    _dt.Rows.RemoveAt(rowindex);
                    _dt.Rows.InsertAt(nr2, (rowindex + 1));

                    var nr3 = CreateNewRow(_dt, er2, _er1 - 1);
                    _dt.Rows.RemoveAt(rowindex);
                    _dt.Rows.InsertAt(nr3, rowindex);

                    // Only the moved rule's name is passed to SaveMoveDownToDB.
                    var _rule = nr2[this._rule].ToString();
                    this.SaveMoveDownToDB(_rule);
                    StoreDataTable(_dt);
                }

                this.Rebind(_dt);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: radAjaxManager_AjaxRequest - Move down - {0}", ex.ToString()), "ConfigurationUI");
                Rebind(GetDataTable());
            }
        }

        /// <summary>
        /// Mirrors MoveDown: row N/2 - 1 swaps with the row above it, and row 0 stays in place. The
        /// moved row's priority falls by one and the neighbour's rises by one. Failures are traced,
        /// and a freshly fetched table is rebound.
        /// </summary>
        private void MoveUp(string argument)
        {
            System.Diagnostics.Trace.WriteLine("radAjaxManager_AjaxRequest - MoveUp", "ConfigurationUI");
            try
            {
                int _index = TryParseInt(argument.Replace("MoveUp", string.Empty));
                int rowindex = _index / 2 - 1;

                DataTable _dt = GetDataTable();
                if (rowindex > 0)
                {

                    var er1 = _dt.Rows[rowindex];
                    int _er = Convert.ToInt32(er1[_priority]);
                    var er2 = _dt.Rows[(rowindex - 1)];
                    int _er1 = Convert.ToInt32(er2[_priority]);

                    // For example, with A(p3) at 1 and B(p4) at 2, B' (p3) is inserted before A,
                    // then A' (p4) replaces A at index 2, leaving B', A'.
                    var nr2 = CreateNewRow(_dt, er1, _er - 1);
                    _dt.Rows.RemoveAt(rowindex);
                    _dt.Rows.InsertAt(nr2, (rowindex - 1));

                    var nr3 = CreateNewRow(_dt, er2, _er1 + 1);
                    _dt.Rows.RemoveAt(rowindex);
                    _dt.Rows.InsertAt(nr3, rowindex);

                    var _rule = nr2[this._rule].ToString();
                    SaveMoveUpToDB(_rule);

                    StoreDataTable(_dt);
                }
                this.Rebind(_dt);
                System.Diagnostics.Trace.WriteLine("radAjaxManager_AjaxRequest - Rebind", "ConfigurationUI");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Error: radAjaxManager_AjaxRequest - Move up - {0}", ex.ToString()), "ConfigurationUI");
                Rebind(GetDataTable());
            }
        }
        /// <summary>
        /// Builds a detached row from srcRow with the given priority, copying the six known columns
        /// by fixed name; callers insert it where a source row was removed.
        /// </summary>
        private DataRow CreateNewRow(DataTable dataTable, DataRow srcRow, int priority)
        {
            var newRow = dataTable.NewRow();
            newRow["IsEnabled"] = srcRow["IsEnabled"];
            newRow[_rule] = srcRow[_rule];
            newRow[_status] = srcRow[_status];
            newRow[_priority] = priority;
            newRow["UpImg"] = srcRow["UpImg"];
            newRow["DownImg"] = srcRow["DownImg"];
            return newRow;
        }
    }
}
