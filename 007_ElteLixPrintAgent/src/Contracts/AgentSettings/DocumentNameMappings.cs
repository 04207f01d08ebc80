/*
 * Holds document name mappings whose Matches patterns arrive as strings. Preprocess must be called
 * after deserialization to compile them into each mapping's Regexes, which the serializer never
 * fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class DocumentNameMappings
	{
		[DataMember]
		public string Default { get; set; }

		[DataMember(IsRequired = true)]
		public DocumentMapping[] Mappings { get; set; }

		// Return the number of patterns which failed to compile
		public int Preprocess()
		{
			var failures = 0;
			foreach (var mapping in Mappings)
			{
				var regexes = new List<Regex>();
				// A null Matches is treated as empty, so that mapping gets an empty Regexes array
				// rather than null.
				foreach (var regex in (mapping.Matches ?? new string[0]).Select(pattern =>
				{
					try
					{
						return new Regex(pattern);
					}
					catch (ArgumentException)
					{
						// An invalid pattern becomes null so it is counted and skipped while the
						// mapping's other patterns still compile; for example, patterns ["a+",
						// "("] keep one regex and return 1.
						return null;
					}
				}))
				{
					if (regex == null)
						failures++;
					else
						regexes.Add(regex);
				}
				mapping.Regexes = regexes.ToArray();
			}
			return failures;
		}

		public override string ToString() => $"{nameof(DocumentNameMappings)}({nameof(Default)}: \"{Default}\", {nameof(Mappings)}: {Mappings.Length})";
	}

	[DataContract(Namespace = "http://www.vendor.example/Beacon")]
	public class DocumentMapping
	{
		[DataMember(IsRequired = true)]
		public string Name { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public string Description { get; set; }

		[DataMember(IsRequired = true)]
		public string[] Matches { get; set; }

		/// <summary>
		/// Has no DataMember, so it stays null until Preprocess runs.
		/// </summary>
		public Regex[] Regexes { get; set; }
	}
}
