using System;
using System.IO;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Logging;
using ElteLix.PsLib;
using ElteLix.PsLibNetStd;

namespace ElteLix.PrintAgent.Registration {
	using Utilities = ElteLix.PsLib.Utilities;

	/// <summary>
	/// Contains secure pull print identity used in PJL loads
	/// </summary>
	public class SecurePullPrintIdentity {
		public static string localSecureKeyFile = Utilities.PathCombine(LocalConfig.Current.ApplicationDataPath,
			"SpoolerService", "Registration", "SecureKey.bin");

		SecureKey sKey;

		public SecureKey SecureKey {
			get => sKey;
			private set => sKey = value;
		}

		internal string SiteKey {
			get {
				return SecureKey.SiteKey;
			}
		}

		internal string PrivateRsaKey {
			get {
				return SecureKey.RsaKey;
			}
		}

		internal string PublicRsaKey {
			get {
				return CryptoHelpers.ExtractPublicKey(PrivateRsaKey);
			}
		}

		public void SetSecureKey(SecureKey secureKey) {
			SecureKey = secureKey;
		}

		public void SaveLocalEncryptedSecureKey() {
			if (File.Exists(localSecureKeyFile))
				File.Delete(localSecureKeyFile);
			CryptoHelpers.SaveEncryptedFile(localSecureKeyFile, SecureKey);
			File.SetLastWriteTimeUtc(localSecureKeyFile, DateTime.UtcNow);
			Logger.LogVerbose(SecureKey.ToSafeString(), "Saved SPP identity to {0}", localSecureKeyFile);
		}

		public bool LoadLocalEncryptedSecureKey() {
			if (!File.Exists(localSecureKeyFile)) {
				Logger.LogVerbose("No SPP identity, file {0} does not exist", localSecureKeyFile);
				return false;
			}
			SecureKey = CryptoHelpers.LoadEncryptedFile<SecureKey>(localSecureKeyFile);
			Logger.LogVerbose(SecureKey.ToSafeString(), "Loaded SPP identity from {0}", localSecureKeyFile);
#if !CONTROL_AGENT
			// Allow tcp monitoring of SecureKey
			AgentRegistration.GetDefaultAgentRegistration().SppIdentity.SetSecureKey(SecureKey);
#endif
			return true;
		}
	}
}
