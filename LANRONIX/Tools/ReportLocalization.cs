/*
 * Loads an embedded report definition and replaces the design-time text of Value, ToolTip and
 * Label elements that carry rd:LocID with resource strings keyed by that ID. It returns the
 * changed XML as a reader for the report viewer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml;

namespace LANRONIX.Tools
{
	static class ReportLocalization
	{
		// um die vielen sprachabhängigen Report-Varianten zu vermeiden, können Reports mit simplen Ausdrücken wie
		// =iif(Parameters!Language.Value = "DE", "Eigentümer (falls vom Anlagenbetreiber verschieden)", Parameters!LanguageController.Value.GetString("PlantOwner", Parameters!Language.Value))
		// unterlegt werden. Diese Methode analysiert daraufhin den Report und erstellt eine lokalisierte Version.
		// Die Ausdrücke sind somit ein Beitrag zum Rapid-Prototyping, wobei der Entwickler auf die Vollständigkeit achten muss.
		// Grundlage sind die vom Visual Report Designer eingefügten rd:LocID Attribute.
		public static TextReader GetLocalizedReport(string reportResource, string localizationResource)
		{
			// Report-XML-Stream aus Assembly
			var reportStream = typeof(Program).Assembly.GetManifestResourceStream(reportResource);

			// mit dieser Ressource werden Übersetzungen bezogen
			var localization = new ResourceManager(localizationResource, typeof(Program).Assembly);

			// in diesem XmlDocument wird der Report geladen und analysiert/geändert
			var doc = new XmlDocument();
			doc.XmlResolver = null;
			try
			{
				using (reportStream)
					doc.Load(reportStream);
			}
			catch (XmlException)
			{
				// Callers get null rather than an exception when the report XML is malformed.
				return null;
			}

			// mit diesem XmlNamespaceManager lässt sich doc.SelectNodes() bemühen
			var nsmgr = new XmlNamespaceManager(doc.NameTable);
			// Elements are matched only in the 2008/01 report definition namespace. A report in
			// another schema version yields no matches and comes back unchanged.
			nsmgr.AddNamespace("nm", "http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition");
			nsmgr.AddNamespace("rd", "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner");

			// Report-Knoten anhand des rd:LocID-Attribut lokalisierten Texten einer Ressource ersetzen
			var allNodes = from nodeName in new[] {"Value", "ToolTip", "Label"}
						   from node in doc.DocumentElement.SelectNodes(string.Format(CultureInfo.InvariantCulture, "//nm:{0}[@rd:LocID]", nodeName), nsmgr).Cast<XmlNode>()
						   where !string.IsNullOrEmpty(node.InnerText) && !node.InnerText.StartsWith("=", StringComparison.Ordinal)
						   select node;
			// Empty texts and expressions starting with "=" are filtered out above, so iif
			// expressions are left for the report engine to evaluate.
			foreach (var node in allNodes)
			{
				try
				{
					var text = localization.GetString(node.Attributes["rd:LocID"].Value);
					// A missing key or an empty translation leaves the design-time text in place.
					if (!string.IsNullOrEmpty(text))
					{
						node.InnerText = text;
					}
				}
				catch (InvalidOperationException)
				{
					// kann z.B. vorkommen wenn kein einziges Wort übersetzt wird
				}
			}

			// The OuterXml of the root element drops the XML declaration, and the reader holds the
			// whole document in memory.
			return new StringReader(doc.DocumentElement.OuterXml);
		}
	}
}
