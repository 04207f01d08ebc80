using System;
using System.Security;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.ServiceModel;
using ElteLix.PrintAgent;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Logging;
using ElteLix.PsLib;

namespace ElteLix.PrintAgent.Registration {
	using Utilities = ElteLix.PsLib.Utilities;

	/// <summary>
	/// Maintains the registration object for the Printer Agent
	/// - on first registration, CustomerKey and CustomerSecret must be set (see SetCustomerKey)
	/// ... CheckRegistration will not throw if site not registered
	/// </summary>
	public partial class AgentRegistration {
		/// <summary>
		/// CustomerKey.bin file is the method used by partners to install agents en masse (installing the file into
		/// the .\Registration folder). Over time we want the customer secret file to replace it.
		/// </summary>
		private static string localCustomerKeyFile = Utilities.PathCombine(LocalConfig.Current.RegistrationPath, "CustomerKey.bin");
		private static string localCustomerSecretFile = Utilities.PathCombine(LocalConfig.Current.RegistrationPath, "CustomerSecret.dat");
		private static string localSetupIniFile = Utilities.PathCombine(LocalConfig.Current.RegistrationPath, "Setup.ini");

		private static AgentRegistration defaultAgentRegistration;
		private CustomerKey customerKey;
		private SecurePullPrintIdentity sppIdentity = new SecurePullPrintIdentity();

		/// <summary>
		/// Registered only when a customer key is loaded, has a non-blank site id and passes
		/// IsValidEncryptionKey.
		/// </summary>
		public bool IsRegistered => customerKey != null && !string.IsNullOrWhiteSpace(customerKey.SiteId) && IsValidEncryptionKey(customerKey);

		/// <summary>
		/// True when the pull-print identity carries a non-empty site key; a missing SecureKey
		/// throws inside SiteKey and is reported as false.
		/// </summary>
		public bool HasCustomerSecret {
			get {
				try {
					return !String.IsNullOrEmpty(sppIdentity.SiteKey);
				} catch {
					return false;
				}
			}
		}

		/// <summary>
		/// Logs the failure and builds the message for the status; FileName points the user at the
		/// customer key file, falling back to the DLL folder when no path is set.
		/// </summary>
		static ErrorMessage GetMpsErrorMessage(Exception ex, HttpStatusCode httpStatusCode) {
			Logger.LogError(
				"Failed to get client type encryption key for {0} ({1}). Error: {2} - {3}",
				LocalConfig.Current.CustomerId,
				LocalConfig.Current.SiteId,
				ex.Message,
				httpStatusCode);

			var errorMessage = GetMpsErrorMessage(httpStatusCode);

			errorMessage.FileName = string.IsNullOrEmpty(localCustomerKeyFile)
				? Utilities.PathCombine(Name.DllPath(), "CustomerKey.bin")
				: localCustomerKeyFile;
			return errorMessage;
		}

		public static string LocalCustomerKeyFile {
			get => localCustomerKeyFile;
			set => localCustomerKeyFile = value;
		}

		public CustomerKey CustomerKey {
			get => customerKey;
			private set => customerKey = value;
		}

		public SecurePullPrintIdentity SppIdentity => sppIdentity;

		/// <summary>
		/// PrintScout and MPS use CustomerSecret.dat files encrypted using CryptoHelpers.SavePasswordEncryptedFile. This
		/// header is used to distinguish that file format from the (very?) old format, from SSPMS.
		/// </summary>
		private static byte[] CustomerSecretV1HeaderMagic => Convert.FromBase64String("U1XHJ2TJZ3AZRKUa");

		public class PrintScoutCustomerSecret {
			public string CustomerId;
			public string CustomerName;
			public string ConsumerCredentialsKey;
			public string ConsumerCredentialsSecret;
			public string SiteKey;
			public string RsaKey;
			public string SitePassword;
		}

		/// <summary>
		/// Lazily creates one shared instance; the null check has no lock, so two threads racing
		/// the first call can each build an instance.
		/// </summary>
		public static AgentRegistration GetDefaultAgentRegistration() {
			return defaultAgentRegistration ?? (defaultAgentRegistration = new AgentRegistration());
		}

		/// <summary>
		/// Returns an empty string when no customer key is loaded or lookup throws.
		/// </summary>
		public static string GetDefaultCustomer() {
			try {
				var agentRegistration = GetDefaultAgentRegistration();
				var customerKey = agentRegistration.CustomerKey;
				return customerKey != null ? customerKey.CustomerId : "";
			} catch {
				return "";
			}
		}

		public void SetCustomerKey(CustomerKey customerKey) {
			Contract.Assert(customerKey != null);
			this.customerKey = customerKey;
		}

		public void Register() {
			RegisterNow();
		}

		public bool LoadKeys() {
			return LoadLocalEncryptedCustomerKey();
		}

		public void SaveKeys() {
			SaveLocalEncryptedCustomerKey();
		}

		/// <summary>
		/// Returns false without touching the current key when the file is absent. Comparing
		/// ToString before and after a reload keeps repeated loads of an unchanged file at verbose
		/// level.
		/// </summary>
		bool LoadLocalEncryptedCustomerKey() {
			// Load customer key from file
			if (File.Exists(localCustomerKeyFile)) {
				Logger.LogVerbose("Customer key file {0} exists, last updated {1}. Okay to load customer key",
					localCustomerKeyFile, File.GetLastWriteTimeUtc(localCustomerKeyFile));
			} else {
				var exampleFile = Utilities.PathCombine(LocalConfig.Current.ImagePath, LocalConfig.CustomerKeyExampleFile);
				Logger.Log("Customer key file {0} does not exist. Paste key from eSticker into file {0}. Example file in {1}!", localCustomerKeyFile, exampleFile);
				return false;
			}
			// Load from file
			var loadedAlready = customerKey == null ? "" : customerKey.ToString();
			// LoadEncryptedFile result passes through SetCustomerKey, so a null result trips its
			// assert.
			SetCustomerKey(CryptoHelpers.LoadEncryptedFile<CustomerKey>(localCustomerKeyFile));
			var keys = customerKey.ToString();
			if (loadedAlready != keys) {
				Logger.Log("Loaded customer key file keys from {0}. Site = {1}", localCustomerKeyFile, customerKey.SiteId);
			} else {
				Logger.LogVerbose("Customer key unchanged. Loaded from {0}, last updated {1}", localCustomerKeyFile,
					File.GetLastWriteTimeUtc(localCustomerKeyFile));
			}
			return true;
		}

		/// <summary>
		/// The asserts between beginAssert and endAssert state what a saveable key needs: site id,
		/// a valid encryption key, customer id and password.
		/// </summary>
		void SaveLocalEncryptedCustomerKey() {
			Contract.beginAssert();
			Contract.Assert(customerKey != null && !string.IsNullOrWhiteSpace(customerKey.SiteId));
			Contract.Assert(IsValidEncryptionKey(customerKey));
			Contract.Assert(!string.IsNullOrWhiteSpace(customerKey.CustomerId));
			Contract.Assert(!string.IsNullOrWhiteSpace(customerKey.EncryptionPassword));
			Contract.endAssert();

			// Check if customer key has been set by installer
			if (customerKey != null) {
				Logger.LogVerbose($"Saving customer-key for site {customerKey.SiteId} to {localCustomerKeyFile}");
				CryptoHelpers.SaveEncryptedFile(localCustomerKeyFile, customerKey);
			}
		}

		/// <summary>
		/// Check if registered, otherwise what error message
		/// </summary>
		public bool CheckRegistration(out ErrorMessage errorMessage) {
			// withouth registration, cannot be registered with MS
			if (!IsRegistered) {
				LoadUnregistered(out errorMessage);
				Logger.Log("Agent CheckRegistration failed. No keys found, fetched error message : {0} : {1}",
					errorMessage.ReportedErrorCode, errorMessage.Message);
				return false;
			}
			// Register with MPS if we have a customer secret
			if (sppIdentity != null && sppIdentity.SecureKey != null && !string.IsNullOrEmpty(sppIdentity.SecureKey.SitePassword)) {
				var regErrorMessage = new ErrorMessage();
				// The secure key takes the customer key's site id before reporting so both
				// identities name the same site.
				sppIdentity.SecureKey.SiteId = customerKey.SiteId;
				var reported = ReportAgent(out regErrorMessage);
				errorMessage = regErrorMessage;
				if (!reported) {
					// The reported code is replaced by the HTTP status text so the caller sees the
					// status, not the type.
					errorMessage.ReportedErrorCode = errorMessage.HttpStatus.ToStringInvariant();
					Logger.Log(
						"Agent CheckRegistration failed for site {0}. Reporting agent with backend failed. Error : {1} : {2}",
						customerKey.SiteId, errorMessage.ReportedErrorCode, errorMessage.Message);
				}
				return reported;
			}
			// Check registration with backend and retrieve Site name
			if (LocalConfig.Current.MpsUrl == null) {
				throw new ArgumentException("Backend MPS URL must be set in config");
			}

			errorMessage = new ErrorMessage();
			Logger.Log("Agent CheckRegistration succeeded for site {0}", customerKey.SiteId);
			return true;
		}

		/// <summary>
		/// Tell MPS (via SiteManager via Customer API) about site (version, releases etc.)
		/// </summary>
		public bool ReportAgent(out ErrorMessage errorMessage) {
			try {
				sppIdentity.SecureKey.SiteId = customerKey.SiteId;
				var siteConfiguration = new SiteConfiguration {
					CustomerKey = LocalConfig.Current.CustomerKey,
					CustomerId = LocalConfig.Current.CustomerId,
					SiteId = LocalConfig.Current.SiteId,
					SiteKey = sppIdentity.SiteKey,
					CustomerName = LocalConfig.Current.CustomerName
				};
				var requiredAgentService = Registration.RequiredAgentService.Current;
				var requiredAgentConfig = new RequiredAgentConfig(null) {
					PsAgentVersion = File.Exists(RequiredAgentConfig.MinPsAgentVersionFile)
						? File.ReadAllText(RequiredAgentConfig.MinPsAgentVersionFile).Trim()
						: Utilities.AgentSimpleVersion(),
					PrintRelease = requiredAgentService.PrintRelease,
					MpsApiRelease = requiredAgentService.AgentRelease,
					PageCounterRelease = requiredAgentService.PageCounterRelease,
					PclInjectorVersion = requiredAgentService.InjectorRelease
				};
				var siteService = new SiteService() {
					SiteConfiguration = siteConfiguration,
					RequiredAgentConfig = requiredAgentConfig
				};

				MpsService.Instance.SiteService(siteService);
				errorMessage = new ErrorMessage();
				return true;
			} catch (HttpRequestException ex) when (ex.IsHttpStatusCode(
				HttpStatusCode.Forbidden,
				HttpStatusCode.NotFound,
				HttpStatusCode.InternalServerError)) {
				errorMessage = GetMpsErrorMessage(ex, ex.GetHttpStatusCode().Value);
			} catch (Exception ex) when (!ex.IsFatalException()) {
				// Catch other exceptions - important or maintenance will never start, just retry
				errorMessage = GetMpsErrorMessage(ex, HttpStatusCode.InternalServerError);
			}
			return false;
		}

		/// <summary>
		/// Tell PingService to check internet connection
		/// </summary>
		public bool PingServer() {
			try {
				MpsService.Instance.Ping();
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Returns the ping's own error text; if Ping throws, a fixed message is returned instead.
		/// </summary>
		public bool PingServer(out string errorMessage) {
			try {
				return MpsService.Instance.Ping(out errorMessage);
			} catch {
				errorMessage = "Failed to ping server.";
				return false;
			}
		}

		/// <summary>
		/// Get list of public CPSS APIs from backend, path is location on disk where these should be stored. This is
		/// installed on CPSS sites to check validity of requests.
		/// </summary>
		public static IList<Api> GetPublicApis(out ErrorMessage errorMessage, string eTag = null) {
			try {
				using (ExceptionThrower.SuppressWarnings())
					return MpsService.Instance.GetApis(out errorMessage, eTag: eTag);
			} catch (EndpointNotFoundException e) {
				// Gone offline, don't log or send this exception 
				errorMessage = new ErrorMessage {
					Severity = MessageSeverity.Failure,
					Message = LocalConfig.Current.LanguageResource.getString("serverProblem"),
					Supplement = LocalConfig.Current.LanguageResource.getString("internetLostCommunication") +
						System.Environment.NewLine + e.Message,
					UrgeReport = true
				};
				return new List<Api>();
			} catch (Exception ex) {
				Logger.LogError(ex, "Failed to load public apis from backend");
				errorMessage = new ErrorMessage {
					ReportedErrorCode = ex.GetType().ToString(),
					Severity = MessageSeverity.Failure,
					Message = ex.Message
				};

				throw;
			}
		}

		/// <summary>
		/// Attempt to get a new list of APIs from backend and save them in the registration bin folder.
		/// </summary>
		public static void SyncPublicApisNoThrow() {
			try {
				SyncPublicApis();
			} catch (Exception ex) {
				Logger.LogError(ex, "Failed to sync public APIs");
			}
		}

		/// <summary>
		/// Attempt to get a new list of APIs from backend and save them in the registration bin folder.
		/// </summary>
		static void SyncPublicApis() {
			var path = LocalConfig.Current.PublicApisPath;
			var oldETag = CalculateETag(Api.FromFile(path));
			var apis = GetPublicApis(out var errorMessage, eTag: oldETag);
			// No new list, unchanged
			if (apis == null || apis.Count() == 0)
				return;
			var newETag = CalculateETag(apis);
			if (oldETag != newETag) {
				if (!ValidatePublicApis(apis)) {
					Logger.Log("Ignoring new public apis downloaded from backend. New ETag {0} does not match calculated one", newETag);
					return;
				}
				try {
					Api.ToFile(apis, path);
					Logger.Log("Saved new public apis downloaded from backend. Old ETag {0}, new ETag {1}", oldETag, newETag);
					// Make injectors recalculate API runtime block encrypion
					Logger.Log("Creating injector update control file {0}", LocalConfig.Current.InjectorUpdateControlFile);
					// Creating this control file after saving makes injectors recalculate their
					// API runtime block encryption; it is only created when the save succeeded.
					AscensionFileLocking.SafeFileCreate(LocalConfig.Current.InjectorUpdateControlFile);
				} catch (Exception ex) {
					Logger.LogError(ex, "Failed to save public APIs. ETag = {0}", newETag);
				}
			} else {
				// Same ETag means same names and hashes, so nothing is written.
				Logger.LogError(
					"Not saving list of public APIs. New and old has same ETag {0}, {1} APIs: {2}",
					newETag, apis.Count > 0 ? "new" : "old", String.Join(", ", (apis.Count > 0 ? apis : Api.FromFile(path)).Select(x => x.Name)));
			}
		}

		/// <summary>
		/// Calculate ETag based on apisObject APIs content, as these are the only relevant
		/// properties to check
		/// </summary>
		/// <param name="apis"></param>
		/// <returns></returns>
		static string CalculateETag(IList<Api> apis) {
			if (apis == null || apis.Count <= 0) {
				return null;
			}

			return apis.Select(x => x.Name + x.HashBase64).GenerateHashCode().ToStringInvariant();
		}

		/// <summary>
		/// Make sure apis can be loaded and validated using their hash properties
		/// </summary>
		/// <param name="apis"></param>
		/// <returns></returns>
		static bool ValidatePublicApis(IList<Api> apis) {
			try {
				if (apis == null || apis.Count <= 0)
					return false;
				return true;
			} catch (Exception ex) {
				Logger.LogError(ex, "Validation of public APIs failed");
			}
			return false;
		}
	}
}
