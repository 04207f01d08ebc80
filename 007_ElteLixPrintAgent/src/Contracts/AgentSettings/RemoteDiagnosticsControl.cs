/*
 * Carries optional logging levels for the service and for injected processes. Each level is stored
 * as raw wire text behind a nullable enum property.
 */
using System;
using System.Runtime.Serialization;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class RemoteDiagnosticsControl
	{
		[DataMember(IsRequired = false, Name = nameof(ServiceLoggingLevel))]
		string serviceLoggingLevel;
		[DataMember(IsRequired = false, Name = nameof(InjectedProcessLoggingLevel))]
		string injectedProcessLoggingLevel;

		public LoggingLevel? ServiceLoggingLevel
		{
			// Missing or unrecognized text reads back as null rather than a default level, and
			// Enum.TryParse also accepts numeric text. Assigning null stores a null string.
			get => Enum.TryParse(serviceLoggingLevel, true, out LoggingLevel level) ? level : default(LoggingLevel?);
			set => serviceLoggingLevel = value?.ToString();
		}
		public LoggingLevel? InjectedProcessLoggingLevel
		{
			get => Enum.TryParse(injectedProcessLoggingLevel, true, out LoggingLevel level) ? level : default(LoggingLevel?);
			set => injectedProcessLoggingLevel = value?.ToString();
		}

		public override string ToString() => $"{nameof(RemoteDiagnosticsControl)}({nameof(ServiceLoggingLevel)}: {ServiceLoggingLevel}, {nameof(InjectedProcessLoggingLevel)}: {InjectedProcessLoggingLevel})";
	}
}
