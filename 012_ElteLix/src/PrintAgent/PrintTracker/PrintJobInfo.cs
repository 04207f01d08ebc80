/*
 * Holds one spooled print job's details, its spool file name and a GUID, and writes them as a
 * PrintJob XML element. WriteXml writes the identity, user, time, size and name fields first. It
 * then writes a nested GDI info element holding the page count, the DevMode fields bitmask and one
 * child for each setting whose bit is set. Page layout values come last, and only when the job
 * reports them valid. The two closing WriteEndElement calls must stay paired with the two start
 * calls, so the nested element closes before PrintJob does.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;

using ElteLix.Library;

namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Represents a Print Job.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames")]
	internal class PrintJobInfo
	{
		#region Fields
        private Guid jobGuid;
		private PrintJobInformation jobInfo;
		private string spoolFileName;

		/// <summary>
		/// These are compared against raw DevMode values so that the collate, color and duplex
		/// settings are written as 0 or 1 flags.
		/// </summary>
		private const int DMCOLLATE_TRUE = 1;
		private const int DMCOLOR_COLOR = 2;
		private const int DMDUP_SIMPLEX = 1;
		private const int DMDUP_HORIZONTAL = 3;

		#endregion
		#region Constructors

		/// <summary>
		/// The constructor only validates and stores its arguments; the caller supplies the GUID,
		/// and JobGuid exposes it unchanged.
		/// </summary>
		public PrintJobInfo(PrintJobInformation jobInfo, string spoolFileName, Guid jobGuid)
		{
			if (jobInfo == null)
			{
				throw new ArgumentNullException("jobInfo");
			}
			// A null or empty spool file name is rejected, since it is written as the job's file
			// name element.
			if (String.IsNullOrEmpty(spoolFileName))
			{
				throw new ArgumentException(String.Format(
					CultureInfo.CurrentCulture,
					Resources.SR.ArgumentMustNotBeEmpty,
					"spoolFileName"), "spoolFileName");
			}
			this.jobInfo = jobInfo;
            this.jobGuid = jobGuid;
			this.spoolFileName = spoolFileName;
		}
		#endregion

		#region Public methods and properties
		/// <summary>
		/// Wwrites the current PrintJobInfo to the supplied XmlWriter.
		/// </summary>
		/// <param name="xmlWriter"></param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "This is a private function and its caller has already validated all arguments.")]
		public void WriteXml(XmlWriter xmlWriter)
		{
			if (xmlWriter == null)
			{
				throw new ArgumentNullException("xmlWriter");
			}
			xmlWriter.WriteStartElement(NamespaceConstants.PrintJobElementName, NamespaceConstants.PrintJob);
			// The Version attribute ties the element to the 7.4 job schema string.
			xmlWriter.WriteAttributeString(PrintTrackerConstants.VersionAttributeName, NamespaceConstants.PrintJobSchemaVersion74);

            // The GUID is written in its default hyphenated string form.
            xmlWriter.WriteElementString(PrintTrackerConstants.JobGuidXmlTag, this.jobGuid.ToString());
            xmlWriter.WriteElementString(PrintTrackerConstants.UserNameXmlTag, this.jobInfo.UserName);
            xmlWriter.WriteElementString(PrintTrackerConstants.DomainNameXmlTag, this.jobInfo.UserDomainName);
            // The submission time appears twice from the same UTC value: once converted to local
            // time with an offset and once as UTC.
            xmlWriter.WriteElementString(PrintTrackerConstants.JobTimeXmlTagLocal, XmlConvert.ToString(this.jobInfo.SubmittedUtc, XmlDateTimeSerializationMode.Local));
            xmlWriter.WriteElementString(PrintTrackerConstants.JobTimeXmlTagUtc, XmlConvert.ToString(this.jobInfo.SubmittedUtc, XmlDateTimeSerializationMode.Utc));
            // Size is rounded up to whole KiB: 0 gives 0, 1 and 1024 give 1, and 1025 gives 2.
            xmlWriter.WriteElementString(PrintTrackerConstants.JobSizeXmlTag, XmlConvert.ToString((this.jobInfo.Size + 1023) / 1024));
            xmlWriter.WriteElementString(PrintTrackerConstants.JobNameXmlTag, this.jobInfo.DocumentName);
            xmlWriter.WriteElementString(PrintTrackerConstants.JobFileNameXmlTag, this.spoolFileName);
            xmlWriter.WriteElementString(PrintTrackerConstants.JobDataTypeTag, this.jobInfo.DataType);
            // The machine name is uppercased with the invariant culture so the value does not
            // depend on the current locale.
            xmlWriter.WriteElementString(PrintTrackerConstants.MachineNameTag, Environment.MachineName.ToUpper(CultureInfo.InvariantCulture));

            xmlWriter.WriteStartElement(PrintTrackerConstants.JobGDIInfoElement);
            {
                // The larger of pages printed and total pages is reported; for example, 3 printed
                // of 5 total gives 5, and 7 printed with a total of 0 gives 7.
                xmlWriter.WriteElementString(PrintTrackerConstants.DevModePagesXmlTag, XmlConvert.ToString(Math.Max(this.jobInfo.PagesPrinted, this.jobInfo.TotalPages)));

                // The DevMode is read once into a local and reused for every setting below.
                DevMode devMode = this.jobInfo.DevMode;
                // With no fields set, only a 0 bitmask is written and none of the setting elements
                // follow.
                if (DevModeFields.None == devMode.Fields)
                {
                    // This job does not need a devmode.  This is a valid condition, and we'll
                    // store that with the flag.
                    xmlWriter.WriteElementString(PrintTrackerConstants.DevModeFieldsXmlTag, "0");
                }
                else
                {
                    DevModeFields fields = devMode.Fields;
                    xmlWriter.WriteElementString(PrintTrackerConstants.DevModeFieldsXmlTag, XmlConvert.ToString((int)fields));
                    // Each setting is written only when its bit is set in the bitmask, and the
                    // checks run in a fixed order, which fixes the order of the child elements.
                    if (PrintTrackerConstants.OrientationDevModeFieldValue ==
                        (PrintTrackerConstants.OrientationDevModeFieldValue & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeOrientationXmlTag, XmlConvert.ToString(devMode.Orientation));
                    }
                    if (PrintTrackerConstants.PaperSizeDevModeFieldValue ==
                        (PrintTrackerConstants.PaperSizeDevModeFieldValue & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModePaperSizeXmlTag, XmlConvert.ToString(devMode.PaperSize));
                    }
                    if (PrintTrackerConstants.PaperLengthDevModeFieldValue ==
                        (PrintTrackerConstants.PaperLengthDevModeFieldValue & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModePaperLengthXmlTag, XmlConvert.ToString(devMode.PaperLength));
                    }
                    if (PrintTrackerConstants.PaperWidthDevModeFieldValue ==
                        (PrintTrackerConstants.PaperWidthDevModeFieldValue & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModePaperWidthXmlTag, XmlConvert.ToString(devMode.PaperWidth));
                    }
                    if (PrintTrackerConstants.ScaleDevModeFieldValue ==
                        (PrintTrackerConstants.ScaleDevModeFieldValue & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeScaleXmlTag, XmlConvert.ToString(devMode.Scale));
                    }
                    if (PrintTrackerConstants.CopiesDevModeFieldValue ==
                        (PrintTrackerConstants.CopiesDevModeFieldValue & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeCopiesXmlTag, XmlConvert.ToString(devMode.Copies));
                    }
                    if (PrintTrackerConstants.DefaultSourceDevModeFieldValue ==
                        (PrintTrackerConstants.DefaultSourceDevModeFieldValue & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeDefaultSourceXmlTag, XmlConvert.ToString(devMode.DefaultSource));
                    }
                    if (PrintTrackerConstants.PrintQualityDevModeFieldValue ==
                        (PrintTrackerConstants.PrintQualityDevModeFieldValue & (int)fields))
                    {
                        // Negative print quality values are written as 0 (for example, -3 becomes
                        // 0), while positive values pass through unchanged.
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModePrintQualityXmlTag, XmlConvert.ToString((devMode.PrintQuality < 0 ? (short)0 : devMode.PrintQuality)));
                    }
                    if (PrintTrackerConstants.ColorDevModeFieldValue ==
                        (PrintTrackerConstants.ColorDevModeFieldValue & (int)fields))
                    {
                        // Color is 1 only when the DevMode value equals DMCOLOR_COLOR; any other
                        // value gives 0.
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeColorXmlTag, XmlConvert.ToString((DMCOLOR_COLOR == devMode.Color ? 1 : 0)));
                    }
                    if (PrintTrackerConstants.DuplexDevModeFieldValue ==
                        (PrintTrackerConstants.DuplexDevModeFieldValue & (int)fields))
                    {
                        // Duplex is 1 for any value other than DMDUP_SIMPLEX, and Tumble is 1 only
                        // for DMDUP_HORIZONTAL: a value of 1 gives 0 and 0, 2 gives 1 and 0, and 3
                        // gives 1 and 1.
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeDuplexXmlTag, XmlConvert.ToString((DMDUP_SIMPLEX != devMode.Duplex) ? 1 : 0));
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeTumbleXmlTag, XmlConvert.ToString((DMDUP_HORIZONTAL == devMode.Duplex) ? 1 : 0));
                    }
                    if (PrintTrackerConstants.PrintQualityDevModeFieldValue ==
                        (PrintTrackerConstants.PrintQualityDevModeFieldValue & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeXResolutionXmlTag, XmlConvert.ToString((devMode.PrintQuality < 0 ? (short)0 : devMode.PrintQuality)));
                    }
                    if (PrintTrackerConstants.YResolutionDevModeFieldValue ==
                        (PrintTrackerConstants.YResolutionDevModeFieldValue & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeYResolutionXmlTag, XmlConvert.ToString(devMode.YResolution));
                    }
                    if (PrintTrackerConstants.TrueTypeOptionDevModeFieldValue ==
                        (PrintTrackerConstants.TrueTypeOptionDevModeFieldValue & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeTtOptionXmlTag, XmlConvert.ToString(devMode.TrueTypeOption));
                    }
                    if (PrintTrackerConstants.CollateDevModeFieldValue ==
                        (PrintTrackerConstants.CollateDevModeFieldValue & (int)fields))
                    {
                        // Collate is 1 only when the DevMode value equals DMCOLLATE_TRUE.
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeCollateXmlTag, XmlConvert.ToString((DMCOLLATE_TRUE == devMode.Collate ? 1 : 0)));
                    }
                    if (PrintTrackerConstants.FormNameDevModeFieldValue ==
                        (PrintTrackerConstants.FormNameDevModeFieldValue & (int)fields))
                    {
                        // FormName is written as text as it stands, unlike the numeric settings,
                        // which go through XmlConvert.
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeFormNameXmlTag, devMode.FormName);
                    }
                    // Media type is written only when bit 0x2000000 is set in the fields bitmask.
                    if (0x2000000 == (0x2000000 & (int)fields))
                    {
                        xmlWriter.WriteElementString(PrintTrackerConstants.DevModeMediaTypeXmlTag, XmlConvert.ToString(devMode.MediaType));
                    }
                }

                // Pages per side and page order flags are written only when the job marks them as
                // valid, whether or not a DevMode was present.
                if (this.jobInfo.AttributeInfoIsValid)
                {
                    xmlWriter.WriteElementString(PrintTrackerConstants.AttributeInfoPagesPerSideXmlTag, XmlConvert.ToString(this.jobInfo.AttributeInfoPagesPerSide));
                    xmlWriter.WriteElementString(PrintTrackerConstants.AttributeInfoPageOrderFlagsXmlTag, XmlConvert.ToString(this.jobInfo.AttributeInfoPageOrderFlags));
                }
            }

            // This closes the GDI info element; the next call closes PrintJob itself.
            xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
		}
        #endregion

        #region Public Properties
        /// <summary>
        /// JobGuid returns the value given to the constructor, the same one written in the GUID
        /// element.
        /// </summary>
        public Guid JobGuid
        {
            get { return this.jobGuid; }
        }

        #endregion
    }
}
