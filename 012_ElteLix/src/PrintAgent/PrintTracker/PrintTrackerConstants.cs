namespace ElteLix.PrintAgent.PrintTracker
{
	/// <summary>
	/// Element and attribute names of the PrintJob record, and the DEVMODE dmFields bits it tests.
	/// </summary>
	internal static class PrintTrackerConstants
	{
		#region Xml names
		public const string VersionAttributeName = "Version";
		public const string JobGuidXmlTag = "JobGuid";
		public const string UserNameXmlTag = "UserName";
		public const string DomainNameXmlTag = "DomainName";
		public const string JobTimeXmlTagLocal = "JobTime";
		public const string JobTimeXmlTagUtc = "JobTimeUtc";
		public const string JobSizeXmlTag = "JobSize";
		public const string JobNameXmlTag = "JobName";
		public const string JobFileNameXmlTag = "JobFileName";
		public const string JobDataTypeTag = "DataType";
		public const string MachineNameTag = "MachineName";
		public const string JobGDIInfoElement = "GDIInfo";
		public const string DevModePagesXmlTag = "Pages";
		public const string DevModeFieldsXmlTag = "Fields";
		public const string DevModeOrientationXmlTag = "Orientation";
		public const string DevModePaperSizeXmlTag = "PaperSize";
		public const string DevModePaperLengthXmlTag = "PaperLength";
		public const string DevModePaperWidthXmlTag = "PaperWidth";
		public const string DevModeScaleXmlTag = "Scale";
		public const string DevModeCopiesXmlTag = "Copies";
		public const string DevModeDefaultSourceXmlTag = "DefaultSource";
		public const string DevModePrintQualityXmlTag = "PrintQuality";
		public const string DevModeColorXmlTag = "Color";
		public const string DevModeDuplexXmlTag = "Duplex";
		public const string DevModeTumbleXmlTag = "Tumble";
		public const string DevModeXResolutionXmlTag = "XResolution";
		public const string DevModeYResolutionXmlTag = "YResolution";
		public const string DevModeTtOptionXmlTag = "TTOption";
		public const string DevModeCollateXmlTag = "Collate";
		public const string DevModeFormNameXmlTag = "FormName";
		public const string DevModeMediaTypeXmlTag = "MediaType";
		public const string AttributeInfoPagesPerSideXmlTag = "PagesPerSide";
		public const string AttributeInfoPageOrderFlagsXmlTag = "PageOrderFlags";
		#endregion

		#region DEVMODE dmFields bits
		public const int OrientationDevModeFieldValue = 0x00000001;
		public const int PaperSizeDevModeFieldValue = 0x00000002;
		public const int PaperLengthDevModeFieldValue = 0x00000004;
		public const int PaperWidthDevModeFieldValue = 0x00000008;
		public const int ScaleDevModeFieldValue = 0x00000010;
		public const int CopiesDevModeFieldValue = 0x00000100;
		public const int DefaultSourceDevModeFieldValue = 0x00000200;
		public const int PrintQualityDevModeFieldValue = 0x00000400;
		public const int ColorDevModeFieldValue = 0x00000800;
		public const int DuplexDevModeFieldValue = 0x00001000;
		public const int YResolutionDevModeFieldValue = 0x00002000;
		public const int TrueTypeOptionDevModeFieldValue = 0x00004000;
		public const int CollateDevModeFieldValue = 0x00008000;
		public const int FormNameDevModeFieldValue = 0x00010000;
		#endregion
	}
}
