/*
 * Wraps one printer's information and the time of its last job, and writes them out as a
 * LogicalPrinter XML element. The constructor decides once, from the first port name and the
 * printer's registry key, whether the printer is a secure pull-print queue. It also tries to load
 * driver details and carries on with no driver if that fails. WriteXml then emits child elements
 * in a fixed order, adding IsFendeNor only for the secure case and the driver file elements only
 * when driver details were loaded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using ElteLix.Library;

using Microsoft.Win32;

namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Represents a logical printer.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames")]
	internal class LogicalPrinterInfo
	{
		#region Fields

		private ElteLix.Library.DriverInformation driver;
		private DateTime lastJobTime;
		private PrinterInformation printerInfo;
		private readonly bool isSecurePullPrint;

		#endregion

		#region Constructors

		public LogicalPrinterInfo(PrinterInformation printerInfo, DateTime lastJobTime)
		{
			if (printerInfo == null)
			{
				throw new ArgumentNullException("printerInfo");
			}
			this.printerInfo = printerInfo;
			this.lastJobTime = lastJobTime;
			// printerInfo is stored before GetDriverInformation runs because that method reads the
			// field rather than an argument.
			this.isSecurePullPrint = DetectSecurePullPrint(printerInfo);
			GetDriverInformation();
		}

		#endregion
		#region Private methods and properties

		private bool DetectSecurePullPrint(PrinterInformation printerInfo)
		{
			string printerName = printerInfo.UnqualifiedPrinterName;
			if (string.IsNullOrWhiteSpace(printerName))
			{
				return false;
			}
			// Only the first port counts; a null or empty port list gives an empty name, which
			// matches none of the rules below.
			string portName = printerInfo.PortNames?.FirstOrDefault() ?? string.Empty;

			// These port checks are ordinal, so case matters: the fixed port name alone is enough,
			// while the NUL: port also needs the DirectPrintTag value.
			if (StringComparer.Ordinal.Equals(portName, "SecureDeliveryPort")
				|| (StringComparer.Ordinal.Equals(portName, "NUL:") && HasMpsManageQueueTag(printerName, "DirectPrintTag")))
			{
				return true;
			}
			// WSD- ports match case-insensitively and need either tag; for example, a port named
			// wsd-1234 with only FendeNorTag present yields true.
			if (portName.StartsWith("WSD-", StringComparison.OrdinalIgnoreCase) && HasMpsManageQueueTag(printerName, "FendeNorTag", "DirectPrintTag"))
			{
				return true;
			}
			return false;
		}

		private bool HasMpsManageQueueTag(string printerName, params string[] tags)
		{
			try
			{
				string subKeyName = "SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\" + printerName + "\\MPS-ManagedQueue";
				using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(subKeyName, false))
				{
					if (regKey == null)
					{
						return false;
					}
					// Any is evaluated inside the using block, so every lookup runs while the key
					// is still open; a tag counts when its value exists, whatever it holds.
					return tags.Any((string tag) => regKey.GetValue(tag) != null);
				}
			}
			catch (Exception ex)
			{
				// Any registry failure is logged and treated as no tag being present.
				Log.ReportError("[HasMpsManageQueueTag] Ignore error {0}", ex.Message);
			}
			return false;
		}

		private void GetDriverInformation()
		{
			try
			{
				this.driver = this.printerInfo.GetDriverInformation();
			}
			catch (Exception exc)
			{
				// On failure driver stays null, so WriteXml skips the driver file elements and the
				// Driver property returns null.
				Log.ReportError("Failed to retrieve driver information for printer '{0}', but will continue processing.  {1}", this.printerInfo.QualifiedPrinterName, exc.Message);
				Log.ReportException(exc);
			}
		}

		private static string NullToEmpty(string s)
		{
			return (s == null ? string.Empty : s);
		}

		#endregion
		#region Public methods and properties

		/// <summary>
		/// Writes the current LogicalPrinter to the supplied XmlWriter.
		/// </summary>
		/// <param name="xmlWriter"></param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This is a private function and its caller has already validated all arguments.")]
		public void WriteXml(XmlWriter xmlWriter)
		{
			if (xmlWriter == null)
			{
				throw new ArgumentNullException("xmlWriter");
			}
			xmlWriter.WriteStartElement(NamespaceConstants.LogicalPrinterElementName, NamespaceConstants.LogicalPrinter);
			xmlWriter.WriteAttributeString("Version", NamespaceConstants.LogicalPrinterSchemaVersion70); 

			xmlWriter.WriteElementString("FirstTransactionDate", System.Xml.XmlConvert.ToString(this.lastJobTime, System.Xml.XmlDateTimeSerializationMode.Local));
			xmlWriter.WriteElementString("LastTransactionDate", System.Xml.XmlConvert.ToString(this.lastJobTime, System.Xml.XmlDateTimeSerializationMode.Local));

			if (ClusterInformation.IsClusterServer)
			{
				xmlWriter.WriteElementString("PrinterName", this.printerInfo.QualifiedPrinterName);
			}
			else
			{
				xmlWriter.WriteElementString("PrinterName", this.printerInfo.UnqualifiedPrinterName);
			}

			List<string> listPortNames = new List<string>(this.printerInfo.PortNames);
			// Ports are joined with commas; for example, LPT1: and FILE: become LPT1:,FILE:.
			xmlWriter.WriteElementString("PortName", string.Join(",", listPortNames.ToArray()));
			// The IsFendeNor element is left out altogether for ordinary printers instead of
			// being written as false.
			if (isSecurePullPrint)
			{
				xmlWriter.WriteElementString("IsFendeNor", "true");
			}

			string sharePrinterName = string.Empty;
			// The share name is written only when bit value 8 is set in Attributes; for example,
			// 0x48 qualifies and 0x40 does not. Otherwise ShareName is written as an empty
			// element.
			if (8 == (8 & (int)this.printerInfo.Attributes))
			{
				sharePrinterName = this.printerInfo.ShareName.ToUpper(CultureInfo.InvariantCulture);
			}
			xmlWriter.WriteElementString("ShareName", sharePrinterName);

			string serverName = NullToEmpty(this.printerInfo.ServerName).ToUpper(CultureInfo.InvariantCulture);
			xmlWriter.WriteElementString("ServerName", serverName);
			xmlWriter.WriteElementString("Location", NullToEmpty(this.printerInfo.Location));
			// Carriage returns and line feeds each become a space, so a CRLF pair turns into two
			// spaces.
			string comment = NullToEmpty(this.printerInfo.Comment).Replace('\r', ' ').Replace('\n', ' ');
			xmlWriter.WriteElementString("Comments", comment);
			xmlWriter.WriteElementString("Attributes", XmlConvert.ToString((int)this.printerInfo.Attributes));
			xmlWriter.WriteElementString("ColorCapable", XmlConvert.ToString(this.printerInfo.ColorCapable));
			xmlWriter.WriteElementString("DriverName", NullToEmpty(this.printerInfo.DriverName));
			if (this.driver != null)
			{
				xmlWriter.WriteElementString("DriverFileName", this.driver.DriverPath);
				xmlWriter.WriteElementString("DriverDataFileName", Path.GetFileName(this.driver.DataFile));
			}
			xmlWriter.WriteElementString("PrintProcessorName", NullToEmpty(this.printerInfo.PrintProcessor));

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Gets the DriverInfo instance associated with the printer.
		/// </summary>
		public ElteLix.Library.DriverInformation Driver
		{
			get { return this.driver; }
		}

		#endregion
	}
}
