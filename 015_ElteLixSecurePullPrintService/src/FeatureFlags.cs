/*
 * Data contracts for serializable on/off switches. FeatureFlags holds five booleans and also
 * implements IFeatureFlagsProvider. FeatureFlagsForLocalUi extends it with one extra flag.
 */
using ElteLix.SecurePullPrint.Core;

namespace ElteLix.SecurePullPrint.Service
{
	[System.Runtime.Serialization.DataContractAttribute]
	public class FeatureFlags : IFeatureFlagsProvider
	{
		[System.Runtime.Serialization.DataMemberAttribute]
		public bool SecurePullPrintEnabled { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public bool DirectPrintEnabled { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public bool PolicyPrintEnabled { get; set; }
		
		[System.Runtime.Serialization.DataMemberAttribute]
		public bool WfhModeEnabled { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute]
		public bool BlueprintServerlessMode { get; set; }
	}

	/// <summary>
	/// Because it derives from FeatureFlags, its serialized form carries all five inherited flags
	/// plus MobileEnabled. An instance can be passed wherever a FeatureFlags is expected.
	/// </summary>
	[System.Runtime.Serialization.DataContractAttribute]
	public class FeatureFlagsForLocalUi : FeatureFlags
	{
		[System.Runtime.Serialization.DataMemberAttribute]
		public bool MobileEnabled { get; set; }
	}

}
