/*
 * Moves agent registration between this machine and a portable INI file. WriteInstallConfigFile
 * exports the site password file, customer and site ids, the setup API versioning URLs, the public
 * API list and the pull-print keys, plus encrypted proxy, port-override and master-data settings
 * when those files exist. ReadInstallConfigFile reads the same keys back into a new
 * AgentRegistration. Only when saveAll is set does it also write region, password, Setup.ini,
 * customer secret, public APIs, proxy, port and master-data files. InstallationSourcePath searches
 * upward from the recorded setup folder for a "Profiles" folder and computes this once, lazily.
 */
using System;
using System.Globalization;
using System.IO;
using ElteLix.AssetManagement.Library.Config;
using ElteLix.PrintAgent;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Logging;
using ElteLix.PsLib;
using ElteLix.PsLibNetStd;

namespace ElteLix.PrintAgent.Registration {
	using Utilities = ElteLix.PsLib.Utilities;

	public static class InstallConfig {
		public const string InstallConfigFileName = "InstallConfig.ini";
		public const string InstallSetupFileName = "Setup.ini";
		public const string CustomerSecretFileName = "CustomerSecret.dat";

		/// <summary>
		/// Lazy runs GetInstallationSourcePath on the first read only. An InstallConfig.ini written
		/// after that first read does not change the cached answer.
		/// </summary>
		static readonly Lazy<string> _installationSourcePath = new Lazy<string>(GetInstallationSourcePath);

		/// <summary>
		/// This is the path of "InstallationSource.txt" under the registration folder.
		/// </summary>
		static readonly string LocalInstallerFolderFile =
			Utilities.PathCombine(LocalConfig.Current.RegistrationPath, "InstallationSource.txt");

		/// <summary>
		/// Null values are left out entirely, so the reader's null defaults apply to them. Other
		/// values go through Convert.ToString as "name=value", for example "Site.Id=42".
		/// </summary>
		static void WriteIniEntry(TextWriter writer, string name, object value) {
			if (value == null)
				return;
			writer.WriteLine("{0}={1}", name, Convert.ToString(value));
		}

		/// <summary>
		/// Write public apis, encryption password, customer key.
		/// </summary>
		public static void WriteInstallConfigFile(AgentRegistration registration, string filePath = null) {
			// With no path given, the target is InstallConfig.ini in the registration folder, and
			// StreamWriter overwrites any existing file.
			using (var writer = new StreamWriter(filePath ?? Utilities.PathCombine(LocalConfig.Current.RegistrationPath, InstallConfigFileName))) {
				// The site password file must exist, or this read throws and the export stops
				// here.
				WriteIniEntry(writer, "EncryptionPassword", File.ReadAllText(Utilities.PathCombine(LocalConfig.Current.RegistrationPath, CustomerSecretsEncryption.InstallPasswordFileName)));
				// registration.CustomerKey must be set, and its null fields are simply not
				// written.
				WriteIniEntry(writer, "CustomerKey.CustomerId", registration.CustomerKey.CustomerId);
				WriteIniEntry(writer, "Site.Id", registration.CustomerKey.SiteId);
				// The customer key's SiteId is also written as the pull-print site id, so on
				// import both keys carry the same site.
				WriteIniEntry(writer, "SppIdentity.SecureKey.SiteId", registration.CustomerKey.SiteId);
				if (File.Exists(LocalConfig.Current.SetupIniFile)) {
					// Only the versioning URL prefix entry of the main section is loaded from
					// Setup.ini.
					var setupIniFile = Utilities.LoadProfileString(
						LocalConfig.Current.SetupIniFile,
						PrintAgentNames.kSpSetupIniSectionMain,
						PrintAgentNames.kSpSetupIniEntryMpsApiVersioningUrlPrefix);
					var category = new Category("Setup", setupIniFile);
					// The pattern "is { }" matches only a non-null value, so the three versioning
					// entries appear only when a prefix exists.
					if (category?.GetValue(PrintAgentNames.kSpSetupIniEntryMpsApiVersioningUrlPrefix)
						is { } versioningPrefix)
					{
						// A "Production" version is built from the prefix to get its URL suffix
						// and base URL, which are written under keys ending in ".prod". A prefix
						// that is not an absolute URI makes the Uri constructor throw.
						var productionVersion = new PsLib.Version(new Uri(versioningPrefix), "Production");
						WriteIniEntry(writer, $"{PrintAgentNames.kSpSetupIniSectionMain}.{PrintAgentNames.kSpSetupIniEntryMpsApiVersioningUrlPrefix}", versioningPrefix);
						WriteIniEntry(writer, $"{PrintAgentNames.kSpSetupIniSectionMain}.{PrintAgentNames.kSpSetupIniEntryMpsApiVersioningUrlSuffix}.prod", productionVersion.ApiUrlSuffix);
						WriteIniEntry(writer, $"{PrintAgentNames.kSpSetupIniSectionMain}.{PrintAgentNames.kSpSetupIniEntryMpsApiVersioningBaseUrl}.prod", productionVersion.BaseUrl);
					}
				}
				// The public API file's whole text becomes one entry, and that file must exist.
				WriteIniEntry(writer, "PublicApis", StreamUtil.StreamToString(File.OpenRead(LocalConfig.Current.PublicApisPath)));
				// SppIdentity.SecureKey must be set. Its values are written as stored, while the
				// proxy, port and master-data values below go through Encryption.EncryptData.
				var secureKey = registration.SppIdentity.SecureKey;
				WriteIniEntry(writer, "SppIdentity.SecureKey.SitePassword", secureKey.SitePassword);
				WriteIniEntry(writer, "SppIdentity.SecureKey.RsaKey", secureKey.RsaKey);
				WriteIniEntry(writer, "SppIdentity.SecureKey.SiteKey", secureKey.SiteKey);
				//Any additional Print agent architecture paths should be saved here.
				if (File.Exists(Utilities.PathCombine(LocalConfig.Current.ConfigurationPath, FileUtilities.AgentProxyServerFile))) {
					var config = new ConfigurationFile(Utilities.PathCombine(LocalConfig.Current.ConfigurationPath, FileUtilities.AgentProxyServerFile), false);
					var proxyUrl = config.Get(PrintAgentNames.kSpSetupIniSectionMain, SpAgentProxyServerSettings.kUrl);
					// A blank proxy URL skips all three proxy entries. With a URL present, the
					// user name and password are written even when empty.
					if (!String.IsNullOrWhiteSpace(proxyUrl)) {
						WriteIniEntry(writer, PrintAgentNames.kSpSetupIniSectionMain + "." + SpAgentProxyServerSettings.kUrl, Encryption.EncryptData((string)proxyUrl));
						WriteIniEntry(writer, PrintAgentNames.kSpSetupIniSectionMain + "." + SpAgentProxyServerSettings.kUsername, Encryption.EncryptData((string)config.Get(PrintAgentNames.kSpSetupIniSectionMain, SpAgentProxyServerSettings.kUsername)));
						WriteIniEntry(writer, PrintAgentNames.kSpSetupIniSectionMain + "." + SpAgentProxyServerSettings.kPassword, Encryption.EncryptData((string)config.Get(PrintAgentNames.kSpSetupIniSectionMain, SpAgentProxyServerSettings.kPassword)));
					}
				}
				if (File.Exists(Utilities.PathCombine(LocalConfig.Current.ConfigurationPath, FileUtilities.AgentUdpTcpPortOverrideFile))) {
					var config = new ConfigurationFile(Utilities.PathCombine(LocalConfig.Current.ConfigurationPath, FileUtilities.AgentUdpTcpPortOverrideFile), false);
					var port = config.Get(PrintAgentNames.kSpSetupIniSectionMain, SpAgentUdpTcpPortOverrideSettings.kUdpTcpPortOverride);
					// A blank override port writes nothing for this setting.
					if (!String.IsNullOrWhiteSpace(port)) {
						WriteIniEntry(writer, PrintAgentNames.kSpSetupIniSectionMain + "." + SpAgentUdpTcpPortOverrideSettings.kUdpTcpPortOverride, Encryption.EncryptData(port));
					}
				}

                // Master-data entries are exported only when the server value is non-blank. The
                // client, system, user name and password follow it, each encrypted.
                string SAPMasterData = Utilities.PathCombine(LocalConfig.Current.MasterDataPath, PrintAgentNames.kSpAgentSapMaserDataFile);
                if (File.Exists(SAPMasterData))
                {
                    ConfigurationFile sapMasterData = new ConfigurationFile(SAPMasterData, false);
                    if (sapMasterData != null)
                    {
                        string sapServer = sapMasterData.Get(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataServer);
                        if(!string.IsNullOrWhiteSpace(sapServer))
                        {
                            WriteIniEntry(writer, PrintAgentNames.kSpAgentSapMasterDataSection + "." + PrintAgentNames.kSpAgentSapMasterDataServer, Encryption.EncryptData(sapServer));
                            WriteIniEntry(writer, PrintAgentNames.kSpAgentSapMasterDataSection + "." + PrintAgentNames.kSpAgentSapMasterDataSapClient, Encryption.EncryptData((string)sapMasterData.Get(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataSapClient)));
                            WriteIniEntry(writer, PrintAgentNames.kSpAgentSapMasterDataSection + "." + PrintAgentNames.kSpAgentSapMasterDataSapSystem, Encryption.EncryptData((string)sapMasterData.Get(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataSapSystem)));
                            WriteIniEntry(writer, PrintAgentNames.kSpAgentSapMasterDataSection + "." + PrintAgentNames.kSpAgentSapMasterDataUserName, Encryption.EncryptData((string)sapMasterData.Get(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataUserName)));
                            WriteIniEntry(writer, PrintAgentNames.kSpAgentSapMasterDataSection + "." + PrintAgentNames.kSpAgentSapMasterDataPassword, Encryption.EncryptData((string)sapMasterData.Get(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataPassword)));
                        }                                                
                    }
                }
            }
        }

		/// <summary>
		/// Read later SPInstall.msi compatible file, which in addition to previously saved settings also has
		/// ini settings for Setup, one site registration.
		/// </summary>
		public static void ReadInstallSetupFile(string filePath, bool runningSilent) {
			// The given file is copied over the agent's Setup.ini.
			Utilities.CopyFile(filePath, LocalConfig.Current.SetupIniFile);
		}

		public static void ReadInstallConfigFile(string filePath, bool saveAll, out AgentRegistration registration) {
			// Each call builds a new AgentRegistration, separate from the default shared one, and
			// the caller decides whether to save it.
			registration = new AgentRegistration();
			using (var config = new ConfigurationFile(filePath, false)) {
				// The region is read only when its key exists, with the current region's
				// two-letter code as the fallback. It is saved in upper case, so "se" is stored as
				// "SE".
				var region = config.KeyExists(Registry.KeyRegionFormat, Registry.ValueCountry)
					? config.GetString(Registry.KeyRegionFormat,
						Registry.ValueCountry, RegionInfo.CurrentRegion.TwoLetterISORegionName)
					: null;
				if (saveAll && region != null) {
					Registry.LocalMachine.SetValue(Registry.KeyPrintAgent, Registry.ValueRegion, region.ToUpper());
				}
				// The root section holds EncryptionPassword. It feeds the password file, the
				// customer key and the customer secret file below.
				var encryptionPassword = config.GetString(config.RootName, "EncryptionPassword", null);
				if (saveAll && encryptionPassword != null) {
					// CustomerSecretsEncryption caches the first password it reads, so a process
					// that has already read it keeps using the old value.
					File.WriteAllText(Utilities.PathCombine(LocalConfig.Current.RegistrationPath, CustomerSecretsEncryption.InstallPasswordFileName), encryptionPassword);
				}
				var customer = config.GetString("CustomerKey", "CustomerId", null);
				// The customer key is set even when the file lacks these entries, leaving null
				// ids, so IsRegistered can be false afterwards.
				registration.SetCustomerKey(new CustomerKey {
					CustomerId = customer,
					SiteId = config.GetString("Site", "Id", null),
					EncryptionPassword = encryptionPassword,
				});
				if (saveAll) Logger.LogVerbose(registration.CustomerKey.ToSafeString(), "Give customer-key to AgentRegistration");
				// SecurePullPrintIdentity
				var sitePassword = config.GetString("SppIdentity.SecureKey", "SitePassword", null);
				registration.SppIdentity.SetSecureKey(new SecureKey {
					SiteId = config.GetString("SppIdentity.SecureKey", "SiteId", null),
					RsaKey = config.GetString("SppIdentity.SecureKey", "RsaKey", null),
					SiteKey = config.GetString("SppIdentity.SecureKey", "SiteKey", null),
					SitePassword = sitePassword
				});
				if (saveAll) Logger.LogVerbose(registration.SppIdentity.ToSafeString(), "Give SppIdentity to AgentRegistration");
				// An InstallSetup value of object type means the setup-folder layout: the setup
				// file is copied from SetupFolder\SetupFile. Any other layout takes
				// Setup.SetupIniFile's raw text and writes it out as Setup.ini.
				if (Type.GetTypeCode(config.Type(config.RootName, config.RootName + ".InstallSetup")) == TypeCode.Object) { //SPInstall.msi based Install Config
					if (saveAll) {
						ReadInstallSetupFile(Utilities.PathCombine(config.RawItem("InstallConfig.InstallSetup.SetupFolder"), config.RawItem("InstallConfig.InstallSetup.SetupFile")), false);
					}
				} else { //Legacy Install Config
					var setupIniFile = config.RawItem("Setup.SetupIniFile");
					if (setupIniFile != null && saveAll) {
						using (var sw = new StreamWriter(LocalConfig.Current.SetupIniFile)) {
							sw.Write(setupIniFile);
						}
					}
				}
				// SaveCustomerSecret defaults to true, so the file is written unless the config
				// turns it off.
				if (saveAll && config.GetBool("InstallConfig", "SaveCustomerSecret", true)) {
					File.WriteAllText(Utilities.PathCombine(LocalConfig.Current.RegistrationPath, CustomerSecretFileName), encryptionPassword);
				}
				// The raw public API text replaces the local public API file as it is.
				var publicApis = config.RawItem("PublicApis");
				if (saveAll && publicApis != null)
					using (var sw = new StreamWriter(LocalConfig.Current.PublicApisPath)) {
						sw.Write(publicApis);
					}
				// Proxy settings are imported only when the URL, user name and password keys are
				// all present. Each is decrypted with "" as the default and written through
				// AgentProxyServerIni into the configuration folder.
				var hasPwState = config.KeyExists(PrintAgentNames.kSpAgentProxyServerSection, SpAgentProxyServerSettings.kUrl)
						&& config.KeyExists(PrintAgentNames.kSpAgentProxyServerSection, SpAgentProxyServerSettings.kUsername)
						&& config.KeyExists(PrintAgentNames.kSpAgentProxyServerSection, SpAgentProxyServerSettings.kPassword);
				if (saveAll && hasPwState) {
					//save to proxy.ini file prior to loading
					var proxyUrl = config.GetEncryptedString(PrintAgentNames.kSpAgentProxyServerSection, SpAgentProxyServerSettings.kUrl, "");
					var proxyUserName = config.GetEncryptedString(PrintAgentNames.kSpAgentProxyServerSection, SpAgentProxyServerSettings.kUsername, "");
					var proxyPassword = config.GetEncryptedString(PrintAgentNames.kSpAgentProxyServerSection, SpAgentProxyServerSettings.kPassword, "");
					//write to file
					using (var psr = new AgentProxyServerIni(true, false)) {
						psr.setUrl(proxyUrl);
						psr.setUsername(proxyUserName);
						psr.setPassword(proxyPassword);
						psr.write(LocalConfig.Current.ConfigurationPath);
					}
				}
            // The port override follows the same pattern: it is decrypted and written through
            // AgentUdpTcpPortOverrideIni into the configuration folder.
            var portState = config.KeyExists(PrintAgentNames.kSpAgentUdpTcpPortOverrideSection, SpAgentUdpTcpPortOverrideSettings.kUdpTcpPortOverride);
            if (saveAll && portState) {
                //save to udpprotoverride.ini file prior to loading
                var portValue = config.GetEncryptedString(PrintAgentNames.kSpAgentUdpTcpPortOverrideSection, SpAgentUdpTcpPortOverrideSettings.kUdpTcpPortOverride, "");
                //write to file
                using (var u = new AgentUdpTcpPortOverrideIni(true, false)) {
                    u.setUdpTcpPortOverride(portValue);
                    u.write(LocalConfig.Current.ConfigurationPath);
                }
            }

            // Master data is imported only when a server key exists. The target folder is created
            // first if it is missing.
            if (config.KeyExists(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataServer) && saveAll)
            {
                string server = LocalConfig.Current.SapMasterDataPath;
                string directoryName = Path.GetDirectoryName(server);

                if (!String.IsNullOrWhiteSpace(directoryName) && !Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                using (ConfigurationFile sapMasterDataIni = new ConfigurationFile(server, false))
                {
                    // CreateIfMissing lets the Set calls below produce a new file when none exists
                    // yet, and WriteIfNeeded then saves it.
                    sapMasterDataIni.CreateIfMissing = true;
                    if (sapMasterDataIni != null)
                    {
                        var sapMasterDataServer = config.GetEncryptedString(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataServer, "");
                        // The system value read from the config is stored twice, under the
                        // system-id name and under its own name.
                        string systemId = config.GetEncryptedString(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataSapSystem, "");
                        sapMasterDataIni.Set(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataSystemId, systemId);
                        sapMasterDataIni.Set(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataServer, sapMasterDataServer);
                        sapMasterDataIni.Set(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataSapClient, config.GetEncryptedString(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataSapClient, ""));
                        sapMasterDataIni.Set(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataSapSystem, config.GetEncryptedString(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataSapSystem, ""));
                        sapMasterDataIni.Set(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataUserName, config.GetEncryptedString(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataUserName, ""));
                        sapMasterDataIni.Set(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataPassword, config.GetEncryptedString(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapMasterDataPassword, ""));
                        // A new Guid is generated on every import, replacing any share id the file
                        // already held.
                        sapMasterDataIni.Set(PrintAgentNames.kSpAgentSapMasterDataSection, PrintAgentNames.kSpAgentSapConnectionShareId, Guid.NewGuid().ToString());
                        sapMasterDataIni.WriteIfNeeded();
                    }
                }
            }                      
			}
        }

		public static bool HaveInstallConfigFile {
			get {
				var filePath = InstallConfigFilePath;
				// The file path is never null here in practice, so the answer rests on File.Exists
				// alone.
				return filePath != null && File.Exists(filePath);
			}
		}

		public static string InstallConfigFilePath {
			get {
				return Utilities.PathCombine(LocalConfig.Current.RegistrationPath,
					InstallConfigFileName);
			}
		}

		/// <summary>
		/// The starting point is the SetupFolder entry of InstallConfig.InstallSetup. That folder
		/// and then each parent are checked for a "Profiles" subfolder.
		/// </summary>
		static string GetInstallationSourcePath() {
			var file = Utilities.PathCombine(LocalConfig.Current.RegistrationPath, "InstallConfig.ini");
			if (file != null && File.Exists(file)) {
				using (var config = new ConfigurationFile(file, false)) {
					var dir = config.GetString("InstallConfig.InstallSetup", "SetupFolder", null);
					if (dir != null) {
						if (Directory.Exists(Path.Combine(dir, "Profiles")))
							return dir;
						// Check parent folders for "Profiles" folder
						while (dir.Length > 3) {
							// Example: from "C:\A\B\Setup" the search checks "C:\A\B", then
							// "C:\A", then "C:\". It stops there because the length is no longer
							// over 3.
							dir = Path.GetDirectoryName(dir);
							if (dir == null) return null;
							if (Directory.Exists(Path.Combine(dir, "Profiles")))
								return dir;
						}
					}
				}
			}
			// Null covers three cases: no InstallConfig.ini, no SetupFolder entry, or no
			// "Profiles" folder on the path.
			return null;
		}

		/// <summary>
		/// Installation source path, i.e. PrintAgent\Account folder at source. Null if not known.
		/// </summary>
		public static string InstallationSourcePath => _installationSourcePath.Value;
	}
}
