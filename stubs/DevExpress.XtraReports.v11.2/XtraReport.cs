// Stand-in for DevExpress.XtraReports.UI.XtraReport (DevExpress XtraReports v11.2, not served).
// The real class is a designed report layout (bands, labels, tables) bound to a data source,
// which it renders and exports to PDF, XLSX, RTF, MHT, HTML, CSV and images.
// Here: the base class of the product's report layouts with the data source they are bound to.
using System.ComponentModel;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : Component
    {
        /// <summary>The data (a DataSet or a list) the report is bound to.</summary>
        public object DataSource { get; set; }
    }
}
