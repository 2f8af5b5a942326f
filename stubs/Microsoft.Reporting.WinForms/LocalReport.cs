/*
 * Stand-in for the report viewer and its renderer (Microsoft.Reporting.WinForms), which no
 * package registry serves and which do not run here. It holds only the members this program
 * calls. LoadReportDefinition reads an RDLC definition; Refresh evaluates each text box of it in
 * the definition's order, a literal or =Fields!Name.Value read from the current item of the data
 * source named like the report's data set. "PDF" renders those texts as a plain text PDF, "Image"
 * renders one EMF page a stream, the text drawn as filled glyph outlines, since Mono's metafile
 * player draws polygons but no text records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public delegate Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek);

    public sealed class Warning
    {
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class LocalReport : IDisposable
    {
        /// <summary>
        /// Pages here hold a fixed 60 lines each. The real renderer paginates by the report's own
        /// layout and page size.
        /// </summary>
        private const int LinesPerPage = 60;

        private XDocument _definition;
        private List<string> _lines = new List<string>();

        public LocalReport()
        {
            DataSources = new List<ReportDataSource>();
        }

        public IList<ReportDataSource> DataSources { get; private set; }

        public string ReportPath { get; set; }

        public string ReportEmbeddedResource { get; set; }

        public void LoadReportDefinition(TextReader report)
        {
            _definition = XDocument.Load(report);
        }

        /// <summary>
        /// The texts of the report, one entry a line, as the last Refresh evaluated them.
        /// </summary>
        internal IList<string> Lines
        {
            get { return _lines; }
        }

        public void Refresh()
        {
            _lines = new List<string>();
            if (_definition == null)
            {
                return;
            }
            XNamespace ns = _definition.Root.Name.Namespace;
            XElement dataSet = _definition.Descendants(ns + "DataSet").FirstOrDefault();
            object item = null;
            if (dataSet != null)
            {
                // Only one item is used: the BindingSource's current item, or the first element of
                // a sequence. The real LocalReport processes every row of the data set, for
                // example to fill a table.
                ReportDataSource source = DataSources.FirstOrDefault(s => s.Name == (string)dataSet.Attribute("Name"));
                item = source == null ? null : source.Value;
                if (item is BindingSource)
                {
                    item = ((BindingSource)item).Current;
                }
                else if (item is IEnumerable && !(item is string))
                {
                    item = ((IEnumerable)item).Cast<object>().FirstOrDefault();
                }
            }
            foreach (XElement textbox in _definition.Descendants(ns + "Textbox"))
            {
                var text = new StringBuilder();
                foreach (XElement value in textbox.Descendants(ns + "Value"))
                {
                    text.Append(Evaluate(value.Value, dataSet, item));
                }
                _lines.AddRange(text.ToString().Replace("\r\n", "\n").Split('\n'));
            }
        }

        /// <summary>
        /// Only a literal or a bare =Fields!Name.Value is understood here. Any other expression
        /// gives #Error, whereas the real renderer evaluates full report expressions with operators
        /// and functions.
        /// </summary>
        private static string Evaluate(string expression, XElement dataSet, object item)
        {
            if (!expression.StartsWith("=", StringComparison.Ordinal))
            {
                return expression;
            }
            const string prefix = "=Fields!", suffix = ".Value";
            if (!expression.StartsWith(prefix, StringComparison.Ordinal) || !expression.EndsWith(suffix, StringComparison.Ordinal) || dataSet == null || item == null)
            {
                return "#Error";
            }
            string field = expression.Substring(prefix.Length, expression.Length - prefix.Length - suffix.Length);
            XNamespace ns = dataSet.Name.Namespace;
            XElement fieldElement = dataSet.Descendants(ns + "Field").FirstOrDefault(f => (string)f.Attribute("Name") == field);
            var property = fieldElement == null ? null : item.GetType().GetProperty((string)fieldElement.Element(ns + "DataField"));
            if (property == null)
            {
                return "#Error";
            }
            return Convert.ToString(property.GetValue(item, null), CultureInfo.CurrentCulture) ?? "";
        }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            // This overload renders only PDF in this stub, and any other format throws. The real
            // LocalReport also renders formats such as Excel, Word and Image here.
            if (format != "PDF")
            {
                throw new NotSupportedException(format);
            }
            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            warnings = new Warning[0];
            return RenderPdf();
        }

        public void Render(string format, string deviceInfo, CreateStreamCallback createStream, out Warning[] warnings)
        {
            // Only Image is accepted by this overload here. The real LocalReport also streams
            // other formats through the callback.
            if (format != "Image")
            {
                throw new NotSupportedException(format);
            }
            warnings = new Warning[0];
            for (int page = 0; page * LinesPerPage < Math.Max(_lines.Count, 1); page++)
            {
                Stream stream = createStream("Page" + (page + 1), "emf", null, "image/x-emf", false);
                byte[] emf = RenderEmfPage(_lines.Skip(page * LinesPerPage).Take(LinesPerPage).ToList());
                stream.Write(emf, 0, emf.Length);
            }
        }

        /// <summary>
        /// A4 in points, Helvetica 10 on a 12 point line, WinAnsi text.
        /// </summary>
        private byte[] RenderPdf()
        {
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            var kids = new List<string>();
            for (int page = 0; page * LinesPerPage < Math.Max(_lines.Count, 1); page++)
            {
                var content = new StringBuilder("BT /F1 10 Tf 12 TL 56 800 Td\n");
                foreach (string line in _lines.Skip(page * LinesPerPage).Take(LinesPerPage))
                {
                    content.Append('(').Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                }
                content.Append("ET");
                objects.Add("<< /Length " + latin1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + kids.Count + " >>";

            var pdf = new MemoryStream();
            var offsets = new List<long>();
            Action<string> write = s => { byte[] b = latin1.GetBytes(s); pdf.Write(b, 0, b.Length); };
            write("%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                write((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            long xref = pdf.Length;
            write("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long offset in offsets)
            {
                write(offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
            }
            write("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return pdf.ToArray();
        }

        /// <summary>
        /// An A4 page at 100 dpi: a header record, a stock black brush, one polygon record a line,
        /// the end record.
        /// </summary>
        private static byte[] RenderEmfPage(IList<string> lines)
        {
            const int width = 827, height = 1169;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            int records = 3;
            w.Write(new byte[88]);
            w.Write(37); w.Write(12); w.Write(unchecked((int)0x80000004)); // EMR_SELECTOBJECT BLACK_BRUSH
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].Trim().Length == 0)
                {
                    continue;
                }
                using (var path = new GraphicsPath())
                {
                    path.AddString(lines[i], FontFamily.GenericSansSerif, 0, 14f, new PointF(78, 39 + i * 18), StringFormat.GenericDefault);
                    path.Flatten();
                    PointF[] points = path.PathPoints;
                    byte[] types = path.PathTypes;
                    var counts = new List<int>();
                    for (int p = 0; p < points.Length; p++)
                    {
                        if ((types[p] & 7) == 0)
                        {
                            counts.Add(0);
                        }
                        counts[counts.Count - 1]++;
                    }
                    // Mono's player refuses the whole record for a figure of fewer than three points.
                    var figures = new List<PointF>();
                    for (int f = 0, start = 0; f < counts.Count; start += counts[f++])
                    {
                        if (counts[f] >= 3)
                        {
                            figures.AddRange(points.Skip(start).Take(counts[f]));
                        }
                    }
                    points = figures.ToArray();
                    counts.RemoveAll(c => c < 3);
                    w.Write(91); w.Write(32 + 4 * counts.Count + 4 * points.Length); // EMR_POLYPOLYGON16
                    w.Write(0); w.Write(0); w.Write(width - 1); w.Write(height - 1);
                    w.Write(counts.Count); w.Write(points.Length);
                    counts.ForEach(w.Write);
                    foreach (PointF point in points)
                    {
                        w.Write((short)Math.Round(point.X)); w.Write((short)Math.Round(point.Y));
                    }
                    records++;
                }
            }
            w.Write(14); w.Write(20); w.Write(0); w.Write(16); w.Write(20); // EMR_EOF
            w.Seek(0, SeekOrigin.Begin);
            w.Write(1); w.Write(88); w.Write(0); w.Write(0); w.Write(width - 1); w.Write(height - 1); // EMR_HEADER
            w.Write(0); w.Write(0); w.Write(21000); w.Write(29700);
            w.Write(0x464D4520); w.Write(0x10000); w.Write((int)ms.Length); w.Write(records);
            w.Write((short)1); w.Write((short)0); w.Write(0); w.Write(0); w.Write(0);
            w.Write(width); w.Write(height); w.Write(210); w.Write(297);
            w.Flush();
            return ms.ToArray();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Shows the evaluated texts of its report, read-only.
    /// </summary>
    public class ReportViewer : TextBox
    {
        /// <summary>
        /// Unlike the real ReportViewer, which draws laid-out report pages with a toolbar, this one
        /// is a read-only multiline text box that holds the evaluated texts.
        /// </summary>
        public ReportViewer()
        {
            LocalReport = new LocalReport();
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Both;
        }

        public LocalReport LocalReport { get; private set; }

        public void RefreshReport()
        {
            LocalReport.Refresh();
            Text = string.Join(Environment.NewLine, LocalReport.Lines);
            Select(0, 0);
        }
    }
}
