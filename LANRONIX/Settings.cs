/*
 * Keeps the program settings as public fields and stores them with XmlSerializer in config.xml
 * under Program.AppDataPath. Load starts from a default instance and replaces it with the file's
 * contents when the file exists and parses. It then sets the protocol directory and creates it.
 * Save writes the whole object back and overwrites the file. The three address structs are stored
 * inside the settings and format themselves as text blocks for the protocol report.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace LANRONIX
{
	[Serializable]
	public class Settings
	{

		// configfile (full path)
		private static readonly string ConfigFile = Path.Combine(Program.AppDataPath, "config.xml");


		/// <summary>
		/// Laden der Programmeinstellungen.
		/// </summary>
		public static Settings Load()
		{
			// The field initializers below are the defaults. They apply when no file exists, and
			// XmlSerializer also keeps them for any element the file lacks.
			var settings = new Settings();

			if (File.Exists(ConfigFile))
			{
				var serializer = new XmlSerializer(typeof(Settings));

				using (var xmlReader = new XmlTextReader(ConfigFile))
				{
					// With no resolver, DTDs or entities that the file references are not fetched
					// from outside.
					xmlReader.XmlResolver = null;
					try
					{
						settings = (Settings) serializer.Deserialize(xmlReader);
					}
					catch (InvalidOperationException)
					{
						// XmlSerializer reports malformed or mismatching XML as
						// InvalidOperationException, so all settings fall back to defaults here.
						// The file itself stays as it is until the next Save.
						settings = new Settings();
					}
				}
			}


			// Pfade absolut machen
			settings.ProtocolPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Application.CompanyName + @"\" + Application.ProductName);
			// ProtocolPath is always overwritten just above, so any value the file holds for it is
			// ignored. CreateDirectory also creates missing parent folders.
			if (!Directory.Exists(settings.ProtocolPath))
			{
				Directory.CreateDirectory(settings.ProtocolPath);
			}

			return settings;
		}

		/// <summary>
		/// Speichern der Programmeinstellungen.
		/// </summary>
		public void Save()
		{
			var serializer = new XmlSerializer(typeof(Settings));

			// Passing false means the file is truncated and overwritten. The folder from
			// Program.AppDataPath must already exist, because StreamWriter does not create it.
			using (var writer = new StreamWriter(ConfigFile, false, System.Text.Encoding.UTF8))
			{
				var ns = new XmlSerializerNamespaces();
				ns.Add("Settings", "http://namespaces.example/lanronix/settings");
				serializer.Serialize(writer, this, ns);
			}
		}


		// language (culture code)
		public string Language = "en-GB";

		// tcp server (ip address or host name)
		public string TcpHostName = "";

		// tcp device bus address (0-254)
		public byte TcpBusAddress = 255;

		// serial port (1-255)
		public byte SerialPort = 1;

		// serial device bus address
		public byte SerialBusAddress = 255;

		// full path to protocol directory
		public string ProtocolPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Application.CompanyName + @"\" + Application.ProductName);

		// ens password
		public string EnsPassword = "";

		// evu password
		public string EvuPassword = "";

		// lv password
		public string EvuLvPassword = "";

		/// <summary>
		/// Address structs get null strings when they are missing from the file. Their ToString
		/// takes a null Contact, Address, Phone or Fax as empty.
		/// </summary>
		public UtilityAddress UtilityAddress;

		public FitterAddress FitterAddress;

		public StationAddress StationAddress;

		public ConnectionType Connection;
	}

	public enum ConnectionType
	{
		Tcp = 0,
		Serial = 1
	}

	[Serializable]
	public struct UtilityAddress
	{
		public string Company;

		public string Contact;

		public string Phone;

		public string Fax;

		public string Address;

		/// <summary>
		/// Builds the company line, optional contact and address lines, two line breaks, then at
		/// most one phone/fax line. For example, Phone "123" with an empty Fax gives the phone
		/// label from Localization followed by "123".
		/// </summary>
		public override string ToString()
		{
			var text = new System.Text.StringBuilder();

			text.Append(Company + "\n");

			if (!string.IsNullOrEmpty(Contact))
				text.Append(Contact + "\n");

			if (!string.IsNullOrEmpty(Address))
				text.Append(Address + "\n");

			text.Append("\n\n");

			// The three conditions exclude each other, and when both Phone and Fax are empty no
			// phone/fax line is written.
			if (!string.IsNullOrEmpty(Phone) && !string.IsNullOrEmpty(Fax))
				text.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{2} {0}, {3} {1}", Phone, Fax, Localization.StructsAddressPhone, Localization.StructsAddressFax);

			if (!string.IsNullOrEmpty(Phone) && string.IsNullOrEmpty(Fax))
				text.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{1} {0}", Phone, Localization.StructsAddressPhone);

			if (string.IsNullOrEmpty(Phone) && !string.IsNullOrEmpty(Fax))
				text.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{1} {0}", Fax, Localization.StructsAddressFax);

			return text.ToString();
		}

	}

	[Serializable]
	public struct FitterAddress
	{
		public string Company;

		public string Contact;

		public string Phone;
		public string Fax;

		public string Address;

		public override string ToString()
		{
			var text = new System.Text.StringBuilder();

			text.Append(Company + "\n");

			if (!string.IsNullOrEmpty(Contact))
				text.Append(Contact + "\n");

			if (!string.IsNullOrEmpty(Address))
				text.Append(Address + "\n");

			// Unlike UtilityAddress, only one line break comes before the phone/fax line.
			text.Append("\n");

			if (!string.IsNullOrEmpty(Phone) && !string.IsNullOrEmpty(Fax))
				text.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{2} {0}, {3} {1}", Phone, Fax, Localization.StructsAddressPhone, Localization.StructsAddressFax);

			if (!string.IsNullOrEmpty(Phone) && string.IsNullOrEmpty(Fax))
				text.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{1} {0}", Phone, Localization.StructsAddressPhone);

			if (string.IsNullOrEmpty(Phone) && !string.IsNullOrEmpty(Fax))
				text.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{1} {0}", Fax, Localization.StructsAddressFax);

			return text.ToString();
		}
	}

	[Serializable]
	public struct StationAddress
	{
		public string Company;

		public string Contact;

		public string Phone;

		public string Address;


		public override string ToString()
		{
			var text = new System.Text.StringBuilder();

			text.Append(Company + "\n");

			if (!string.IsNullOrEmpty(Contact))
				text.Append(Contact + "\n");

			if (!string.IsNullOrEmpty(Address))
				text.Append(Address + "\n");

			text.Append("\n");

			// There is no fax field, and this format call uses the current culture implicitly.
			if (!string.IsNullOrEmpty(Phone))
				text.AppendFormat("{1} {0}", Phone, Localization.StructsAddressPhone);

			return text.ToString();
		}
	}
}
