// Stand-in for ElteLix.Library's ManagementPrincipal: the first instance of a WMI class, its properties by name.
using System;
using System.Management;

namespace ElteLix.Library
{
    public sealed class ManagementPrincipal : IDisposable
    {
        readonly ManagementObjectSearcher searcher;
        readonly ManagementObjectCollection results;
        readonly ManagementBaseObject first;

        public ManagementPrincipal(string className, string scope)
        {
            searcher = new ManagementObjectSearcher(scope, "SELECT * FROM " + className);
            results = searcher.Get();
            foreach (var item in results)
            {
                first = item;
                break;
            }
        }

        /// <summary>Property values of the first instance; an array value gives its first element.</summary>
        public PropertyReader Query => new PropertyReader(first);

        public void Dispose()
        {
            results?.Dispose();
            searcher.Dispose();
        }

        public sealed class PropertyReader
        {
            readonly ManagementBaseObject item;

            internal PropertyReader(ManagementBaseObject item) => this.item = item;

            public object this[string name]
            {
                get
                {
                    var value = item?[name];
                    return value is Array array && array.Length > 0 ? array.GetValue(0) : value;
                }
            }
        }
    }
}
