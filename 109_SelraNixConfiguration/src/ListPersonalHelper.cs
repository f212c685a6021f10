/*
 * Registers AJAX settings so that the user dropdown, the grid itself, requests through the page's
 * AJAX manager and the remove button each refresh only the personal rules grid. The manager is
 * found by ID through a recursive walk of the page's control tree.
 */
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    /// <summary>
    /// Helper class with methods to execute common tasks for the
    /// personal list grid controls
    /// </summary>
    public class ListPersonalHelper
    {
        public static void InitializeAjax(Page page, RadGrid grdRulesPersonal, Button btnRemovePersonal, DropDownList ddlPersonalUsers)
        {
            //wire up the apply/remove buttons to update the grid
            RadAjaxManager radAjaxManager = (RadAjaxManager)FindControlManually(page, "radAjaxManager");
            // One updated-control entry for the grid, with an empty loading panel ID, is shared by
            // all four triggers.
            AjaxUpdatedControl ajaxGrid = new AjaxUpdatedControl(grdRulesPersonal.ID, string.Empty);
            AjaxSetting dropdownUsersAjax = new AjaxSetting(ddlPersonalUsers.ID);
            AjaxSetting gridAjaxSetting = new AjaxSetting(grdRulesPersonal.ID);
            AjaxSetting radAjaxSetting = new AjaxSetting(radAjaxManager.ID);
            AjaxSetting removePersonalAjaxSetting = new AjaxSetting(btnRemovePersonal.ID);
            dropdownUsersAjax.UpdatedControls.Add(ajaxGrid);
            gridAjaxSetting.UpdatedControls.Add(ajaxGrid);
            radAjaxSetting.UpdatedControls.Add(ajaxGrid);
            removePersonalAjaxSetting.UpdatedControls.Add(ajaxGrid);
            
            radAjaxManager.AjaxSettings.Add(dropdownUsersAjax);
            radAjaxManager.AjaxSettings.Add(gridAjaxSetting);
            radAjaxManager.AjaxSettings.Add(radAjaxSetting);
            radAjaxManager.AjaxSettings.Add(removePersonalAjaxSetting);
        }

        private static Control FindControlManually(Control parentControl, string controlId)
        {
            Control ret = null;
            // Direct children are checked before descending, and then each child's subtree is
            // searched depth-first in order. The first match wins, and null means no control with
            // that ID exists. Walking Controls directly crosses naming containers, which
            // Control.FindControl does not.
            foreach (Control child in parentControl.Controls)
            {
                if (child.ID == controlId)
                {
                    ret = child;
                    break;
                }
            }

            if (ret == null)
            {
                foreach (Control child in parentControl.Controls)
                {
                    ret = FindControlManually(child, controlId);
                    if (ret != null)
                    {
                        break;
                    }
                }
            }

            return ret;
        }
    }
}
