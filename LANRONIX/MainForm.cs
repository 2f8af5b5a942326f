/*
 * Hosts the wizard: WizardLogic, resolved from the container, owns the step sequence, and the form
 * shows the current step's panel inside panelRight and maps the step's Allow flags onto the Back,
 * Next and Cancel buttons. Every navigation repeats the same swap: OnLeave on the old step, remove
 * its panel, move WizardLogic, attach handlers to the new step, add its panel and call OnEnter.
 * Next validates asynchronously with the form disabled, then returns to the UI thread through
 * BeginInvoke before moving on. Closing is refused unless recovery is confirmed, Cancel is
 * enabled, the application exits, or Next is enabled on the last step.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LANRONIX.Properties;
using LANRONIX.Tools;
using LANRONIX.Wizard;
using LANRONIX.Wizard.Steps;
using Evravan.Industrie.LightCore;

namespace LANRONIX
{
	internal class MainForm : Form
	{
		private IContainer components;

		private Panel panelRight;

		private Button buttonNext;

		private Button buttonCancel;

		private Button buttonBack;

		private PictureBox pictureBox2;

		private PictureBox pictureBox1;

		private PictureBox pictureBoxCompany;

		private Panel panelFrame;

		/// <summary>
		/// Holds the step on screen and its panel. Every navigation handler sets both from
		/// WizardLogic.CurrentStep, so they stay matched.
		/// </summary>
		private WizardPanel currentPanel;

		private WizardLogicStep currentStep;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// AcceptButton makes Enter act as Next, and FormClosing routes every close attempt through
		/// MainFormClosing.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(MainForm));
			this.panelRight = new Panel();
			this.buttonCancel = new Button();
			this.buttonNext = new Button();
			this.buttonBack = new Button();
			this.pictureBox2 = new PictureBox();
			this.pictureBox1 = new PictureBox();
			this.pictureBoxCompany = new PictureBox();
			this.panelFrame = new Panel();
			this.panelRight.SuspendLayout();
			((ISupportInitialize)this.pictureBox2).BeginInit();
			((ISupportInitialize)this.pictureBox1).BeginInit();
			((ISupportInitialize)this.pictureBoxCompany).BeginInit();
			base.SuspendLayout();
			componentResourceManager.ApplyResources(this.panelRight, "panelRight");
			this.panelRight.BackColor = SystemColors.Control;
			this.panelRight.Controls.Add(this.buttonCancel);
			this.panelRight.Controls.Add(this.buttonNext);
			this.panelRight.Controls.Add(this.buttonBack);
			this.panelRight.Name = "panelRight";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			componentResourceManager.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Click += this.ButtonCancelClick;
			componentResourceManager.ApplyResources(this.buttonNext, "buttonNext");
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.Click += this.ButtonNextClick;
			componentResourceManager.ApplyResources(this.buttonBack, "buttonBack");
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.Click += this.ButtonBackClick;
			componentResourceManager.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.Image = Resources.LogoEvravanSolarElectricSmartConnections;
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			this.pictureBox1.Image = Resources.LogoEvravanSolarElectric;
			componentResourceManager.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			componentResourceManager.ApplyResources(this.pictureBoxCompany, "pictureBoxCompany");
			this.pictureBoxCompany.Image = Resources.LogoEvravan;
			this.pictureBoxCompany.Name = "pictureBoxCompany";
			this.pictureBoxCompany.TabStop = false;
			componentResourceManager.ApplyResources(this.panelFrame, "panelFrame");
			this.panelFrame.BackColor = SystemColors.Control;
			this.panelFrame.BorderStyle = BorderStyle.FixedSingle;
			this.panelFrame.Name = "panelFrame";
			base.AcceptButton = this.buttonNext;
			componentResourceManager.ApplyResources(this, "$this");
			this.BackColor = Color.White;
			base.CancelButton = this.buttonCancel;
			base.Controls.Add(this.pictureBoxCompany);
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.pictureBox2);
			base.Controls.Add(this.panelRight);
			base.Controls.Add(this.panelFrame);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.Name = "MainForm";
			base.FormClosing += this.MainFormClosing;
			this.panelRight.ResumeLayout(false);
			((ISupportInitialize)this.pictureBox2).EndInit();
			((ISupportInitialize)this.pictureBox1).EndInit();
			((ISupportInitialize)this.pictureBoxCompany).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		public MainForm()
		{
			InitializeComponent();
			Thread.CurrentThread.Name = "UI-Thread";
			// Program.Main may have subscribed the handler already; it must run only once, or its
			// second message box swallows the exit that the first one started.
			Application.ThreadException -= Program.ApplicationThreadException;
			Application.ThreadException += Program.ApplicationThreadException;
			WizardLogic wizardLogic = ContainerProvider.Get().Resolve<WizardLogic>();
			currentStep = wizardLogic.CurrentStep;
			// The handlers are attached before OnEnter, so changes the step raises while it is
			// entered already reach the buttons.
			currentStep.AllowCancelChanged += CurrentStepAllowCancelChanged;
			currentStep.AllowNextChanged += CurrentStepAllowNextChanged;
			currentStep.AllowPreviousChanged += CurrentStepAllowPreviousChanged;
			currentStep.Enter += CurrentStepEnter;
			currentStep.TitleNextChanged += CurrentStepTitleNextChanged;
			currentPanel = currentStep.Panel;
			currentPanel.Location = new Point(0, 0);
			panelRight.Controls.Add(currentPanel);
			currentStep.OnEnter();
			currentPanel.Select();
			Text = Application.ProductName;
			Icon = Resources.IconEvravanSolarElectricPiko;
			pictureBox1.Image = Resources.LogoEvravanSolarElectric;
			pictureBox2.Image = Resources.LogoEvravanSolarElectricSmartConnections;
			pictureBoxCompany.Image = Resources.LogoEvravan;
			Text += string.Format(" v{0}", typeof(Program).Assembly.GetName().Version.ToString(2));
		}

		/// <summary>
		/// Runs on the UI thread after a step passes validation. When GotoNext reports no further
		/// step, the form re-enables and tries to close, which MainFormClosing may still refuse.
		/// </summary>
		private void WizardLogicStepValidated()
		{
			WizardLogic wizardLogic = ContainerProvider.Get().Resolve<WizardLogic>();
			if (!wizardLogic.GotoNext())
			{
				Enabled = true;
				Close();
				return;
			}
			panelRight.SuspendLayout();
			currentStep.OnLeave();
			panelRight.Controls.Remove(currentPanel);
			currentStep = wizardLogic.CurrentStep;
			// Handlers are attached on every entry, including to a step seen before. The sender
			// check in each handler makes events from steps that are no longer current change
			// nothing.
			currentStep.AllowCancelChanged += CurrentStepAllowCancelChanged;
			currentStep.AllowNextChanged += CurrentStepAllowNextChanged;
			currentStep.AllowPreviousChanged += CurrentStepAllowPreviousChanged;
			currentStep.Enter += CurrentStepEnter;
			currentStep.TitleNextChanged += CurrentStepTitleNextChanged;
			currentPanel = currentStep.Panel;
			currentPanel.Location = new Point(0, 0);
			panelRight.Controls.Add(currentPanel);
			currentStep.OnEnter();
			panelRight.ResumeLayout();
			Enabled = true;
			Activate();
			currentPanel.Select();
		}

		private void WizardLogicStepNotValidated()
		{
			Activate();
			Enabled = true;
			currentPanel.Select();
		}

		/// <summary>
		/// If ValidateChildren fails, the user stays on the step. Otherwise the form stays disabled
		/// until the validation callback, which may arrive on another thread, is marshalled back
		/// through panelRight.BeginInvoke, and both follow-up methods enable the form again.
		/// </summary>
		private void ButtonNextClick(object sender, EventArgs e)
		{
			if (!ValidateChildren())
			{
				return;
			}
			Enabled = false;
			currentStep.ValidateAsync(delegate(bool result)
			{
				panelRight.BeginInvoke(result ? new MethodInvoker(WizardLogicStepValidated) : new MethodInvoker(WizardLogicStepNotValidated));
			});
		}

		private void CurrentStepAllowCancelChanged(object sender, EventArgs e)
		{
			if (sender != currentStep)
			{
				return;
			}
			buttonCancel.Enabled = currentStep.AllowCancel;
		}

		private void CurrentStepAllowNextChanged(object sender, EventArgs e)
		{
			if (sender != currentStep)
			{
				return;
			}
			buttonNext.Enabled = currentStep.AllowNext;
		}

		private void CurrentStepAllowPreviousChanged(object sender, EventArgs e)
		{
			if (sender != currentStep)
			{
				return;
			}
			buttonBack.Enabled = currentStep.AllowPrevious;
		}

		private void CurrentStepEnter(object sender, EventArgs e)
		{
			if (sender != currentStep)
			{
				return;
			}
			buttonCancel.Enabled = currentStep.AllowCancel;
			buttonNext.Enabled = currentStep.AllowNext;
			buttonBack.Enabled = currentStep.AllowPrevious;
		}

		/// <summary>
		/// During an active recovery the user must confirm the abort. Answering No leaves
		/// everything as it is, while Yes clears Recovery so the close check no longer asks. The
		/// wizard then jumps straight to its last step through GotoLast.
		/// </summary>
		private void ButtonCancelClick(object sender, EventArgs e)
		{
			WizardLogic wizardLogic = ContainerProvider.Get().Resolve<WizardLogic>();
			if (currentStep is DisclaimerStep)
			{
				Enabled = true;
				Close();
				return;
			}
			if (wizardLogic.Recovery)
			{
				if (MessageBoxEx.Show(Program.MainForm, Localization.MainFormRestoreAbort, Localization.MainFormRestore, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
				{
					return;
				}
				wizardLogic.Recovery = false;
			}
			panelRight.SuspendLayout();
			Activate();
			currentStep.OnLeave();
			panelRight.Controls.Remove(currentPanel);
			wizardLogic.GotoLast();
			currentStep = wizardLogic.CurrentStep;
			currentStep.AllowCancelChanged += CurrentStepAllowCancelChanged;
			currentStep.AllowNextChanged += CurrentStepAllowNextChanged;
			currentStep.AllowPreviousChanged += CurrentStepAllowPreviousChanged;
			currentStep.Enter += CurrentStepEnter;
			currentStep.TitleNextChanged += CurrentStepTitleNextChanged;
			currentPanel = currentStep.Panel;
			currentPanel.Location = new Point(0, 0);
			panelRight.Controls.Add(currentPanel);
			currentStep.OnEnter();
			panelRight.ResumeLayout();
			Enabled = true;
			currentPanel.Select();
		}

		/// <summary>
		/// As with Next, going back requires ValidateChildren to pass, but no step validation runs.
		/// </summary>
		private void ButtonBackClick(object sender, EventArgs e)
		{
			if (!ValidateChildren())
			{
				return;
			}
			WizardLogic wizardLogic = ContainerProvider.Get().Resolve<WizardLogic>();
			panelRight.SuspendLayout();
			currentStep.OnLeave();
			panelRight.Controls.Remove(currentPanel);
			wizardLogic.GotoPrevious();
			currentStep = wizardLogic.CurrentStep;
			currentStep.AllowCancelChanged += CurrentStepAllowCancelChanged;
			currentStep.AllowNextChanged += CurrentStepAllowNextChanged;
			currentStep.AllowPreviousChanged += CurrentStepAllowPreviousChanged;
			currentStep.Enter += CurrentStepEnter;
			currentStep.TitleNextChanged += CurrentStepTitleNextChanged;
			currentPanel = currentStep.Panel;
			currentPanel.Location = new Point(0, 0);
			panelRight.Controls.Add(currentPanel);
			currentStep.OnEnter();
			panelRight.ResumeLayout();
			Enabled = true;
			Activate();
			currentPanel.Select();
		}

		/// <summary>
		/// The close starts refused, and each later condition can only lift the refusal. For
		/// example, in recovery, answering Yes allows the close even when Cancel is disabled, and
		/// answering No returns at once with the close refused. Outside recovery, an enabled Cancel,
		/// an application exit or an enabled Next on LastStep allows it.
		/// </summary>
		private void MainFormClosing(object sender, FormClosingEventArgs e)
		{
			WizardLogic wizardLogic = ContainerProvider.Get().Resolve<WizardLogic>();
			e.Cancel = true;
			if (wizardLogic.Recovery)
			{
				if (MessageBoxEx.Show(Program.MainForm, Localization.MainFormRestoreExit, Localization.MainFormRestore, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
				{
					e.Cancel = false;
				}
				else
				{
					return;
				}
			}
			if (buttonCancel.Enabled || e.CloseReason == CloseReason.ApplicationExitCall)
			{
				e.Cancel = false;
			}
			if (buttonNext.Enabled && currentStep is LastStep)
			{
				e.Cancel = false;
			}
		}

		private void CurrentStepTitleNextChanged(object sender, EventArgs e)
		{
			buttonNext.Text = currentStep.TitleNext;
		}
	}
}
