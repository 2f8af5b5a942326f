/*
 * Dialog that shows the protocol in a report viewer; the caller fills the viewer's LocalReport.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;

namespace LANRONIX
{
	internal class ReportForm : Form
	{
		private readonly ReportViewer reportViewer = new ReportViewer();

		public ReportForm()
		{
			this.reportViewer.Dock = DockStyle.Fill;
			this.Controls.Add(this.reportViewer);
			this.ClientSize = new Size(640, 700);
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Localization.ProtocolStepTitle;
		}

		public LocalReport LocalReport
		{
			get { return this.reportViewer.LocalReport; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.reportViewer.RefreshReport();
		}
	}
}
