using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ElteLix.PrintAgent.Contracts.AgentSettings
{
	public partial class ProtectionField
	{
		/// <summary>
		/// Whether the rule covers the dotted field path: Field names the path, case-insensitively, with "*"
		/// standing for any part ("User.*" covers "User.UserName").
		/// </summary>
		public bool MatchExpression(string field)
		{
			if (string.IsNullOrEmpty(Field) || field == null) return false;
			var pattern = "^" + Regex.Escape(Field).Replace("\\*", ".*") + "$";
			return Regex.IsMatch(field, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		}

		/// <summary>
		/// The value as it may be sent: hashed (Base64 SHA-256 of its UTF-8 text), omitted (null), or as it is.
		/// </summary>
		public string Evaluate(string field, string value)
		{
			if (value == null) return null;
			if ((Type & ProtectionType.Omitted) != 0) return null;
			if ((Type & ProtectionType.Hashed) != 0)
				return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
			return value;
		}
	}
}
