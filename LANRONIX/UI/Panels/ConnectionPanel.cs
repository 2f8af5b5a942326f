/*
 * Shows the connection page and copies each edit straight into the ConnectionStep it was built
 * with. Each time the step raises Enter, the controls are reloaded from the step's values; those
 * assignments fire the same change handlers, which write the values back. The two radio buttons
 * choose between the host-name and bus-address group and the serial-port and bus-address group.
 * The checked button enables its own group, disables the other, and records the choice as the
 * step's connection type.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using LANRONIX.Wizard;
using LANRONIX.Wizard.Steps;

namespace LANRONIX.UI.Panels
{
    /// <summary>
    /// Page that asks for connection type and address(es).
    /// </summary>
    class ConnectionPanel : WizardPanel
    {
        GroupBox groupBox1;
        Label label12;
        Label label11;
        IContainer components;
        ComboBox comboBoxBusAddress;
        TextBox textBoxHostName;
        RadioButton radioButtonTcpIp;
        RadioButton radioButtonSerial;
        ComboBox comboBoxSerialBusAddress;
        ComboBox comboBoxSerialPort;
        Label labelSerialInfo;
        Label labelSerialPort;
        Label labelSerialBusAddress;
        Label labelTcpInfo;
        Label labelHostName;
        Label labelBusAddress;
        /// <summary>
        /// Shared model for this page; every handler reads from it or writes to it.
        /// </summary>
        readonly ConnectionStep _step;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionPanel));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.comboBoxSerialPort = new System.Windows.Forms.ComboBox();
            this.labelSerialInfo = new System.Windows.Forms.Label();
            this.comboBoxSerialBusAddress = new System.Windows.Forms.ComboBox();
            this.labelSerialPort = new System.Windows.Forms.Label();
            this.labelSerialBusAddress = new System.Windows.Forms.Label();
            this.radioButtonSerial = new System.Windows.Forms.RadioButton();
            this.radioButtonTcpIp = new System.Windows.Forms.RadioButton();
            this.labelTcpInfo = new System.Windows.Forms.Label();
            this.comboBoxBusAddress = new System.Windows.Forms.ComboBox();
            this.textBoxHostName = new System.Windows.Forms.TextBox();
            this.labelHostName = new System.Windows.Forms.Label();
            this.labelBusAddress = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.comboBoxSerialPort);
            this.groupBox1.Controls.Add(this.labelSerialInfo);
            this.groupBox1.Controls.Add(this.comboBoxSerialBusAddress);
            this.groupBox1.Controls.Add(this.labelSerialPort);
            this.groupBox1.Controls.Add(this.labelSerialBusAddress);
            this.groupBox1.Controls.Add(this.radioButtonSerial);
            this.groupBox1.Controls.Add(this.radioButtonTcpIp);
            this.groupBox1.Controls.Add(this.labelTcpInfo);
            this.groupBox1.Controls.Add(this.comboBoxBusAddress);
            this.groupBox1.Controls.Add(this.textBoxHostName);
            this.groupBox1.Controls.Add(this.labelHostName);
            this.groupBox1.Controls.Add(this.labelBusAddress);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // comboBoxSerialPort
            // 
            resources.ApplyResources(this.comboBoxSerialPort, "comboBoxSerialPort");
            this.comboBoxSerialPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSerialPort.Name = "comboBoxSerialPort";
            this.comboBoxSerialPort.SelectedIndexChanged += new System.EventHandler(this.ComboBoxSerialPortSelectedIndexChanged);
            // 
            // labelSerialInfo
            // 
            resources.ApplyResources(this.labelSerialInfo, "labelSerialInfo");
            this.labelSerialInfo.Name = "labelSerialInfo";
            // 
            // comboBoxSerialBusAddress
            // 
            resources.ApplyResources(this.comboBoxSerialBusAddress, "comboBoxSerialBusAddress");
            this.comboBoxSerialBusAddress.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSerialBusAddress.Name = "comboBoxSerialBusAddress";
            this.comboBoxSerialBusAddress.SelectedIndexChanged += new System.EventHandler(this.ComboBoxSerialBusAddressSelectedIndexChanged);
            // 
            // labelSerialPort
            // 
            resources.ApplyResources(this.labelSerialPort, "labelSerialPort");
            this.labelSerialPort.Name = "labelSerialPort";
            // 
            // labelSerialBusAddress
            // 
            resources.ApplyResources(this.labelSerialBusAddress, "labelSerialBusAddress");
            this.labelSerialBusAddress.Name = "labelSerialBusAddress";
            // 
            // radioButtonSerial
            // 
            resources.ApplyResources(this.radioButtonSerial, "radioButtonSerial");
            this.radioButtonSerial.Name = "radioButtonSerial";
            this.radioButtonSerial.CheckedChanged += new System.EventHandler(this.RadioButtonSerialCheckedChanged);
            // 
            // radioButtonTcpIp
            // 
            resources.ApplyResources(this.radioButtonTcpIp, "radioButtonTcpIp");
            this.radioButtonTcpIp.Checked = true;
            this.radioButtonTcpIp.Name = "radioButtonTcpIp";
            this.radioButtonTcpIp.TabStop = true;
            this.radioButtonTcpIp.CheckedChanged += new System.EventHandler(this.RadioButtonTcpIpCheckedChanged);
            // 
            // labelTcpInfo
            // 
            resources.ApplyResources(this.labelTcpInfo, "labelTcpInfo");
            this.labelTcpInfo.Name = "labelTcpInfo";
            // 
            // comboBoxBusAddress
            // 
            resources.ApplyResources(this.comboBoxBusAddress, "comboBoxBusAddress");
            this.comboBoxBusAddress.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBusAddress.Name = "comboBoxBusAddress";
            this.comboBoxBusAddress.SelectedIndexChanged += new System.EventHandler(this.ComboBoxBusAddressSelectedIndexChanged);
            // 
            // textBoxHostName
            // 
            resources.ApplyResources(this.textBoxHostName, "textBoxHostName");
            this.textBoxHostName.Name = "textBoxHostName";
            this.textBoxHostName.TextChanged += new System.EventHandler(this.TextBoxHostNameTextChanged);
            // 
            // labelHostName
            // 
            resources.ApplyResources(this.labelHostName, "labelHostName");
            this.labelHostName.Name = "labelHostName";
            // 
            // labelBusAddress
            // 
            resources.ApplyResources(this.labelBusAddress, "labelBusAddress");
            this.labelBusAddress.Name = "labelBusAddress";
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
            // ConnectionPanel
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label11);
            this.Name = "ConnectionPanel";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        public ConnectionPanel(ConnectionStep step)
        {
            InitializeComponent();
            _step = step;
            _step.Enter += StepEnter;
            // The designer checks TCP/IP before its handler is attached; unchecked here, StepEnter's
            // check runs the handler, which greys the other group.
            radioButtonTcpIp.Checked = false;

            // Bus address lists hold 1 to 220 plus 255 as invariant-culture strings. The strings
            // built in StepEnter therefore match items exactly, and the handlers can parse the
            // selected item back into a byte.
            for (int i = 1; i <= 220; ++i)
                comboBoxBusAddress.Items.Add(i.ToString(CultureInfo.InvariantCulture));
            comboBoxBusAddress.Items.Add(255.ToString(CultureInfo.InvariantCulture));

            // Port names are read from the system once, at construction, and sorted as strings, so
            // COM10 is listed before COM2.
            foreach (string portName in SerialPort.GetPortNames().OrderBy(_ => _))
                comboBoxSerialPort.Items.Add(portName);

            for (int i = 1; i <= 220; ++i)
                comboBoxSerialBusAddress.Items.Add(i.ToString(CultureInfo.InvariantCulture));
            comboBoxSerialBusAddress.Items.Add(255.ToString(CultureInfo.InvariantCulture));
        }

        void TextBoxHostNameTextChanged(object sender, EventArgs e)
        {
            _step.TcpHostName = textBoxHostName.Text;
        }

        void ComboBoxBusAddressSelectedIndexChanged(object sender, EventArgs e)
        {
            _step.TcpBusAddress = byte.Parse(comboBoxBusAddress.SelectedItem.ToString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reloading the controls triggers TextChanged, SelectedIndexChanged and CheckedChanged, so
        /// the step receives its own values back. A radio button runs its handler only if its
        /// checked state actually changes.
        /// </summary>
        void StepEnter(object sender, EventArgs e)
        {
            textBoxHostName.Text = _step.TcpHostName;
            comboBoxBusAddress.SelectedItem = _step.TcpBusAddress.ToString(CultureInfo.InvariantCulture);
            // Rebuilds the port name from the stored number; for example, 3 selects COM3.
            comboBoxSerialPort.SelectedItem = "COM" + _step.SerialPort.ToString(CultureInfo.InvariantCulture);
            comboBoxSerialBusAddress.SelectedItem = _step.SerialBusAddress.ToString(CultureInfo.InvariantCulture);

            if (_step.Connection == ConnectionType.Tcp)
                radioButtonTcpIp.Checked = true;
            else
                radioButtonSerial.Checked = true;
        }

        /// <summary>
        /// Only the button becoming checked acts; the one being unchecked also raises
        /// CheckedChanged and returns here.
        /// </summary>
        void RadioButtonTcpIpCheckedChanged(object sender, EventArgs e)
        {
            if (!radioButtonTcpIp.Checked) return;

            labelBusAddress.Enabled = true;
            labelHostName.Enabled = true;
            labelTcpInfo.Enabled = true;
            textBoxHostName.Enabled = true;
            comboBoxBusAddress.Enabled = true;
            labelSerialBusAddress.Enabled = false;
            labelSerialPort.Enabled = false;
            labelSerialInfo.Enabled = false;
            comboBoxSerialBusAddress.Enabled = false;
            comboBoxSerialPort.Enabled = false;

            _step.Connection = ConnectionType.Tcp;
        }

        void RadioButtonSerialCheckedChanged(object sender, EventArgs e)
        {
            if (!radioButtonSerial.Checked) return;

            labelBusAddress.Enabled = false;
            labelHostName.Enabled = false;
            labelTcpInfo.Enabled = false;
            textBoxHostName.Enabled = false;
            comboBoxBusAddress.Enabled = false;
            labelSerialBusAddress.Enabled = true;
            labelSerialPort.Enabled = true;
            labelSerialInfo.Enabled = true;
            comboBoxSerialBusAddress.Enabled = true;
            comboBoxSerialPort.Enabled = true;

            _step.Connection = ConnectionType.Serial;
        }

        /// <summary>
        /// Stores only the number after "COM", so COM7 becomes 7; a name without the COM prefix
        /// stores 0.
        /// </summary>
        void ComboBoxSerialPortSelectedIndexChanged(object sender, EventArgs e)
        {
            string portName = comboBoxSerialPort.SelectedItem.ToString();
            if (portName.StartsWith("COM"))
                _step.SerialPort = byte.Parse(portName.Substring(3));
            else
                _step.SerialPort = 0;
        }

        void ComboBoxSerialBusAddressSelectedIndexChanged(object sender, EventArgs e)
        {
            _step.SerialBusAddress = byte.Parse(comboBoxSerialBusAddress.SelectedItem.ToString(), CultureInfo.InvariantCulture);
        }
    }
}
