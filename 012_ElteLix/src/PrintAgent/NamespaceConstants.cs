/*
 * Collects the namespace URIs, prefixes, schema version strings and element names used when
 * writing and querying the composite batch, logical printer and print job XML, and builds
 * namespace managers from them. FormXmlNamespaceManager binds each of the five prefixes to its
 * matching namespace, so XPath expressions such as pj:PrintJob resolve. The parameterless overload
 * does the same over a new, empty document's name table. The printer and job writers elsewhere in
 * this document take their element names, namespaces and Version attribute values from here.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace ElteLix.PrintAgent
{
	#region NamespaceConstants

    /// <summary>
    /// Represents the defnition of format specific xml strings
    /// </summary>
    internal sealed class NamespaceConstants
    {
        #region Namespace

        /// <summary>
        /// These are element namespaces, and any writer or query must use exactly these strings,
        /// because XML namespace matching compares the whole URI ordinally.
        /// </summary>
        public const string CompositeBatch = "http://www.vendor.example/OutputManagement/CompositeBatch";
        public const string LogicalPrinter = "http://www.vendor.example/OutputManagement/LogicalPrinter";
        public const string LogicalPrinterBatch = "http://www.vendor.example/OutputManagement/LogicalPrinterBatch";
        public const string PrintJob = "http://www.vendor.example/OutputManagement/PrintJob";
        public const string PrintJobBatch = "http://www.vendor.example/OutputManagement/PrintJobBatch";

        #endregion
        #region NamespacePrefix

        /// <summary>
        /// Each prefix is paired with one namespace in FormXmlNamespaceManager, so renaming a
        /// prefix changes every XPath expression that uses it.
        /// </summary>
        public const string CompositeBatchPrefix = "cb";
        public const string LogicalPrinterBatchPrefix = "lpb";
        public const string LogicalPrinterPrefix = "lp";
        public const string PrintJobBatchPrefix = "pjb";
        public const string PrintJobPrefix = "pj";

        #endregion
        #region Schema

        public const string CompositeAttributeName = "Composite";

        /// <summary>
        /// These are written as the Version attribute: LogicalPrinterInfo emits 7.0 and
        /// PrintJobInfo emits 7.4.
        /// </summary>
        public const string LogicalPrinterSchemaVersion70 = "7.0";
        public const string LogicalPrinterSchemaVersion60 = "6.0";
        public const string LogicalPrinterSchemaVersion40 = "4.0";
        public const string LogicalPrinterBatchSchemaVersion31 = "3.1";
        public const string PrintJobBatchSchemaVersion31 = "3.1";
        public const string PrintJobSchemaVersion74 = "7.4";

        public const string CompositeBatchElementName = "CompositeBatch";
        public const string LogicalPrinterBatchElementName = "LogicalPrinterBatch";
        public const string LogicalPrinterElementName = "LogicalPrinter";
        public const string PrintJobBatchElementName = "PrintJobBatch";
        public const string PrintJobElementName = "PrintJob";

        #endregion

        #region Private

        /// <summary>
        /// Private constructor to prevent instantiation
        /// </summary>
        private NamespaceConstants()
        { }
        #endregion

        #region Public Methods

        /// <summary>
        /// Creates an XmlNamespaceManager 
        /// </summary>
        /// <returns>XmlNamespaceManager</returns>
        public static XmlNamespaceManager FormXmlNamespaceManager()
        {
            return FormXmlNamespaceManager((IXPathNavigable)new XmlDocument());
        }

        /// <summary>
        /// Creates an XmlNamespaceManager with the supplied namespace table of an extsting document
        /// </summary>
        /// <param name="document">XmlDocument</param>
        /// <returns>XmlNamespaceManager</returns>
        public static XmlNamespaceManager FormXmlNamespaceManager(IXPathNavigable document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            // Sharing the document's name table lets the manager's prefixes and URIs be atomized
            // in the same table that the document's navigator uses.
            XmlNamespaceManager mgr = new XmlNamespaceManager(document.CreateNavigator().NameTable);

            mgr.AddNamespace(CompositeBatchPrefix, CompositeBatch);
            mgr.AddNamespace(LogicalPrinterBatchPrefix, LogicalPrinterBatch);
            mgr.AddNamespace(LogicalPrinterPrefix, LogicalPrinter);
            mgr.AddNamespace(PrintJobBatchPrefix, PrintJobBatch);
            mgr.AddNamespace(PrintJobPrefix, PrintJob);
            
            return mgr;
        }

        #endregion

    }

    #endregion
}
