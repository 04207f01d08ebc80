using System.Net;
using ElteLix.PrintAgent.Logging;
using ElteLix.PsLib;

namespace ElteLix.PrintAgent.Registration {
	public partial class AgentRegistration {
		/// <summary>
		/// The key's encryption password is set and, where the site installation password is known
		/// (SiteEncryptionKey.txt), it is that password.
		/// </summary>
		static bool IsValidEncryptionKey(CustomerKey key) {
			if (key == null || string.IsNullOrWhiteSpace(key.EncryptionPassword))
				return false;
			var installationPassword = CustomerSecretsEncryption.ReadInstallationPassword();
			return installationPassword == null || installationPassword.Trim() == key.EncryptionPassword.Trim();
		}

		/// <summary>
		/// Registers the agent with the keys the installer left: loads them, checks the registration with the
		/// backend and keeps the keys. Without keys the agent stays unregistered.
		/// </summary>
		void RegisterNow() {
			LoadKeys();
			sppIdentity.LoadLocalEncryptedSecureKey();
			if (CheckRegistration(out var errorMessage)) {
				SaveKeys();
				Logger.Log("Agent registered for site {0}", customerKey.SiteId);
			} else {
				Logger.LogWarning("Agent not registered: {0} {1}", errorMessage.ReportedErrorCode, errorMessage.Message);
			}
		}

		/// <summary>The message of an agent without keys: where the customer key file must go.</summary>
		void LoadUnregistered(out ErrorMessage errorMessage) {
			errorMessage = new ErrorMessage {
				ReportedErrorCode = "NotRegistered",
				Severity = MessageSeverity.Failure,
				Message = customerKey == null
					? string.Format("No customer key. Put the customer key file at {0}.", localCustomerKeyFile)
					: string.Format("The customer key in {0} has no site or a wrong encryption password.", localCustomerKeyFile),
				FileName = localCustomerKeyFile,
			};
		}

		static ErrorMessage GetMpsErrorMessage(HttpStatusCode httpStatusCode) {
			return new ErrorMessage {
				HttpStatus = httpStatusCode,
				ReportedErrorCode = httpStatusCode.ToString(),
				Severity = MessageSeverity.Failure,
				Message = httpStatusCode == HttpStatusCode.Forbidden ? "The backend refused the site's keys."
					: httpStatusCode == HttpStatusCode.NotFound ? "The backend does not know the site."
					: "The backend could not be reached.",
				UrgeReport = httpStatusCode == HttpStatusCode.InternalServerError,
			};
		}
	}
}
