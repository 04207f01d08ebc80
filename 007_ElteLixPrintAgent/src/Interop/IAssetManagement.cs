using System;
using System.Runtime.InteropServices;

namespace ElteLix.PrintAgent.Interop
{
    /// <summary>
    /// The AssetManagement interface
    /// </summary>
    [Guid("cccc7fcc-ebfa-474d-b7b3-ddebd36bfe74")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IAssetManagement
    {
        /// <summary>
        /// Pings the asset management for SNMP information.
        /// </summary>
        /// <param name="networkAddress">The network address.</param>
        /// <returns></returns>
        IKeyValueBag GetInformationSnmp(string networkAddress);
    }
}
