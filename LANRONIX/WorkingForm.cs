/*
 * Small progress window for long work, owned by the main form. It shows the text and progress its
 * WorkingHelper holds whenever the helper asks for it; disposing closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LANRONIX
{
	internal class WorkingForm : Form
	{
		private readonly WorkingHelper _helper;
		private readonly Label labelInfo = new Label();
		private readonly ProgressBar progressBar = new ProgressBar();

		private WorkingForm(WorkingHelper helper)
		{
			_helper = helper;
			this.labelInfo.Location = new Point(12, 12);
			this.labelInfo.Size = new Size(376, 40);
			this.progressBar.Location = new Point(12, 60);
			this.progressBar.Size = new Size(376, 20);
			this.ClientSize = new Size(400, 92);
			this.Controls.Add(this.labelInfo);
			this.Controls.Add(this.progressBar);
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Application.ProductName;
		}

		public static WorkingForm Create(WorkingHelper helper)
		{
			var form = new WorkingForm(helper);
			form.Show(Program.MainForm);
			return form;
		}

		public void UpdateInfo()
		{
			this.labelInfo.Text = _helper.GetWorkingInfo();
			this.labelInfo.Update();
		}

		public void UpdateProgress()
		{
			this.progressBar.Value = (int)_helper.GetWorkingProgress();
			this.progressBar.Update();
		}
	}
}
