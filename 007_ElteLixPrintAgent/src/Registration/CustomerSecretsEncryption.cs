/*
 * Supplies the site installation password. It first reads the "SiteEncryptionKey.txt" file from
 * the registration folder. If that file is absent, it falls back to a zip entry of the same name
 * inside the resource data stored under "registration,password". The first value found is kept in
 * a static field for the life of the process.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using Ionic.Zip;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Logging;
using ElteLix.PsLib;
using ElteLix.PsLibNetStd;

namespace ElteLix.PrintAgent.Registration {
	using Utilities = ElteLix.PsLib.Utilities;

	internal static class CustomerSecretsEncryption {
		public const string InstallPasswordFileName = "SiteEncryptionKey.txt";

		/// <summary>
		/// Once set, this is returned for every later call, whatever folder is passed, so rewriting
		/// the password file has no effect until the process restarts.
		/// </summary>
		static string _password;

		/// <summary>
		/// Site installation password location, used before SiteKey is learned from CustomerKeys
		/// </summary>
		static readonly string LocalInstallPasswordFile =
			Utilities.PathCombine(LocalConfig.Current.RegistrationPath, InstallPasswordFileName);

		static string CurrentRegion {
			get {
				// Reads the "sCountry" value under the current user's regional format key.
				return Registry.CurrentUser.GetStringValue(Registry.KeyRegionFormat, "sCountry");
			}
		}

		/// <summary>
		/// Read installation password from Registration/SiteEncryptionKey.txt
		/// </summary>
		public static string ReadInstallationPassword(string folder = null) {
			try {
				if (_password != null)
					return _password;
				// With a folder, only its last path segment is used under the registration path.
				// Example: "D:\Setup\Reg" resolves to
				// "<RegistrationPath>\Reg\SiteEncryptionKey.txt".
				var path = folder == null
					? LocalInstallPasswordFile
					: Utilities.PathCombine(LocalConfig.Current.RegistrationPath, Path.GetFileName(folder) ??
						Path.GetFileName(LocalConfig.Current.RegistrationPath), InstallPasswordFileName);
				if (!string.IsNullOrEmpty(path) && File.Exists(path)) {
					// The file text is returned as is, including any trailing newline.
					_password = File.ReadAllText(path);
					return _password;
				} else {
					// The fallback loads the resource data into memory and treats it as a zip.
					// Empty data or a missing entry falls through to return null.
					using (var ms = new MemoryStream(1024 * 1024)) {
						Utilities.ReadDataFromDisk<MemoryStream>(new PsResources(), "registration,password", Utilities.EpfLocations.EpfLocal, ms);
						if (ms.Length > 0) {
							using (var zip = ZipFile.Read(ms)) {
								var ze = zip[InstallPasswordFileName];
								if (ze != null) {
									using (var sr = new StreamReader(ze.OpenReader())) {
										_password = sr.ReadToEnd();
										return _password;
									}
								}
							}
						}
					}
				}
			} catch (Exception ex) {
				// Any read or zip failure is logged and turns into a null result rather than an
				// exception.
				Logger.LogError(ex, "Failed to read local password file {0}", LocalInstallPasswordFile);
			}
			return null;
		}
	}
}
