/*
 * Looks up one network printer over SNMP and returns what it reports as a bag of strings.
 * GetInformationSnmp checks whether the address is IPv4 text or a host name, picks the matching
 * lookup on the "PrintScout" collector profile, and runs it through Threading.WaitForResponse with
 * a retry limit and a configured timeout. TransformToSnmp then maps the returned bag onto an Snmp
 * record. Instance creates one shared object on first use. Each object builds its own profile and
 * SNMP configuration in the constructor, so no lookup needs any setup call first.
 */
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

		static AssetManagement instance;

		/// <summary>
		/// The asset management shared by the interop clients.
		/// </summary>
		public static AssetManagement Instance => instance ?? (instance = new AssetManagement());

		/// <summary>
		/// DataCollectorProfile for devices. 
		/// </summary>
        private IAssetDataCollectorProfile assetDataCollectorProfile;
		
		private PrintAgentSnmpConfiguration configuration;
		
		public AssetManagement() {
			configuration = new PrintAgentSnmpConfiguration();
            // The profile is resolved once per object, and both lookup lambdas below reuse it.
            assetDataCollectorProfile = AssetDataCollectorProfileFactory.Factory.Profile("PrintScout");
		}

		public static bool InitializeSettings() {
			return true;
		}

		/// <summary>
		/// Results served under this policy are cached by the caller with the daily MemCache
		/// policy.
		/// </summary>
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

            Func<PsLib.IKeyValueBag> snmpFunc;
            // Only valid IPv4 text goes to LookupDeviceWithIp. Anything else, including IPv6 text,
            // is passed on as a fully qualified host name.
            if (networkAddress.IsValidIpV4())
            {
                snmpFunc = () => this.assetDataCollectorProfile.LookupDeviceWithIp(networkAddress, null);
            }
            else
            {
                snmpFunc = () => this.assetDataCollectorProfile.LookupDeviceWithFqdn(networkAddress, null);
            }

            
            // The retry limit comes from SnmpConstants. The timeout that call returns is replaced
            // by the agent's configured SNMP operation timeout.
            SnmpConstants.GetLimitAndTimeOutConstants(out int retryLimit, out int timeout);
            timeout = this.configuration.SnmpOperationTimeout();

            try
            {
                Threading.WaitForResponse(snmpFunc, retryLimit, timeout, out PsLib.IKeyValueBag temporaryBag);
                // A missing bag, or an "snmpresult" entry of "False", means no device answered,
                // and the caller gets null rather than an empty bag.
                if (temporaryBag == null || temporaryBag[snmpBagKey].ToStringInvariant() == "False")
                {
                    return null;
                }

                // Every value is copied as an invariant-culture string, so callers only ever read
                // strings, whatever types the profile returned.
                foreach (var key in temporaryBag.Keys) bag.SetStringValue(key, temporaryBag[key].ToStringInvariant());
                return bag;
            }
            catch (Exception ex) when (!(ex is SystemException))
            {
                // This is reached only for exceptions that are not SystemException, because those
                // propagate. The bag then holds just "snmpresult" set to retries+1 and the limit:
                // with a retry limit of 3 it reads "1 3".
                bag.SetStringValue(snmpBagKey, (retries + 1) + " " + retryLimit);
            }

            return bag;
        }

        public static Snmp TransformToSnmp(IKeyValueBag bag) {
			return new Snmp {
				PrinterType = bag.GetValueAsString(PsLibNames.kPrinterManufacturerKey),
				PrinterModel = bag.GetValueAsString(PsLibNames.kPrinterModelKey),
				PrinterSerial = bag.GetValueAsString(PsLibNames.kPrinterSerialNoKey),
				AssetTag = bag.GetValueAsString("assettag"),
				SubnetCIDR = bag.GetValueAsString("subnetcidr")
			};
		}
    }
}
