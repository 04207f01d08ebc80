/*
 * Data contracts for regions, jobs with delegation and cost details, drivers and their
 * configurations, a nested location tree, detected location info with matched rules, billing
 * accounts and PIN details. Most types are plain serialized properties. Only
 * DelegatePrintForLocalUi and LocationInfoForLocalUi add logic: a computed flag and a formatted
 * ToString.
 */
using System;
using System.Runtime.Serialization;
using Evritro.Mps.SecurePullPrint.Interfaces;

namespace ElteLix.SecurePullPrint.Service
{
	[DataContract]
	public class ListRegionsResponse : ResponseBase
	{
		[DataMember]
		public string[] Regions { get; set; }

		[DataMember]
		public string CurrentRegion { get; set; }
	}

	[DataContract]
	public class GetDataPrivacyRegionsResponse : ResponseBase
	{
		[DataMember]
		public DataPrivacyRegionForScout[] Regions { get; set; }

		[DataMember]
		public string DeploymentDefaultRegion { get; set; }
	}

	[DataContract]
	public class JobForLocalUi
	{
		[DataMember]
		public Guid Identifier { get; set; }

		/// <summary>
		/// The time is carried as a string, so its format is set by the code that fills it, not by
		/// this contract.
		/// </summary>
		[DataMember]
		public string SubmittedTime { get; set; }

		[DataMember]
		public string DocumentName { get; set; }

		[DataMember]
		public Contents Contents { get; set; }

		[DataMember]
		public DelegatePrintForLocalUi DelegatePrint { get; set; }

		[DataMember]
		public JobCostForLocalUi JobCost { get; set; }

		/// <summary>
		/// The state is a raw integer rather than an enum, and no mapping of its values is defined
		/// here.
		/// </summary>
		[DataMember]
		public int JobState { get; set; }
	}

	[DataContract]
	public class DelegatePrintForLocalUi: DelegatePrint
	{
		/// <summary>
		/// Not a DataMember, so it is not serialized. It is true whenever the inherited
		/// OwnerDisplayName is non-empty; both "" and null give false.
		/// </summary>
		public bool IsDelegatedJob => !String.IsNullOrEmpty(OwnerDisplayName);

		[DataMember]
		public DelegatePrintUser[] DelegateTo { get; set; }
	}

	[DataContract]
	public class DriverInfoForLocalUi
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Manufacturer { get; set; }
		
		[DataMember]
		public string Version { get; set; }

		[DataMember]
		public bool IsCloud { get; set; }

		[DataMember]
		public DriverConfigurationForLocalUi[] Configurations { get; set; }
	}

	[DataContract]
	public class DriverConfigurationForLocalUi
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public bool Readonly { get; set; }
	}

	[DataContract]
	public class LocationForLocalUi
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Label { get; set; }

		/// <summary>
		/// This self-referencing array lets locations nest to any depth.
		/// </summary>
		[DataMember]
		public LocationForLocalUi[] Children { get; set; }
	}

	[DataContract]
	public class LocationInfoForLocalUi
	{
		[DataMember]
		public bool AutoDetect { get; set; }

		[DataMember]
		public Guid? Id { get; set; }

		[DataMember]
		public bool IsDefault { get; set; }

		[DataMember]
		public MatchedRuleForLocalUi[] MatchedRules { get; set; }

		[DataMember]
		public string Path { get; set; }

		/// <summary>
		/// Debug text. With Id null, Path "Office", AutoDetect true and IsDefault true, the null
		/// Guid? renders as empty, giving "(Office) Auto: True (default)".
		/// </summary>
		public override string ToString()
		{
			return $"{Id}({Path}) Auto: {AutoDetect}{(IsDefault ? " (default)" : "")}";
		}
	}

	[DataContract]
	public class MatchedRuleForLocalUi
	{
		/// <summary>
		/// String constants for rule kinds. Name is a free string, and nothing here limits it to
		/// these three values.
		/// </summary>
		public const string IpRange = "IpRange";
		public const string Ssid	= "Ssid";
		public const string Gateway = "Gateway";

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Value { get; set; }
	}
	[DataContract]
	public class BillingAccountsResponseForLocalUi
	{
		[DataMember]
		public Guid? ActiveAccountId { get; set; }

		[DataMember]
		public decimal? EffectiveBalance { get; set; }

		[DataMember]
		public Account[] Accounts { get; set; }

		[DataMember]
		public string UserPortalUrl { get; set; }

		[DataMember]
		public string UserPortalUrlChangeActiveAccount { get; set; }

	}

	[DataContract]
	public class PinCodeResponseForLocalUi
	{
		[DataMember]
		public string PinCode { get; set; }

		[DataMember]
		public string Username { get; set; }

		[DataMember]
		public string ExpiresAt { get; set; }

		[DataMember]
		public string WarnAboutExpirationAfter { get; set; }

		[DataMember]
		public bool? SuppressNotifications { get; set; }
	}
}
