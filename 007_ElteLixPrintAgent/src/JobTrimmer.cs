/*
 * Walks a job's object graph by reflection and passes every leaf value, keyed by its dotted field
 * path, to SetAttribute. On the way, strings may be nulled, times and addresses become strings,
 * and other values keep their type or use ToString. Trim(Job) records the root and starts with an
 * empty scope, following public fields, Dictionary<string, object> entries and array elements down
 * to a fixed depth. The InformationProtection rules drive field matching in MatchFieldName and
 * value replacement in TrimField.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using ElteLix.PrintAgent;
using ElteLix.PrintAgent.Contracts;
using ElteLix.PrintAgent.Contracts.AgentSettings;

using Destination = ElteLix.Destination;

namespace ElteLix.PrintAgent
{
    internal sealed partial class JobTrimmer
    {
        /// <summary>
        /// Paths listed here keep their original string even when empty-string trimming is on. The
        /// comparison is exact and case-sensitive against the path with its leading dots removed.
        /// </summary>
        public static string[] TrimStringExclusions = new string[] { "SNMP.SerialNumber2" };

        InformationProtection Protection { get; set; }
        bool TrimEmptyStrings { get; set; }

        public JobTrimmer(InformationProtection informationProtection, bool trimEmptyStrings)
        {
            // A null argument gets a fresh default. A null Fields array is replaced on the
            // passed-in object itself, so the caller's settings instance also ends up holding an
            // empty array.
            Protection = informationProtection ?? new InformationProtection();
            Protection.Fields = Protection.Fields ?? new ProtectionField[0];

            TrimEmptyStrings = trimEmptyStrings;
        }

        /// <summary>
        /// Stores the job as root before walking it; each call replaces root.
        /// </summary>
        public void Trim(Job job)
        {
            root = job;
            Trim(job, string.Empty);
        }

        public string TrimField(string field, string value)
        {
            // Every rule whose expression matches the field evaluates the original value, and the
            // last match wins. If rules R1 and R2 both match, the result is R2 applied to value,
            // not R2 applied to R1's output. With no match, value is returned unchanged.
            return Protection.Fields.Aggregate(value,
            (current, protection) => protection.MatchExpression(field)
                ? protection.Evaluate(field, value)
                : current);
        }

        ProtectionType GetProtectionType(string name)
        {
            ProtectionType protectionType;
            // Enum.TryParse here is case-sensitive and also accepts numeric strings, so "3" parses
            // even if no member has that value. Anything else throws.
            if (!Enum.TryParse(name, out protectionType))
            {
                throw new InvalidOperationException(string.Format("Unknown ProtectionType '{0}'", name));
            }

            return protectionType;
        }


        bool MatchFieldName(string fieldName, string attributePath)
        {
            if (IPAddress.TryParse(fieldName, out var _)) return false;

            // True when any rule matches "path.field". For example, attributePath "Destination"
            // and fieldName "DeviceName" test "Destination.DeviceName".
            return Protection.Fields.Aggregate(false,
            (current, protection) => current || protection.MatchExpression(attributePath + "." + fieldName));
        }


        /// <summary>
        /// recursionTtl drops by one per level. The root runs with 16, and a value 15 levels down
        /// arrives with 1 and is skipped with a warning, so at most 14 levels under the root are
        /// visited.
        /// </summary>
        void Trim(object obj, string scope, int recursionTtl = 16)
        {
            const string assertionBase = "Namespace: ElteLix\n" +
                "Class: JobTrimmer\n" +
                "Method: Trim(object obj, string scope, int recursionTtl)\n\n" +
                "MaxStructureDepthLimit has been reached.\n\n" +
                "Ignoring children of: ";

            // Scopes are built as "." plus the name from an empty root, so
            // ".Destination.DeviceName" becomes "Destination.DeviceName".
            var scopePath = scope.Trim('.');

            if (recursionTtl <= 1)
            {
                Log.Warning(assertionBase + scopePath);
                return;
            }

            if (obj == null) return;

            // The checks use exact GetType equality, so subclasses fall through to the field walk.
            // ulong and bool must be tested before the primitive case, which would otherwise turn
            // them into text.
            if (obj.GetType() == typeof(string))
            {
                var str = (string)obj;
                // Whitespace-only strings become null only when TrimEmptyStrings is set; an
                // excluded path then restores the original.
                if (TrimEmptyStrings && string.IsNullOrWhiteSpace(str)) str = null;
                foreach (var exclusion in TrimStringExclusions)
                {
                    if (exclusion.Equals(scopePath))
                    {
                        str = (string)obj;
                        break;
                    }
                }
                SetAttribute(scopePath, str);
                return;
            }

            if (obj.GetType() == typeof(ulong))
            {
                SetAttribute(scopePath, Convert.ToUInt64(obj));
                return;
            }

            if (obj.GetType() == typeof(bool))
            {
                SetAttribute(scopePath, Convert.ToBoolean(obj));
                return;
            }

            if (obj.GetType() == typeof(JobMetaData.IPv6Address))
            {
                SetAttribute(scopePath, ToStringWithIPv6Support((JobMetaData.IPv6Address)obj));
                return;
            }

            if (obj.GetType() == typeof(IPAddress))
            {
                SetAttribute(scopePath, obj.ToString());
                return;
            }

            if (obj.GetType() == typeof(DateTime))
            {
                SetAttribute(scopePath, Convert.ToDateTime(obj));
                return;
            }

            if (obj.GetType() == typeof(TimeSpan))
            {
                // Formats the span as a time of day: 1 h 30 min gives "01:30:00.0000000", while 25
                // h wraps to "01:00:00.0000000" because the day is dropped. A negative span makes
                // the addition throw.
                SetAttribute(scopePath, (DateTime.MinValue + (TimeSpan)obj).ToString("HH:mm:ss.fffffff"));
                return;
            }

            if (obj.GetType() == typeof(DateTimeOffset))
            {
                var dateTimeOffsetObj = (DateTimeOffset)obj;
                SetAttribute(scopePath, dateTimeOffsetObj.ToString("o"));
                return;
            }

            // Any remaining primitives, such as int and double, plus decimal, MediaType and Uri
            // are stored as their ToString text.
            if (obj.GetType().IsPrimitive ||
                obj.GetType() == typeof(decimal) ||
                obj.GetType() == typeof(Destination.MediaType) ||
                obj.GetType() == typeof(Uri))
            {
                SetAttribute(scopePath, obj.ToString());
                return;
            }

            // Enums are stored by member name, or as a number when the value has no named member.
            if(obj.GetType().BaseType == typeof(Enum))
            {
                SetAttribute(scopePath, obj.ToString());
                return;
            }

            // Only an exact Dictionary<string, object> is entered, and each key extends the path
            // like a field name.
            if (obj.GetType() == typeof(Dictionary<string, object>))
            {
                var dictionary = (Dictionary<string, object>)obj;

                foreach (var pair in dictionary)
                {
                    Trim(pair.Value, scope + "." + pair.Key, recursionTtl - 1);
                }
                return;
            }

            // Array elements reuse the array's own scope, so every item of a Pages array is
            // reported under the same "Pages" path.
            if (obj.GetType().IsArray)
            {
                var array = (Array)obj;

                foreach (var value in array)
                {
                    Trim(value, scope, recursionTtl - 1);
                }

                return;
            }

            // Any other object is walked through its public fields only, static ones included;
            // properties are not visited.
            foreach (var field in obj.GetType().GetFields())
            {
                Trim(field.GetValue(obj), scope + "." + field.Name, recursionTtl - 1);
            }
        }

        static string ToStringWithIPv6Support(JobMetaData.IPv6Address ipv6Address)
        {
            // Both halves are printed as 16 uppercase hex digits, High first. High 1 and Low 255
            // give "0000000000000001" followed by "00000000000000FF", 32 characters with no
            // separators.
            return $"{(ulong) ipv6Address.High:X16}{(ulong) ipv6Address.Low:X16}";
        }
    }
}
