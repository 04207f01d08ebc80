/*
 * Builds an in-memory IPrinterExtensionEventArgs for the print-preferences reason, with no printer
 * queue, property bags, source application or parent window. The constructor parses a fixed print
 * ticket into an MSXML DOM and hands it to MyTicket. MyTicket exposes that DOM only through
 * XmlNode. The features, options, capabilities and parameter values it reports come from
 * hard-coded lists, not from the XML. The ticket and its capabilities share the same feature
 * objects, so a selection change made through one is seen through the other. Validate and commit
 * return operations that, once started, report no conflict from a thread-pool thread.
 */
using PrinterExtensionLib;
using PrinterExtensionReason = FendeNorDriverUI.PrinterExtensionLibrary.PrinterExtensionReason;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FendeNor
{
    internal class MyPrinterExtensionEventArgs : IPrinterExtensionEventArgs
    {
        /// <summary>
        /// Holds the MSXML DOM object created by LoadExampleTicket. The same object is passed to
        /// MyTicket and returned from its XmlNode.
        /// </summary>
        private object _ticketDom;

        public MyPrinterExtensionEventArgs()
        {
            // The DOM must exist before MyTicket is built, because MyTicket takes it as its
            // XmlNode.
            _ticketDom = LoadExampleTicket();

            PrintSchemaTicket = new MyTicket(_ticketDom);
            Request = new MyRequest();
        }

        public PrinterQueue PrinterQueue => null;

        public IPrintSchemaTicket PrintSchemaTicket { get; }

        public IPrinterPropertyBag DriverProperties => null;

        public IPrinterPropertyBag UserProperties => null;

        public string BidiNotification => null;

        /// <summary>
        /// Fixed to the print-preferences reason, so any consumer that branches on ReasonId always
        /// takes that path.
        /// </summary>
        public Guid ReasonId => PrinterExtensionReason.PrintPreferences;

        public IPrinterExtensionRequest Request { get; }

        public string SourceApplication => null;

        public Guid DetailedReasonId => Guid.Empty;

        /// <summary>
        /// Reported as 1 with a zero WindowParent handle, so a modal window opened from these
        /// arguments has no owner window.
        /// </summary>
        public int WindowModal => 1;

        public IntPtr WindowParent => IntPtr.Zero;

        /// <summary>
        /// Creates the COM DOM by ProgID through late binding, so the calls below are resolved at
        /// run time and fail there if MSXML 3.0 is not registered.
        /// </summary>
        private object LoadExampleTicket()
        {
            dynamic domDoc = Activator.CreateInstance(Type.GetTypeFromProgID("Msxml2.DOMDocument.3.0"));
            // Turning async off makes loadXML parse synchronously, so the document is complete
            // before it is returned.
            domDoc.async = false;
            domDoc.loadXML(@"<?xml version='1.0' encoding='UTF-8'?>
        <psf:PrintTicket 
          xmlns:psf='http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework' 
          xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' 
          xmlns:xsd='http://www.w3.org/2001/XMLSchema' version='1' 
          xmlns:ns0000='http://schemas.vendor.example/ipp/2019/07/printing' 
          xmlns:psk='http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords'>
          <psf:ParameterInit name='ns0000:PageDevmodeSnapshot'>
            <psf:Value xsi:type='xsd:string'>base64here==</psf:Value>
          </psf:ParameterInit>
          <psf:ParameterInit name='psk:JobCopiesAllDocuments'>
            <psf:Value xsi:type='xsd:integer'>1</psf:Value>
          </psf:ParameterInit>
          <psf:Feature name='psk:PageMediaSize'>
            <psf:Option name='psk:ISOA4'>
              <psf:ScoredProperty name='psk:MediaSizeWidth'>
                <psf:Value xsi:type='xsd:integer'>210000</psf:Value>
              </psf:ScoredProperty>
              <psf:ScoredProperty name='psk:MediaSizeHeight'>
                <psf:Value xsi:type='xsd:integer'>297000</psf:Value>
              </psf:ScoredProperty>
            </psf:Option>
          </psf:Feature>
          <psf:Feature name='psk:PageOutputColor'>
            <psf:Option name='psk:Color'/>
          </psf:Feature>
          <psf:Feature name='psk:JobDuplexAllDocumentsContiguously'>
            <psf:Option name='psk:OneSided'/>
          </psf:Feature>
          <psf:Feature name='psk:DocumentCollate'>
            <psf:Option name='psk:Uncollated'/>
          </psf:Feature>
          <psf:Feature name='ns0000:DocumentStapleLocation'>
            <psf:Option name='ns0000:None'/>
          </psf:Feature>
          <psf:Feature name='ns0000:DocumentFoldType'>
            <psf:Option name='ns0000:None'/>
          </psf:Feature>
          <psf:Feature name='ns0000:DocumentPunchMedia'>
            <psf:Option name='ns0000:None'/>
          </psf:Feature>
          <psf:Feature name='ns0000:DocumentBooklet'>
            <psf:Option name='ns0000:False'/>
          </psf:Feature>
          <psf:Feature name='psk:PageOrientation'>
            <psf:Option name='psk:Portrait'/>
          </psf:Feature>
          <psf:Feature name='psk:PageWatermark'>
            <psf:Option name='psk:Text'/>
          </psf:Feature>
          <psf:ParameterInit name='psk:PageWatermarkTextText'>
            <psf:Value xsi:type='xsd:string'>CONFIDENTIAL</psf:Value>
          </psf:ParameterInit>
          <psf:ParameterInit name='psk:PageWatermarkTextColor'>
            <psf:Value xsi:type='xsd:string'>#77FFDAB9</psf:Value>
          </psf:ParameterInit>
          <psf:ParameterInit name='psk:PageWatermarkTextFontSize'>
            <psf:Value xsi:type='xsd:integer'>96</psf:Value>
          </psf:ParameterInit>
          <psf:ParameterInit name='psk:PageWatermarkTextAngle'>
            <psf:Value xsi:type='xsd:integer'>300</psf:Value>
          </psf:ParameterInit>
        </psf:PrintTicket>
        ");
            // loadXML's result is not checked, so a parse failure still returns the DOM object.
            return domDoc;
        }

        /// <summary>
        /// Answers feature, option and parameter lookups from in-memory lists built in the
        /// constructor. The stored DOM is not read or updated by any lookup or selection change.
        /// </summary>
        class MyTicket : IPrintSchemaTicket2
        {
            readonly List<MyPrintSchemaFeature> _features;
            readonly List<MyPrintSchemaParameterInitializer> _parameterInits;
            readonly MyPrintSchemaCapabilities _capability;

            public MyTicket(object xmlDom)
            {
                XmlNode = xmlDom;
                // Each entry maps option key names to display names and marks one key as selected.
                // For example, PageMediaSize offers ISOA4, ISOA3, ISOA5 and Letter and starts on
                // ISOA4. Feature names carry no namespace prefix, so lookups must use the bare
                // name.
                _features = new List<MyPrintSchemaFeature>
                {
                    new MyPrintSchemaFeature("PageMediaSize",
                        new Dictionary<string,string>{ {"ISOA4","A4"},{"ISOA3","A3"},{"ISOA5","A5"},{"Letter","Letter"} },"ISOA4"),
                    new MyPrintSchemaFeature("PageOrientation",
                        new Dictionary<string,string>{ {"Portrait","Portrait"},{"Landscape","Landscape"} },"Portrait"),
                    new MyPrintSchemaFeature("JobDuplexAllDocumentsContiguously",
                        new Dictionary<string,string>{ {"None","None"},{"FlipLongEdge","Flip on Long Edge"},{"FlipShortEdge","Flip on Short Edge"} },"None"),
                    new MyPrintSchemaFeature("PageOutputColor",
                        new Dictionary<string,string>{ {"Color","Color"},{"Gray","Black & White"} },"Color"),
                    new MyPrintSchemaFeature("DocumentStapleLocation",
                        new Dictionary<string,string>{ {"None","None"},{"TopLeft","Top Left" },{"TripleLeft","Triple Left" } },"None"),
                    new MyPrintSchemaFeature("DocumentFoldType",
                        new Dictionary<string,string>{ {"None","None"},{"GateFold","Gate Fold" } },"None"),
                    new MyPrintSchemaFeature("DocumentPunchMedia",
                        new Dictionary<string,string>{ {"None","None" },{"Punch","Punch" } },"None"),
                    new MyPrintSchemaFeature("DocumentBooklet",
                        new Dictionary<string,string>{ {"None","None" },{"Booklet","Booklet" } },"None"),
                    new MyPrintSchemaFeature("PageWatermark",
                        new Dictionary<string,string>{ {"None", "None" },{"Text","Text" } },"None")
                };

                // These numbers become the imageable width and height in microns reported by
                // PageImageableSize. Because the same feature objects are passed, the capabilities
                // see selections made through the ticket.
                _capability = new MyPrintSchemaCapabilities(21000, 29700, _features);
                // Angle and font size are stored as boxed integers and the text and color as
                // strings. get_Value hands back those same types.
                _parameterInits = new List<MyPrintSchemaParameterInitializer>
                {
                  new MyPrintSchemaParameterInitializer("PageWatermarkTextText", "CONFIDENTIAL"),
                  new MyPrintSchemaParameterInitializer("PageWatermarkTextColor", "#77FFDAB9"),
                  new MyPrintSchemaParameterInitializer("PageWatermarkTextAngle", 300),
                  new MyPrintSchemaParameterInitializer("PageWatermarkTextFontSize", 96)
                };
            }


            public IPrintSchemaFeature GetFeatureByKeyName(string bstrKeyName)
            {
                // Matches the exact, case-sensitive Name and returns the first hit, or null when
                // no feature has that name.
                return _features.FirstOrDefault(x => x.Name == bstrKeyName);
            }

            /// <summary>
            /// The namespace argument is ignored. For example, GetFeature("PageOrientation",
            /// anyUri) returns the same feature as GetFeatureByKeyName("PageOrientation").
            /// </summary>
            public IPrintSchemaFeature GetFeature(string bstrName, string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords")
            {
                return _features.FirstOrDefault(x => x.Name == bstrName);
            }

            public void ValidateAsync(out PrintSchemaAsyncOperation ppAsyncOperation)
            {
                // The returned operation is not started here. The caller must subscribe to
                // Completed and call Start to receive the result.
                ppAsyncOperation = new MyPrintSchemaAsyncOperation(this, (int)HRESULT.S_PT_NO_CONFLICT);
            }

            public void CommitAsync(IPrintSchemaTicket pPrintTicketCommit, out PrintSchemaAsyncOperation ppAsyncOperation)
            {
                // Reports the ticket passed in, not this one. No selections are copied into this
                // ticket.
                ppAsyncOperation = new MyPrintSchemaAsyncOperation(pPrintTicketCommit, (int)HRESULT.S_PT_NO_CONFLICT);
            }

            /// <summary>
            /// Left empty because no state is derived from the XML, so there is nothing to refresh.
            /// </summary>
            public void NotifyXmlChanged()
            {
            }

            /// <summary>
            /// Returns the same capabilities instance on every call.
            /// </summary>
            public IPrintSchemaCapabilities GetCapabilities()
            {
                return _capability;
            }

            public IPrintSchemaParameterInitializer GetParameterInitializer(string bstrName, string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords")
            {
                // Matches by exact name only, ignoring the namespace, and returns null for any
                // name outside the four initializers.
                return _parameterInits.FirstOrDefault(x => x.Name == bstrName);
            }

            public object XmlNode { get; }
            public string Name => "what name?";
            public string NamespaceUri => "NamespaceUri here";

            /// <summary>
            /// A plain auto-property starting at 0. It is not checked against the capabilities' 0
            /// to 99 copy range.
            /// </summary>
            public uint JobCopiesAllDocuments { get; set; }

            /// <summary>
            /// Delivers a fixed HRESULT and ticket through the Completed event when started.
            /// </summary>
            private class MyPrintSchemaAsyncOperation : PrintSchemaAsyncOperation, IPrintSchemaAsyncOperation
            {
                private readonly IPrintSchemaTicket _pTicket;
                private readonly int _hrOperation;

                public MyPrintSchemaAsyncOperation(IPrintSchemaTicket pTicket, int hrOperation)
                {
                    _pTicket = pTicket;
                    _hrOperation = hrOperation;
                }

                public void Start()
                {
                    // Completed is raised on a thread-pool thread about 200 ms after Start, so UI
                    // handlers must marshal back to their own thread. Each Start call queues
                    // another raise. If no handler is attached, the event is simply dropped.
                    ThreadPool.QueueUserWorkItem(o => 
                    {
                        Thread.Sleep(200);
                        Completed?.Invoke(_pTicket, _hrOperation); 
                    });
                }

                /// <summary>
                /// Does nothing, so a started operation still raises Completed after Cancel.
                /// </summary>
                public void Cancel()
                {
                }

                public event IPrintSchemaAsyncOperationEvent_CompletedEventHandler Completed;
            }

            private class MyPrintSchemaFeature : IPrintSchemaFeature
            {
                /// <summary>
                /// Keyed by option name, so GetOption is a direct dictionary lookup.
                /// </summary>
                private Dictionary<string, MyPrintSchemaOption> _options;

                public MyPrintSchemaFeature(
                  string name,
                  Dictionary<string, string> options,
                  string selectedOption,
                  bool displayUI = true)
                {
                    Name = name;
                    // For example, "PageMediaSize" is shown as "= PageMediaSize =".
                    DisplayName = "= " + name + " =";
                    DisplayUI = displayUI ? 1 : 0;
                    // Only the option whose key equals selectedOption gets Selected = 1. The
                    // source is a dictionary, so keys are unique and ToDictionary cannot throw on
                    // duplicates.
                    _options = options.ToDictionary(x => x.Key, x => new MyPrintSchemaOption(x.Key, x.Value, x.Key == selectedOption));
                    // Becomes null when selectedOption matches no key.
                    SelectedOption = _options.Values.FirstOrDefault(x => x.Selected != 0);
                }

                public IPrintSchemaOption GetOption(string bstrName, string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords")
                {
                    MyPrintSchemaOption result;
                    // Uses the dictionary's default comparer, so names are case-sensitive and the
                    // namespace argument plays no part.
                    if (_options.TryGetValue(bstrName, out result))
                    {
                        return result;
                    }
                    else
                    {
                        return null;
                    }
                }

                /// <summary>
                /// Returns a new array each call, in the dictionary's enumeration order.
                /// </summary>
                internal IPrintSchemaOption[] GetOptions()
                {
                    return _options.Values.ToArray();
                }
                public object XmlNode => null;
                public string Name { get; }
                public string NamespaceUri { get; }
                public string DisplayName { get; }
                /// <summary>
                /// Assigning this does not change any option's Selected flag, so the two can
                /// disagree after a change.
                /// </summary>
                public IPrintSchemaOption SelectedOption { get; set; }
                public tagPrintSchemaSelectionType SelectionType => tagPrintSchemaSelectionType.PrintSchemaSelectionType_PickOne;
                public int DisplayUI { get; }
            }

            private class MyPrintSchemaOption : IPrintSchemaOption
            {
                public MyPrintSchemaOption(string name, string displayName, bool initialSelected)
                {
                    Name = name;
                    DisplayName = displayName;
                    XmlNode = null;
                    Selected = initialSelected ? 1 : 0;
                }

                public object GetPropertyValue(
                  string bstrName,
                  string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords")
                {
                    // Always null for every property name.
                    return null;
                }

                public object XmlNode { get; }
                public string Name { get; }
                public string NamespaceUri { get; }
                public string DisplayName { get; }
                public int Selected { get; set; }
                public tagPrintSchemaConstrainedSetting Constrained => tagPrintSchemaConstrainedSetting.PrintSchemaConstrainedSetting_None;
            }

            class MyPrintSchemaCapabilities : IPrintSchemaCapabilities2
            {
                private readonly uint _width;
                private readonly uint _height;
                private readonly List<MyPrintSchemaFeature> _features;

                public MyPrintSchemaCapabilities(uint width, uint height, IEnumerable<MyPrintSchemaFeature> features)
                {
                    _width = width;
                    _height = height;
                    // Copies the list, but the feature objects themselves are shared with the
                    // ticket.
                    _features = new List<MyPrintSchemaFeature>(features);
                }

                public IPrintSchemaFeature GetFeatureByKeyName(string bstrKeyName)
                {
                    return _features.FirstOrDefault(x => x.Name == bstrKeyName);
                }

                public IPrintSchemaFeature GetFeature(string bstrName, string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords")
                {
                    return _features.FirstOrDefault(x => x.Name == bstrName);
                }

                public IPrintSchemaOption GetSelectedOptionInPrintTicket(IPrintSchemaFeature pFeature)
                {
                    // Reads the feature's own SelectedOption, independent of any particular
                    // ticket.
                    return pFeature.SelectedOption;
                }

                public IPrintSchemaOptionCollection GetOptions(IPrintSchemaFeature pFeature)
                {
                    // Only this file's feature type can list its options. Any other implementation
                    // yields an empty collection rather than null.
                    if (pFeature is MyPrintSchemaFeature pschemaFeature)
                    {
                        return new MyPrintSchemaOptionCollection(pschemaFeature.GetOptions());
                    }
                    else
                    {
                        return new MyPrintSchemaOptionCollection(Array.Empty<IPrintSchemaOption>());
                    }
                }

                public object XmlNode => null;
                public string Name => "MyPrintSchemaCapabilities what name?";
                public string NamespaceUri => null;
                /// <summary>
                /// Builds a new object on each access from the constructor's width and height.
                /// </summary>
                public IPrintSchemaPageImageableSize PageImageableSize => new MyPrintSchemaPageImageableSize(_width, _height);
                public uint JobCopiesAllDocumentsMinValue => 0;
                public uint JobCopiesAllDocumentsMaxValue => 99;
                public IPrintSchemaParameterDefinition GetParameterDefinition(
                  string bstrName,
                  string bstrNamespaceUri = "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords")
                {
                  return null;
                }

                private class MyPrintSchemaPageImageableSize : IPrintSchemaPageImageableSize
                {
                    public MyPrintSchemaPageImageableSize(uint width, uint height)
                    {
                        ImageableSizeWidthInMicrons = width;
                        // The origin values are set equal to the imageable size, and both extents
                        // are reported as 0.
                        OriginWidthInMicrons = width;
                        ImageableSizeHeightInMicrons = height;
                        OriginHeightInMicrons = height;
                    }

                    public object XmlNode => null;
                    public string Name => null;
                    public string NamespaceUri => null;
                    public uint ImageableSizeWidthInMicrons { get; }
                    public uint ImageableSizeHeightInMicrons { get; }
                    public uint OriginWidthInMicrons { get; }
                    public uint OriginHeightInMicrons { get; }
                    public uint ExtentWidthInMicrons => 0;
                    public uint ExtentHeightInMicrons => 0;
                }

                private class MyPrintSchemaOptionCollection : IPrintSchemaOptionCollection
                {
                    private readonly IPrintSchemaOption[] _options;

                    public MyPrintSchemaOptionCollection(IEnumerable<IPrintSchemaOption> options)
                    {
                        // Takes a snapshot, so later changes to the source do not alter this
                        // collection.
                        _options = options.ToArray();
                    }

                    public IPrintSchemaOption GetAt(uint ulIndex)
                    {
                        // An index at or beyond Count throws IndexOutOfRangeException.
                        return _options[ulIndex];
                    }

                    public System.Collections.IEnumerator GetEnumerator()
                    {
                        return _options.GetEnumerator();
                    }

                    public uint Count => (uint)_options.Length;
                }
            }

            private class MyPrintSchemaParameterInitializer : IPrintSchemaParameterInitializer
            {
                private object _value;
                public MyPrintSchemaParameterInitializer(string name, object value)
                {
                    Name = name;
                    _value = value;
                }

                /// <summary>
                /// Written as explicit accessor methods to match the interface's property shape.
                /// set_Value stores whatever object reference it is given.
                /// </summary>
                public object get_Value()
                {
                    return _value;
                }

                public void set_Value(ref object pVar)
                {
                    _value = pVar;
                }

                public object XmlNode => null;
                public string Name { get; }
                public string NamespaceUri => null;
            }
        }

        /// <summary>
        /// Both request callbacks are accepted and ignored.
        /// </summary>
        class MyRequest : IPrinterExtensionRequest
        {
            public void Cancel(int hrStatus, string bstrLogMessage)
            {
                // Not used
            }

            public void Complete()
            {
                // Not used
            }
        }
    }
}
