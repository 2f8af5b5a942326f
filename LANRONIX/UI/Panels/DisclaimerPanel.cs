/*
 * Shows the disclaimer text and records in the step whether the user has typed the acceptance
 * word. The text comes from an embedded document. A localized copy is used when one can be loaded.
 * Every change to the entry box sets or clears the step's Accepted flag.
 */
using System;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using LANRONIX.Wizard.Steps;
using LANRONIX.Wizard;

namespace LANRONIX.UI.Panels
{
	/// <summary>
	/// Zusammenfassung für DisclaimerPanel.
	/// </summary>
	internal class DisclaimerPanel : WizardPanel
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label11;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.RichTextBox richTextBox1;
		private System.Windows.Forms.TextBox textBoxAccept;
		private readonly DisclaimerStep _step;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				if (components != null)
				{
					components.Dispose();
				}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DisclaimerPanel));
			this.textBoxAccept = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.richTextBox1 = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// textBoxAccept
			// 
			this.textBoxAccept.AccessibleDescription = null;
			this.textBoxAccept.AccessibleName = null;
			resources.ApplyResources(this.textBoxAccept, "textBoxAccept");
			this.textBoxAccept.BackgroundImage = null;
			this.textBoxAccept.CharacterCasing = CharacterCasing.Upper;
			this.textBoxAccept.Font = null;
			this.textBoxAccept.Name = "textBoxAccept";
			this.textBoxAccept.TextChanged += new System.EventHandler(this.TextBoxAcceptTextChanged);
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.Name = "label1";
			// 
			// label11
			// 
			this.label11.AccessibleDescription = null;
			this.label11.AccessibleName = null;
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// richTextBox1
			// 
			this.richTextBox1.AccessibleDescription = null;
			this.richTextBox1.AccessibleName = null;
			resources.ApplyResources(this.richTextBox1, "richTextBox1");
			this.richTextBox1.BackgroundImage = null;
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.TabStop = false;
			// 
			// DisclaimerPanel
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.BackgroundImage = null;
			this.Controls.Add(this.richTextBox1);
			this.Controls.Add(this.textBoxAccept);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label11);
			this.Font = null;
			this.Name = "DisclaimerPanel";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public DisclaimerPanel(DisclaimerStep step)
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			this.InitializeComponent();

			// The copy embedded in this assembly is loaded first and is kept whenever the
			// localized lookup below fails.
			var spec = typeof(DisclaimerPanel).Assembly.GetManifestResourceStream("LANRONIX.UI.Panels.DisclaimerRENVILIA.rtf");
			try
			{
				// Looks in the satellite assembly of the parent UI culture, so a culture such as
				// de-DE uses the de resources. If that assembly cannot be loaded or lacks the
				// document, the default remains.
				var localized = typeof(DisclaimerPanel).Assembly.GetSatelliteAssembly(CultureInfo.CurrentUICulture.Parent).GetManifestResourceStream("LANRONIX.UI.Panels.DisclaimerRENVILIA.rtf");
				if (localized != null)
				{
					spec.Dispose();
					spec = localized;
				}
			}
			catch
			{
			}

			using (spec)
				this.richTextBox1.LoadFile(spec, RichTextBoxStreamType.RichText);
			
			_step = step;
		}

		private void TextBoxAcceptTextChanged(object sender, EventArgs e)
		{
			// The box forces upper case and Equals compares exactly, so the user only has to type
			// the letters. Either of two localized words is accepted. Any later edit clears the
			// flag again.
			if (textBoxAccept.Text.Equals(Localization.DisclaimerPanelAck) || textBoxAccept.Text.Equals(Localization.DisclaimerPanelAck2))
			{
				_step.Accepted = true;
			}
			else
			{
				_step.Accepted = false;
			}
		}
	}
}
