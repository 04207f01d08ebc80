using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using ElteLix.PrintAgent.Communication;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.ServerStandIns;
using ElteLix.PsLib;

namespace ElteLix.PrintAgent.Registration {
	/// <summary>
	/// Client of the MPS backend at the configured MPS URL: site reports, ping and the public API list.
	/// </summary>
	public sealed class MpsService {
		public static MpsService Instance { get; } = new MpsService();

		static ServerStandIn Server => ServerStandIn.For(LocalConfig.Current.MpsUrl);

		/// <summary>Reports the site; the backend refuses a site whose key it does not hold (403).</summary>
		public void SiteService(ElteLix.PsLib.SiteService siteService) {
			var site = siteService.SiteConfiguration;
			var known = Server.Get("siteKeys", site.SiteId ?? string.Empty);
			if (known == null || known != site.SiteKey)
				throw new HttpRequestException("The backend does not know the site " + site.SiteId, null, HttpStatusCode.Forbidden);
			Server.Put("sites", site.SiteId, BeaconService.Serialize(siteService));
		}

		public void Ping() {
			Server.Put("pings", Environment.MachineName, DateTime.UtcNow.ToString("o"));
		}

		public bool Ping(out string errorMessage) {
			try {
				Ping();
				errorMessage = null;
				return true;
			} catch (WebException x) {
				errorMessage = x.Message;
				return false;
			}
		}

		/// <summary>The public APIs the backend holds; null when they have the ETag given.</summary>
		public IList<Api> GetApis(out ErrorMessage errorMessage, string eTag = null) {
			errorMessage = new ErrorMessage();
			var apis = BeaconService.Deserialize<Api[]>(Server.Get("publicApis", "all"))?.ToList() ?? new List<Api>();
			var current = apis.Count == 0 ? null : apis.Select(x => x.Name + x.HashBase64).GenerateHashCode().ToStringInvariant();
			return eTag != null && eTag == current ? null : apis;
		}
	}

	/// <summary>
	/// Releases of the agent's components as installed: the version values of their registry keys.
	/// </summary>
	public sealed class RequiredAgentService {
		public static RequiredAgentService Current { get; } = new RequiredAgentService();

		static string Release(string component) =>
			ElteLix.Library.RegistryOperations.ReadRegistryValue(ElteLix.Library.AgentRegistry.PrintAgentRegistryKey + "\\" + component,
				ElteLix.Library.AgentRegistry.LocalPrintAgentRegistryKey.VersionNumberValueName)?.ToString();

		public string PrintRelease => Release("PrintTracker");
		public string AgentRelease => typeof(RequiredAgentService).Assembly.GetName().Version.ToString();
		public string PageCounterRelease => Release("PageCounter");
		public string InjectorRelease => Release("Injector");
	}
}
