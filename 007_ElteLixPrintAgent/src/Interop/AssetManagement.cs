using System;
using ElteLix.PsLib;
using ElteLix.PsLibNetStd;
using ElteLix.PrintAgent;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Logging;
using ElteLix.AssetManagement.Library.Impl.Snmp.Discovery;
using ElteLix.AssetManagement.Asset;

namespace ElteLix.PrintAgent.Interop {
	/// <summary>
	/// Get device info using 4.0 code.
	/// </summary>
	public class AssetManagement: IAssetManagement {

		static int Initialized;

		/// <summary>
		/// DataCollectorProfile for devices. 
		/// </summary>
        private IAssetDataCollectorProfile assetDataCollectorProfile;
		
		private PrintAgentSnmpConfiguration configuration;
		
		public AssetManagement() {
			configuration = new PrintAgentSnmpConfiguration();
            assetDataCollectorProfile = AssetDataCollectorProfileFactory.Factory.Profile("PrintScout");
		}

		public static bool InitializeSettings() {
			return true;
		}

		public MemCache.Policy CachePolicy {
			get {
				return MemCache.Daily;
			}
		}

        public IKeyValueBag GetInformationSnmp(string networkAddress)
        {
            int retries = 0;
            const string snmpBagKey = "snmpresult";
            var bag = new KeyValueBag();

            Func<IKeyValueBag> snmpFunc;
            // IPv4 addresses are looked up by IP; anything else is treated as a host name.
            if (networkAddress.IsValidIpV4())
            {
                snmpFunc = () => this.assetDataCollectorProfile.LookupDeviceWithIp(networkAddress, null);
            }
            else
            {
                snmpFunc = () => this.assetDataCollectorProfile.LookupDeviceWithFqdn(networkAddress, null);
            }

            
            SnmpConstants.GetLimitAndTimeOutConstants(out int retryLimit, out int timeout);
            // The configured SNMP timeout replaces the default one.
            timeout = this.configuration.SnmpOperationTimeout();

            try
            {
                Threading.WaitForResponse(snmpFunc, retryLimit, timeout, out IKeyValueBag temporaryBag);
                // A null result or "snmpresult" of False means no device and returns null.
                if (temporaryBag == null || temporaryBag[snmpBagKey].ToStringInvariant() == "False")
                {
                    return null;
                }

                return temporaryBag;
            }
            catch (Exception ex) when (!(ex is SystemException))
            {
                bag.Set(snmpBagKey, (retries + 1) + " " + retryLimit);
            }

            return bag;
        }

        public static Snmp TransformToSnmp(IKeyValueBag bag) {
			return new Snmp {
				PrinterType = bag[PsLibNames.kPrinterManufacturerKey],
				PrinterModel = bag[PsLibNames.kPrinterModelKey],
				PrinterSerial = bag[PsLibNames.kPrinterSerialNoKey],
				AssetTag = bag["assettag"],
				SubnetCIDR = bag["subnetcidr"]
			};
		}
    }
}
