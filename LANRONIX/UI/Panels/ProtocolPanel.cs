/*
 * Builds the retrofit protocol from a ProtocolStep and lets the user preview, print or save it as
 * PDF. GetUpdateReportData gathers addresses, date, device text and solution text from the step,
 * and GenerateReport binds that object to a localized RDLC definition. Preview renders into a
 * ReportForm. Printing renders each page as an EMF metafile and sends it through a PrintDocument,
 * while saving writes rendered PDF bytes to a file. Printing and saving call the step's
 * PrintedOrSaved only after the user confirmed the dialog; previewing never does.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using LANRONIX.Device;
using LANRONIX.Tools;
using LANRONIX.Wizard;
using LANRONIX.Wizard.Steps;
using Microsoft.Reporting.WinForms;

namespace LANRONIX.UI.Panels
{
    /// <summary>
    /// Panel for creating the protocol in the wizard
    /// </summary>
    internal partial class ProtocolPanel : WizardPanel
    {
        #region Private Fields

        /// <summary>
        /// Source of all report data and of the save directory. It is set by the public constructor
        /// only.
        /// </summary>
        private readonly ProtocolStep _step;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new Instance of the ProtocolPanel
        /// </summary>
        /// <param name="step">Backend <see cref="ProtocolStep"/></param>
        public ProtocolPanel(ProtocolStep step)
        {
            InitializeComponent();
            _step = step;
            _step.Enter += StepEnter;
        }

        /// <summary>
        /// Leaves _step null, so the button handlers, which all read _step, work only on an
        /// instance made with the other constructor.
        /// </summary>
        protected internal ProtocolPanel()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Step Enter Event handler
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        private void StepEnter(object sender, EventArgs e)
        {
        }

        private void ButtonProtocolShowClick(object sender, EventArgs e)
        {
            // The report is built into the form's own LocalReport rather than a new one, so the
            // viewer shows the bound data. The dialog blocks until it is closed.
            ReportForm form = new ReportForm();
            this.GenerateReport(form.LocalReport);
            form.ShowDialog();
            form.Dispose();
        }

        private void ButtonProtocolPrintClick(object sender, EventArgs e)
        {
            PrintReport();
        }

        private void ButtonProtocolSaveClick(object sender, EventArgs e)
        {
            // Create directory if nessesary
            Directory.CreateDirectory(_step.ProtocolPath);

            // genarate suggested filename
            string name = _step.InverterName;
            // Replaces each character Windows forbids in file names with '-', so an inverter name
            // "A/B:1" becomes "A-B-1" and the suggestion stays a plain file name inside
            // ProtocolPath.
            name = name.Replace('\\', '-').Replace('/', '-');
            name = name.Replace(':', '-');
            name = name.Replace('*', '-');
            name = name.Replace('?', '-');
            name = name.Replace('\"', '-');
            name = name.Replace('<', '-').Replace('>', '-');
            name = name.Replace('|', '-');

            // Invariant culture keeps the pattern independent of the user's locale. The serial
            // number follows the cleaned name.
            string suggestedFileName = String.Format(CultureInfo.InvariantCulture,
                                                     "Nachrüstung_50,2Hz_{0}_{1}.pdf", name, _step.SerialNo);

            // On a clash, a counter suffix is tried from 1 upward until a free name turns up. With
            // ..._name_serial.pdf and ..._name_serial_1.pdf present, the suggestion becomes
            // ..._name_serial_2.pdf.
            if (File.Exists(Path.Combine(_step.ProtocolPath, suggestedFileName)))
            {
                int counter = 1;
                while (true)
                {
                    suggestedFileName =
                        String.Format(CultureInfo.InvariantCulture, "Nachrüstung_50,2Hz_{0}_{1}_{2}.pdf", name, _step.SerialNo,
                                      counter);
                    if (!File.Exists(Path.Combine(_step.ProtocolPath, suggestedFileName)))
                        break;
                    counter++;
                }
            }

            saveFileDialog.Title = Localization.ProtocalPanelSaveAsTitle;
            saveFileDialog.DefaultExt = "pdf";
            // The localized description is joined with the pattern to form a single filter pair,
            // which FilterIndex 1 selects.
            saveFileDialog.Filter = Localization.ProtocolPanelSaveAsFilter + "|*.pdf";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.FileName = suggestedFileName;
            saveFileDialog.InitialDirectory = _step.ProtocolPath;

            // Cancelling writes nothing and does not mark the step.
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // The path comes from the dialog, so the user may have picked a folder or name other
            // than the suggestion.
            this.ExportReportPdf(saveFileDialog.FileName);

            // Marks the step only after the export returned. An exception from the export skips
            // this call.
            _step.PrintedOrSaved();
        }

        private UpdateReportData GetUpdateReportData()
        {
            // Each call builds a fresh object, so the date is the moment the report is generated.
            UpdateReportData reportData = new UpdateReportData();

            reportData.UtilityAddress = _step.AddressUtility.ToString();
            reportData.FitterAddress = _step.AddressFitter.ToString();
            reportData.StationAddress = _step.AddressStation.ToString();
            // Short date in the current culture.
            reportData.Date = DateTime.Now.ToShortDateString();
            // The argument order differs from the placeholder order. The result is the product
            // name, then the article-number label with the article text, then the serial-number
            // label with the serial, one per line.
            reportData.InverterInfo = String.Format(CultureInfo.CurrentCulture, "{0}\n{3} {1}\n{4} {2}", Const.GetProductName(_step.ArticleNo), Const.GetArticleNoText(_step.ArticleNo), _step.SerialNo, Localization.ProtocolPanelArticleNo, Localization.ProtocolPanelSerialNo);
            
            DescriptionEnumConverter c = new DescriptionEnumConverter(typeof(UpdateSolution));

            // Uses the same labels as the update page, but Solution2 takes the full texts rather
            // than the Pre variants. Solutions without a case here, including Undefined, are not
            // assigned Solution or Solution2 by this method.
            switch (_step.Solution)
            {
                case UpdateSolution.L1Vde4105Ns:
                    reportData.Solution = string.Format(Localization.UpdateSolutionLabelL1, c.ConvertToString(_step.Solution));
                    reportData.Solution2 = Localization.UpdateSolutionTextL1;
                    break;
                case UpdateSolution.L2CurveBdewNs:
                    reportData.Solution = string.Format(Localization.UpdateSolutionLabelL2, c.ConvertToString(_step.Solution));
                    reportData.Solution2 = Localization.UpdateSolutionTextL2;
                    break;
                case UpdateSolution.L3bNewF005Ns:
                    reportData.Solution = string.Format(Localization.UpdateSolutionLabelL3b, c.ConvertToString(_step.Solution));
                    reportData.Solution += "\r\n";
                    reportData.Solution += string.Format(Localization.UpdateSolutionNewF, _step.NewFrequency);
                    reportData.Solution2 = Localization.UpdateSolutionTextL3b;
                    break;
                case UpdateSolution.L4NoUpdateNs:
                    reportData.Solution = string.Format(Localization.UpdateSolutionLabelL4, c.ConvertToString(_step.Solution));
                    reportData.Solution2 = Localization.UpdateSolutionTextL4;
                    break;
                case UpdateSolution.L5InterimSolutionNs:
                    reportData.Solution = string.Format(Localization.UpdateSolutionLabelL5, c.ConvertToString(_step.Solution));
                    reportData.Solution2 = Localization.UpdateSolutionTextL5;
                    break;
                case UpdateSolution.L6Bdew2008Ms:
                    reportData.Solution = string.Format(Localization.UpdateSolutionLabelL6, c.ConvertToString(_step.Solution));
                    reportData.Solution2 = Localization.UpdateSolutionTextL6;
                    break;
                case UpdateSolution.L7bNewF005MS:
                    reportData.Solution = string.Format(Localization.UpdateSolutionLabelL7b, c.ConvertToString(_step.Solution));
                    reportData.Solution += "\r\n";
                    reportData.Solution += string.Format(Localization.UpdateSolutionNewF, _step.NewFrequency);
                    reportData.Solution2 = Localization.UpdateSolutionTextL7b;
                    break;
                case UpdateSolution.L8NoUpdateMs:
                    reportData.Solution = string.Format(Localization.UpdateSolutionLabelL8, c.ConvertToString(_step.Solution));
                    reportData.Solution2 = Localization.UpdateSolutionTextL8;
                    break;

            }

            return reportData;
        }

        /// <summary>
        /// Uses the given report or a new one and attaches a binding source under the data set name
        /// LANRONIX_UpdateReportData, which the report definition's data set must match. It then
        /// loads the localized definition and sets the data last.
        /// </summary>
        private LocalReport GenerateReport(LocalReport localReport = null)
        {
            if (localReport == null)
            {
                localReport = new LocalReport();
            }

            var bindingSource = new BindingSource();
            ReportDataSource rds = new ReportDataSource("LANRONIX_UpdateReportData", bindingSource);
            localReport.DataSources.Add(rds);

            // The localized RDLC comes from ReportLocalization, with the resource class naming the
            // localization resources. A null reader ends in InvalidOperationException.
            string resourceClass = "LANRONIX.UpdateReportLocalization";
            TextReader txtReader = ReportLocalization.GetLocalizedReport("LANRONIX.UpdateReport.rdlc", resourceClass);
            if (txtReader != null)
            {
                // Path and embedded resource are cleared so that the definition loaded from the
                // reader is the one in effect.
                localReport.ReportPath = "";
                localReport.ReportEmbeddedResource = "";
                localReport.LoadReportDefinition(txtReader);
            }
            else
            {
                throw new InvalidOperationException();
            }

            // The data is assigned after the definition is loaded, through the binding source
            // already registered, and Refresh then reprocesses the report.
            bindingSource.DataSource = GetUpdateReportData();
            localReport.Refresh();

            return localReport;
        }

        private void PrintReport()
        {
            // A fresh report, disposed whether printing finishes or is cancelled.
            using (var localReport = this.GenerateReport())
            {
                Warning[] warnings;
                List<Stream> streams = new List<Stream>();

                // The EMF image renderer calls the callback once per stream it needs, and each
                // call gets a MemoryStream collected in order, one per page. The page is A4 in
                // inches (8.26 × 11.69), with margins of about 1 cm top and bottom and 2 cm left
                // and right (0.39 in × 2.54 ≈ 1 cm).
                localReport.Render("Image", "<DeviceInfo>" +
                    "  <OutputFormat>EMF</OutputFormat>" +
                    "  <PageWidth>8.26in</PageWidth>" +
                    "  <PageHeight>11.69in</PageHeight>" +
                    "  <MarginTop>0.39in</MarginTop>" +
                    "  <MarginLeft>0.78in</MarginLeft>" +
                    "  <MarginRight>0.78in</MarginRight>" +
                    "  <MarginBottom>0.39in</MarginBottom>" +
                    "</DeviceInfo>", delegate(string name, string extension, Encoding encoding, string mimeType, bool willSeek)
                                                   {
                                                       Stream stream = new MemoryStream();
                                                       streams.Add(stream);
                                                       return stream;
                                                   }, out warnings);

                // Nothing rendered means nothing to print, and the step is not marked.
                if (streams.Count == 0)
                {
                    return;
                }

                // Rendering left each stream at its end, so each one is rewound for Metafile to
                // read its page from the start.
                foreach (Stream stream in streams)
                {
                    stream.Position = 0;
                }

                using (PrintDocument printDoc = new PrintDocument())
                {
                    // Cancelling the print dialog returns before printing and before
                    // PrintedOrSaved.
                    if (printDialog.ShowDialog() != DialogResult.OK)
                        return;

                    // Same character replacement as for the save file name, here feeding the spool
                    // document name Set_name_serial.
                    string name = _step.InverterName;
                    name = name.Replace('\\', '-').Replace('/', '-');
                    name = name.Replace(':', '-');
                    name = name.Replace('*', '-');
                    name = name.Replace('?', '-');
                    name = name.Replace('\"', '-');
                    name = name.Replace('<', '-').Replace('>', '-');
                    name = name.Replace('|', '-');

                    string documentName = String.Format(CultureInfo.InvariantCulture,
                                                        "Set_{0}_{1}", name, _step.SerialNo);

                    // Captured by the PrintPage handler; counts the pages already drawn.
                    int currentPageIndex = 0;
                    printDoc.DocumentName = documentName;
                    printDoc.PrinterSettings = printDialog.PrinterSettings;

                    printDoc.PrintPage += delegate(object sender, PrintPageEventArgs ev)
                    {
                        Metafile pageImage = new Metafile(streams[currentPageIndex]);
                        // Shifts the drawing area up and left by the printer's hard margins so the
                        // page image lines up with the physical sheet. With PageBounds at 0,0 and
                        // HardMarginX 12, the image starts at x = -12 in printable-area
                        // coordinates.
                        Rectangle adjustedRect =
                            new Rectangle(ev.PageBounds.Left - (int)ev.PageSettings.HardMarginX,
                                          ev.PageBounds.Top - (int)ev.PageSettings.HardMarginY,
                                          ev.PageBounds.Width,
                                          ev.PageBounds.Height);
                        // Draw a white background for the report
                        ev.Graphics.FillRectangle(Brushes.White, adjustedRect);

                        // Draw the report content
                        ev.Graphics.DrawImage(pageImage, adjustedRect);
                        pageImage.Dispose();

                        // Prepare for the next page. Make sure we haven't hit the end.
                        currentPageIndex++;
                        // With three streams, pages 0, 1 and 2 are drawn, and the third call sets
                        // HasMorePages to false.
                        ev.HasMorePages = (currentPageIndex < streams.Count);
                    };

                    printDoc.Print();
                }
                // Reached only after Print returned without a cancel or an exception.
                _step.PrintedOrSaved();
            }
        }

        private void ExportReportPdf(string path)
        {
            // Rendering yields the whole PDF as one byte array, with the same page layout as the
            // printed version.
            using (var localReport = this.GenerateReport(null))
            {
                Warning[] warnings;
                string deviceInfo = "<DeviceInfo>" +
                                    "  <OutputFormat>PDF</OutputFormat>" +
                                    "  <PageWidth>8.26in</PageWidth>" +
                                    "  <PageHeight>11.69in</PageHeight>" +
                                    "  <MarginTop>0.39in</MarginTop>" +
                                    "  <MarginLeft>0.78in</MarginLeft>" +
                                    "  <MarginRight>0.78in</MarginRight>" +
                                    "  <MarginBottom>0.39in</MarginBottom>" +
                                    "</DeviceInfo>";

                string mimeType;
                string encoding;
                string extension;
                string[] streams;
                byte[] bytes = localReport.Render("PDF", deviceInfo, out mimeType, out encoding, out extension, out streams, out warnings);

                // File.Create overwrites any existing file at the path.
                using (FileStream stream = File.Create(path))
                    stream.Write(bytes, 0, bytes.Length);
            }
        }

        #endregion

    }
}
