/*
 * Supplies data-binding helpers for a user control: one reads a named field from a grid row whose
 * data item is a Hashtable, and the other returns a fixed image file name.
 */
using System;
using System.Web;
using System.Collections;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using Ctrl=System.Web.UI;
namespace Quarantine
{
   public  class TemplateHost : System.Web.UI.UserControl
{
   public TemplateHost(){}
   public   string showData(object data,  String  key )
   {
 System.Web.UI.WebControls.DataGridItem item=((System.Web.UI.WebControls.DataGridItem)data);
       Hashtable row=((Hashtable)item.DataItem);

       // A missing key makes the Hashtable indexer return null, so ToString then throws.
       return  row[key].ToString();
   }
   public  string showData(){
       return "3.gif";
   }
}

}
