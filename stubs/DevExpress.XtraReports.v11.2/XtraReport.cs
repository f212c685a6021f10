// Stand-in for DevExpress.XtraReports.UI.XtraReport (DevExpress XtraReports v11.2, not served).
// The real class is a designed report layout (bands, labels, tables) bound to a data source,
// which it renders and exports to PDF, XLSX, RTF, MHT, HTML, CSV and images.
// Here: the base class of the product's report layouts with the data source they are bound to; the
// exports write the data source's tables (a DataSet's, a DataTable, or a list's items) as CSV or as
// plain HTML tables; the other formats need the layout engine and are refused.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : Component
    {
        readonly ExportOptions exportOptions = new ExportOptions();

        /// <summary>The data (a DataSet or a list) the report is bound to.</summary>
        public object DataSource { get; set; }

        public ExportOptions ExportOptions { get { return exportOptions; } }

        public void ExportToCsv(Stream stream) { ExportToCsv(stream, ExportOptions.Csv); }

        public void ExportToCsv(Stream stream, CsvExportOptions options)
        {
            StreamWriter writer = new StreamWriter(stream, options.Encoding ?? Encoding.UTF8);
            foreach (DataTable table in Tables())
            {
                writer.WriteLine(string.Join(options.Separator, table.Columns.Cast<DataColumn>().Select(c => Csv(c.ColumnName, options.Separator))));
                foreach (DataRow row in table.Rows)
                    writer.WriteLine(string.Join(options.Separator, row.ItemArray.Select(v => Csv(Convert.ToString(v), options.Separator))));
            }
            writer.Flush();
        }

        public void ExportToHtml(Stream stream) { ExportToHtml(stream, ExportOptions.Html); }

        public void ExportToHtml(Stream stream, HtmlExportOptions options)
        {
            StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
            writer.WriteLine("<html><head><meta charset=\"utf-8\"/><title>" + WebUtility.HtmlEncode(options.Title ?? string.Empty) + "</title></head><body>");
            foreach (DataTable table in Tables())
            {
                writer.WriteLine("<table border=\"1\"><tr>" + string.Concat(table.Columns.Cast<DataColumn>().Select(c => "<th>" + WebUtility.HtmlEncode(c.ColumnName) + "</th>")) + "</tr>");
                foreach (DataRow row in table.Rows)
                    writer.WriteLine("<tr>" + string.Concat(row.ItemArray.Select(v => "<td>" + WebUtility.HtmlEncode(Convert.ToString(v)) + "</td>")) + "</tr>");
                writer.WriteLine("</table>");
            }
            writer.WriteLine("</body></html>");
            writer.Flush();
        }

        public void ExportToPdf(Stream stream) { throw Refused("PDF"); }
        public void ExportToXlsx(Stream stream) { throw Refused("XLSX"); }
        public void ExportToRtf(Stream stream) { throw Refused("RTF"); }
        public void ExportToMht(Stream stream) { throw Refused("MHT"); }
        public void ExportToImage(Stream stream) { throw Refused("image"); }
        public void ExportToImage(Stream stream, ImageExportOptions options) { throw Refused("image"); }

        static NotSupportedException Refused(string format)
        {
            return new NotSupportedException("The report layout engine is not here: no " + format + " export");
        }

        static string Csv(string value, string separator)
        {
            value = value ?? string.Empty;
            return value.Contains(separator) || value.Contains("\"") || value.Contains("\n") ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        /// <summary>The data source as tables: a DataSet's tables, a DataTable, or a list's items with their public properties.</summary>
        DataTable[] Tables()
        {
            DataSet set = DataSource as DataSet;
            if (set != null)
                return set.Tables.Cast<DataTable>().ToArray();
            DataTable single = DataSource as DataTable;
            if (single != null)
                return new[] { single };
            DataTable table = new DataTable();
            IEnumerable items = DataSource as IEnumerable;
            if (items == null)
                return new DataTable[0];
            foreach (object item in items)
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                if (table.Columns.Count == 0)
                    foreach (PropertyDescriptor p in properties)
                        table.Columns.Add(p.Name);
                table.Rows.Add(properties.Cast<PropertyDescriptor>().Select(p => p.GetValue(item)).ToArray());
            }
            return new[] { table };
        }
    }
}

namespace DevExpress.XtraPrinting
{
    public enum HtmlExportMode { SingleFile, SingleFilePageByPage, DifferentFiles }

    public enum ImageExportMode { SingleFile, SingleFilePageByPage, DifferentFiles }

    public class ImageExportOptions
    {
        public ImageExportOptions() { }
        public ImageExportOptions(System.Drawing.Imaging.ImageFormat format) { Format = format; }
        public ImageExportMode ExportMode { get; set; }
        public System.Drawing.Imaging.ImageFormat Format { get; set; }
    }

    public class HtmlExportOptions
    {
        public bool EmbedImagesInHTML { get; set; }
        public HtmlExportMode ExportMode { get; set; }
        public string Title { get; set; }
    }

    public class CsvExportOptions
    {
        public CsvExportOptions() { Separator = ","; Encoding = System.Text.Encoding.UTF8; }
        public System.Text.Encoding Encoding { get; set; }
        public string Separator { get; set; }
    }

    public class ExportOptions
    {
        readonly HtmlExportOptions html = new HtmlExportOptions();
        readonly CsvExportOptions csv = new CsvExportOptions();
        public HtmlExportOptions Html { get { return html; } }
        public CsvExportOptions Csv { get { return csv; } }
    }
}
