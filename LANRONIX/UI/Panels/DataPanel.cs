/*
 * Shows a wizard step's inverter data in read-only boxes and lets the user edit three address
 * blocks, which are kept in the step. The step's Enter event fills every box from the step. Each
 * edit runs the handler for its group. That handler reads all boxes of the group, trims them and
 * stores the whole address back in the step. The step stays current after every keystroke, so
 * nothing has to be saved when the user leaves the step.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using LANRONIX.Device;
using LANRONIX.Wizard;
using LANRONIX.Wizard.Steps;

namespace LANRONIX.UI.Panels
{
	/// <summary>
	/// Zusammenfassung für DataPanel.
	/// </summary>
	internal class DataPanel : WizardPanel
	{
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.Label label29;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TextBox textBoxInverterName;
		private System.Windows.Forms.TextBox textBoxInverterModel;
		private System.Windows.Forms.TextBox textBoxInverterSerialNo;
		private System.Windows.Forms.TextBox textBoxStationPhone;
		private System.Windows.Forms.TextBox textBoxStationName;
		private System.Windows.Forms.TextBox textBoxStationContact;
		private System.Windows.Forms.TextBox textBoxStationAddress;
		private System.Windows.Forms.TextBox textBoxFitterName;
		private System.Windows.Forms.TextBox textBoxFitterContact;
		private System.Windows.Forms.TextBox textBoxFitterAddress;
		private System.Windows.Forms.TextBox textBoxFitterPhone;
		private System.Windows.Forms.TextBox textBoxFitterFax;
		private System.Windows.Forms.TextBox textBoxUtilityName;
		private System.Windows.Forms.TextBox textBoxUtilityContact;
		private System.Windows.Forms.TextBox textBoxUtilityAddress;
		private System.Windows.Forms.TextBox textBoxUtilityFax;
		private System.Windows.Forms.TextBox textBoxUtilityPhone;
		private System.Windows.Forms.TextBox textBoxInverterArticleNo;
		private Label label13;
		private GroupBox groupBoxInverter;
		private GroupBox groupBoxStation;
		private GroupBox groupBoxFitter;
		private GroupBox groupBoxUtility;
		/// <summary>
		/// The step this panel reads from and writes to; it is fixed for the panel's lifetime.
		/// </summary>
		private readonly DataStep _step;
		private Label label14;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataPanel));
			this.groupBoxInverter = new System.Windows.Forms.GroupBox();
			this.textBoxInverterArticleNo = new System.Windows.Forms.TextBox();
			this.label13 = new System.Windows.Forms.Label();
			this.textBoxInverterName = new System.Windows.Forms.TextBox();
			this.label30 = new System.Windows.Forms.Label();
			this.textBoxInverterModel = new System.Windows.Forms.TextBox();
			this.label28 = new System.Windows.Forms.Label();
			this.label29 = new System.Windows.Forms.Label();
			this.textBoxInverterSerialNo = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.groupBoxStation = new System.Windows.Forms.GroupBox();
			this.label27 = new System.Windows.Forms.Label();
			this.textBoxStationPhone = new System.Windows.Forms.TextBox();
			this.textBoxStationName = new System.Windows.Forms.TextBox();
			this.label24 = new System.Windows.Forms.Label();
			this.label25 = new System.Windows.Forms.Label();
			this.label26 = new System.Windows.Forms.Label();
			this.textBoxStationContact = new System.Windows.Forms.TextBox();
			this.textBoxStationAddress = new System.Windows.Forms.TextBox();
			this.groupBoxFitter = new System.Windows.Forms.GroupBox();
			this.textBoxFitterName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxFitterContact = new System.Windows.Forms.TextBox();
			this.textBoxFitterAddress = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.textBoxFitterPhone = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.textBoxFitterFax = new System.Windows.Forms.TextBox();
			this.groupBoxUtility = new System.Windows.Forms.GroupBox();
			this.textBoxUtilityName = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.textBoxUtilityContact = new System.Windows.Forms.TextBox();
			this.textBoxUtilityAddress = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.textBoxUtilityFax = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.textBoxUtilityPhone = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.groupBoxInverter.SuspendLayout();
			this.groupBoxStation.SuspendLayout();
			this.groupBoxFitter.SuspendLayout();
			this.groupBoxUtility.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxInverter
			// 
			this.groupBoxInverter.Controls.Add(this.textBoxInverterArticleNo);
			this.groupBoxInverter.Controls.Add(this.label13);
			this.groupBoxInverter.Controls.Add(this.textBoxInverterName);
			this.groupBoxInverter.Controls.Add(this.label30);
			this.groupBoxInverter.Controls.Add(this.textBoxInverterModel);
			this.groupBoxInverter.Controls.Add(this.label28);
			this.groupBoxInverter.Controls.Add(this.label29);
			this.groupBoxInverter.Controls.Add(this.textBoxInverterSerialNo);
			this.groupBoxInverter.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.groupBoxInverter, "groupBoxInverter");
			this.groupBoxInverter.Name = "groupBoxInverter";
			this.groupBoxInverter.TabStop = false;
			// 
			// textBoxInverterArticleNo
			// 
			resources.ApplyResources(this.textBoxInverterArticleNo, "textBoxInverterArticleNo");
			this.textBoxInverterArticleNo.Name = "textBoxInverterArticleNo";
			this.textBoxInverterArticleNo.ReadOnly = true;
			// 
			// label13
			// 
			resources.ApplyResources(this.label13, "label13");
			this.label13.Name = "label13";
			// 
			// textBoxInverterName
			// 
			resources.ApplyResources(this.textBoxInverterName, "textBoxInverterName");
			this.textBoxInverterName.Name = "textBoxInverterName";
			this.textBoxInverterName.ReadOnly = true;
			// 
			// label30
			// 
			resources.ApplyResources(this.label30, "label30");
			this.label30.Name = "label30";
			// 
			// textBoxInverterModel
			// 
			resources.ApplyResources(this.textBoxInverterModel, "textBoxInverterModel");
			this.textBoxInverterModel.Name = "textBoxInverterModel";
			this.textBoxInverterModel.ReadOnly = true;
			// 
			// label28
			// 
			resources.ApplyResources(this.label28, "label28");
			this.label28.Name = "label28";
			// 
			// label29
			// 
			resources.ApplyResources(this.label29, "label29");
			this.label29.Name = "label29";
			// 
			// textBoxInverterSerialNo
			// 
			resources.ApplyResources(this.textBoxInverterSerialNo, "textBoxInverterSerialNo");
			this.textBoxInverterSerialNo.Name = "textBoxInverterSerialNo";
			this.textBoxInverterSerialNo.ReadOnly = true;
			// 
			// label12
			// 
			resources.ApplyResources(this.label12, "label12");
			this.label12.Name = "label12";
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// groupBoxStation
			// 
			this.groupBoxStation.Controls.Add(this.label27);
			this.groupBoxStation.Controls.Add(this.textBoxStationPhone);
			this.groupBoxStation.Controls.Add(this.textBoxStationName);
			this.groupBoxStation.Controls.Add(this.label24);
			this.groupBoxStation.Controls.Add(this.label25);
			this.groupBoxStation.Controls.Add(this.label26);
			this.groupBoxStation.Controls.Add(this.textBoxStationContact);
			this.groupBoxStation.Controls.Add(this.textBoxStationAddress);
			this.groupBoxStation.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.groupBoxStation, "groupBoxStation");
			this.groupBoxStation.Name = "groupBoxStation";
			this.groupBoxStation.TabStop = false;
			// 
			// label27
			// 
			resources.ApplyResources(this.label27, "label27");
			this.label27.Name = "label27";
			// 
			// textBoxStationPhone
			// 
			resources.ApplyResources(this.textBoxStationPhone, "textBoxStationPhone");
			this.textBoxStationPhone.Name = "textBoxStationPhone";
			this.textBoxStationPhone.TextChanged += new System.EventHandler(this.TextBoxStationTextChanged);
			// 
			// textBoxStationName
			// 
			resources.ApplyResources(this.textBoxStationName, "textBoxStationName");
			this.textBoxStationName.Name = "textBoxStationName";
			this.textBoxStationName.TextChanged += new System.EventHandler(this.TextBoxStationTextChanged);
			// 
			// label24
			// 
			resources.ApplyResources(this.label24, "label24");
			this.label24.Name = "label24";
			// 
			// label25
			// 
			resources.ApplyResources(this.label25, "label25");
			this.label25.Name = "label25";
			// 
			// label26
			// 
			resources.ApplyResources(this.label26, "label26");
			this.label26.Name = "label26";
			// 
			// textBoxStationContact
			// 
			resources.ApplyResources(this.textBoxStationContact, "textBoxStationContact");
			this.textBoxStationContact.Name = "textBoxStationContact";
			this.textBoxStationContact.TextChanged += new System.EventHandler(this.TextBoxStationTextChanged);
			// 
			// textBoxStationAddress
			// 
			this.textBoxStationAddress.AcceptsReturn = true;
			resources.ApplyResources(this.textBoxStationAddress, "textBoxStationAddress");
			this.textBoxStationAddress.Name = "textBoxStationAddress";
			this.textBoxStationAddress.TextChanged += new System.EventHandler(this.TextBoxStationTextChanged);
			// 
			// groupBoxFitter
			// 
			this.groupBoxFitter.Controls.Add(this.textBoxFitterName);
			this.groupBoxFitter.Controls.Add(this.label1);
			this.groupBoxFitter.Controls.Add(this.label2);
			this.groupBoxFitter.Controls.Add(this.label3);
			this.groupBoxFitter.Controls.Add(this.textBoxFitterContact);
			this.groupBoxFitter.Controls.Add(this.textBoxFitterAddress);
			this.groupBoxFitter.Controls.Add(this.label7);
			this.groupBoxFitter.Controls.Add(this.textBoxFitterPhone);
			this.groupBoxFitter.Controls.Add(this.label8);
			this.groupBoxFitter.Controls.Add(this.textBoxFitterFax);
			this.groupBoxFitter.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.groupBoxFitter, "groupBoxFitter");
			this.groupBoxFitter.Name = "groupBoxFitter";
			this.groupBoxFitter.TabStop = false;
			// 
			// textBoxFitterName
			// 
			resources.ApplyResources(this.textBoxFitterName, "textBoxFitterName");
			this.textBoxFitterName.Name = "textBoxFitterName";
			this.textBoxFitterName.TextChanged += new System.EventHandler(this.TextBoxFitterTextChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// textBoxFitterContact
			// 
			resources.ApplyResources(this.textBoxFitterContact, "textBoxFitterContact");
			this.textBoxFitterContact.Name = "textBoxFitterContact";
			this.textBoxFitterContact.TextChanged += new System.EventHandler(this.TextBoxFitterTextChanged);
			// 
			// textBoxFitterAddress
			// 
			this.textBoxFitterAddress.AcceptsReturn = true;
			resources.ApplyResources(this.textBoxFitterAddress, "textBoxFitterAddress");
			this.textBoxFitterAddress.Name = "textBoxFitterAddress";
			this.textBoxFitterAddress.TextChanged += new System.EventHandler(this.TextBoxFitterTextChanged);
			// 
			// label7
			// 
			resources.ApplyResources(this.label7, "label7");
			this.label7.Name = "label7";
			// 
			// textBoxFitterPhone
			// 
			resources.ApplyResources(this.textBoxFitterPhone, "textBoxFitterPhone");
			this.textBoxFitterPhone.Name = "textBoxFitterPhone";
			this.textBoxFitterPhone.TextChanged += new System.EventHandler(this.TextBoxFitterTextChanged);
			// 
			// label8
			// 
			resources.ApplyResources(this.label8, "label8");
			this.label8.Name = "label8";
			// 
			// textBoxFitterFax
			// 
			resources.ApplyResources(this.textBoxFitterFax, "textBoxFitterFax");
			this.textBoxFitterFax.Name = "textBoxFitterFax";
			this.textBoxFitterFax.TextChanged += new System.EventHandler(this.TextBoxFitterTextChanged);
			// 
			// groupBoxUtility
			// 
			this.groupBoxUtility.Controls.Add(this.textBoxUtilityName);
			this.groupBoxUtility.Controls.Add(this.label4);
			this.groupBoxUtility.Controls.Add(this.label5);
			this.groupBoxUtility.Controls.Add(this.label6);
			this.groupBoxUtility.Controls.Add(this.textBoxUtilityContact);
			this.groupBoxUtility.Controls.Add(this.textBoxUtilityAddress);
			this.groupBoxUtility.Controls.Add(this.label9);
			this.groupBoxUtility.Controls.Add(this.textBoxUtilityFax);
			this.groupBoxUtility.Controls.Add(this.label10);
			this.groupBoxUtility.Controls.Add(this.textBoxUtilityPhone);
			this.groupBoxUtility.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.groupBoxUtility, "groupBoxUtility");
			this.groupBoxUtility.Name = "groupBoxUtility";
			this.groupBoxUtility.TabStop = false;
			// 
			// textBoxUtilityName
			// 
			resources.ApplyResources(this.textBoxUtilityName, "textBoxUtilityName");
			this.textBoxUtilityName.Name = "textBoxUtilityName";
			this.textBoxUtilityName.TextChanged += new System.EventHandler(this.TextBoxUtilityTextChanged);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// textBoxUtilityContact
			// 
			resources.ApplyResources(this.textBoxUtilityContact, "textBoxUtilityContact");
			this.textBoxUtilityContact.Name = "textBoxUtilityContact";
			this.textBoxUtilityContact.TextChanged += new System.EventHandler(this.TextBoxUtilityTextChanged);
			// 
			// textBoxUtilityAddress
			// 
			this.textBoxUtilityAddress.AcceptsReturn = true;
			resources.ApplyResources(this.textBoxUtilityAddress, "textBoxUtilityAddress");
			this.textBoxUtilityAddress.Name = "textBoxUtilityAddress";
			this.textBoxUtilityAddress.TextChanged += new System.EventHandler(this.TextBoxUtilityTextChanged);
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// textBoxUtilityFax
			// 
			resources.ApplyResources(this.textBoxUtilityFax, "textBoxUtilityFax");
			this.textBoxUtilityFax.Name = "textBoxUtilityFax";
			this.textBoxUtilityFax.TextChanged += new System.EventHandler(this.TextBoxUtilityTextChanged);
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// textBoxUtilityPhone
			// 
			resources.ApplyResources(this.textBoxUtilityPhone, "textBoxUtilityPhone");
			this.textBoxUtilityPhone.Name = "textBoxUtilityPhone";
			this.textBoxUtilityPhone.TextChanged += new System.EventHandler(this.TextBoxUtilityTextChanged);
			// 
			// label14
			// 
			resources.ApplyResources(this.label14, "label14");
			this.label14.Name = "label14";
			// 
			// DataPanel
			// 
			this.Controls.Add(this.label14);
			this.Controls.Add(this.groupBoxInverter);
			this.Controls.Add(this.label12);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.groupBoxStation);
			this.Controls.Add(this.groupBoxFitter);
			this.Controls.Add(this.groupBoxUtility);
			this.Name = "DataPanel";
			this.groupBoxInverter.ResumeLayout(false);
			this.groupBoxInverter.PerformLayout();
			this.groupBoxStation.ResumeLayout(false);
			this.groupBoxStation.PerformLayout();
			this.groupBoxFitter.ResumeLayout(false);
			this.groupBoxFitter.PerformLayout();
			this.groupBoxUtility.ResumeLayout(false);
			this.groupBoxUtility.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public DataPanel(DataStep step)
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			this.InitializeComponent();

			// The handlers read _step, so it must be set before any box text changes; no text is
			// set between the end of InitializeComponent and this line.
			_step = step;
			// The boxes are refilled on every entry into the step rather than once here, so they
			// always show the step's current values.
			_step.Enter += this.StepEnter;
		}

		/// <summary>
		/// Each Text assignment below raises its group's TextChanged handler, which at once writes
		/// the whole group back to the step, trimmed. This is why all three addresses are read into
		/// locals before any box is set.
		/// </summary>
		private void StepEnter(object sender, EventArgs e)
		{
			FitterAddress fitter = _step.AddressFitter;
			UtilityAddress utility = _step.AddressUtility;
			StationAddress station = _step.AddressStation;

			this.textBoxFitterAddress.Text = fitter.Address;
			this.textBoxFitterName.Text = fitter.Company;
			this.textBoxFitterContact.Text = fitter.Contact;
			this.textBoxFitterFax.Text = fitter.Fax;
			this.textBoxFitterPhone.Text = fitter.Phone;

			this.textBoxUtilityAddress.Text = utility.Address;
			this.textBoxUtilityName.Text = utility.Company;
			this.textBoxUtilityContact.Text = utility.Contact;
			this.textBoxUtilityFax.Text = utility.Fax;
			this.textBoxUtilityPhone.Text = utility.Phone;

			this.textBoxStationAddress.Text = station.Address;
			this.textBoxStationName.Text = station.Company;
			this.textBoxStationContact.Text = station.Contact;
			this.textBoxStationPhone.Text = station.Phone;

			// The inverter boxes are read-only, so these four values flow only from the step to
			// the screen.
			this.textBoxInverterSerialNo.Text = _step.SerialNo.ToString();
			this.textBoxInverterArticleNo.Text = Const.GetArticleNoText(_step.ArticleNo);
			// Each " - " separator becomes a line break, so a name such as "A - B" shows on two
			// lines.
			this.textBoxInverterModel.Text = Const.GetProductName(_step.ArticleNo).Replace(" - ", "\r\n");
			this.textBoxInverterName.Text = _step.InverterName;
		}

		/// <summary>
		/// Rebuilds the installer address from all five boxes at once, whichever box changed.
		/// Surrounding blanks are dropped, so "  Name " is stored as "Name".
		/// </summary>
		private void TextBoxFitterTextChanged(object sender, EventArgs e)
		{
			FitterAddress fitter = _step.AddressFitter;
			fitter.Company = this.textBoxFitterName.Text.Trim();
			fitter.Contact = this.textBoxFitterContact.Text.Trim();
			fitter.Phone = this.textBoxFitterPhone.Text.Trim();
			fitter.Fax = this.textBoxFitterFax.Text.Trim();
			fitter.Address = this.textBoxFitterAddress.Text.Trim();
			// Writing the edited value back through the property stores it in the step even when
			// the property returns a copy.
			_step.AddressFitter = fitter;
		}

		/// <summary>
		/// Same as the installer handler, but this address has no fax field.
		/// </summary>
		private void TextBoxStationTextChanged(object sender, EventArgs e)
		{
			StationAddress station = _step.AddressStation;
			station.Company = this.textBoxStationName.Text.Trim();
			station.Contact = this.textBoxStationContact.Text.Trim();
			station.Phone = this.textBoxStationPhone.Text.Trim();
			station.Address = this.textBoxStationAddress.Text.Trim();
			_step.AddressStation = station;
		}

		/// <summary>
		/// Same pattern for the grid operator's five fields.
		/// </summary>
		private void TextBoxUtilityTextChanged(object sender, EventArgs e)
		{
			UtilityAddress utility = _step.AddressUtility;
			utility.Company = this.textBoxUtilityName.Text.Trim();
			utility.Contact = this.textBoxUtilityContact.Text.Trim();
			utility.Phone = this.textBoxUtilityPhone.Text.Trim();
			utility.Fax = this.textBoxUtilityFax.Text.Trim();
			utility.Address = this.textBoxUtilityAddress.Text.Trim();
			_step.AddressUtility = utility;
		}
	}
}
