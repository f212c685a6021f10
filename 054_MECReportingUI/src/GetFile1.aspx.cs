/*
 * Sends a file from the site's export folder as a download, picked by the "filename" query value.
 * Requests that carry a "checking" parameter get no file. The requested name is resolved to a full
 * path and must lie under the export folder, or the response is 404. The extension sets both the
 * content type and the suggested download name.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;

namespace MEC.Reporting.UI
{
  public partial class GetFile1 : System.Web.UI.Page
  {
    protected void Page_Load (object sender, EventArgs e)
    {
      if (Request.QueryString["checking"] == null)
      {
      String strFileName = Request.QueryString["filename"];
      String exportFolder = Server.MapPath("export\\");
      String path = Path.GetFullPath(exportFolder + strFileName);
      // Trimming and then re-adding one separator makes the prefix test match whole folders only.
      // With a root of "C:\site\export\", the path "C:\site\export2\a.pdf" fails the test.
      String exportRoot = Path.GetFullPath(exportFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

      Response.Clear();

        if (!path.StartsWith(exportRoot, StringComparison.OrdinalIgnoreCase))
        {
            Response.StatusCode = 404;
            Response.End();
            return;
        }

        string extension = Path.GetExtension(path).Replace(".", string.Empty).ToLowerInvariant();
        string mime = string.Empty;
        // An extension not in this list leaves mime empty, so the default content type stays.
        switch (extension)
        {
            case "pdf":
                mime = "application/pdf";
                break;
            case "xlsx":
                mime = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                break;
            case "rtf":
                mime = "text/richtext";
                break;
            case "mht":
                mime = "multipart/related";
                break;
            case "html":
                mime = "text/HTML";
                break;
            case "csv":
                mime = "text/csv";
                break;
            case "png":
                mime = "image/png";
                break;
        }
        Response.AppendHeader("content-disposition", "attachment; filename=UserCommunicationReport." + extension);
        if (mime != string.Empty)
        {
            Response.ContentType = mime;
        }
      Response.WriteFile(path);
      Response.End();
      }
    }
  }
}
