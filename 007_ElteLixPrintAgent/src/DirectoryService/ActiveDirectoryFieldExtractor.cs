/*
 * Builds a name-to-value dictionary of output fields from the properties of one directory search
 * result, following the field mappings in ActiveDirectorySettings. ListAllFieldProperties returns
 * every property name those mappings read. AssembleOutput tries each field's mappings in order
 * through AssembleField, taking the first non-null value or else the field's Default.
 * AssembleField reads each property's first value, passes it through value replacement, character
 * replacement, trimming and regex extraction, and joins whatever remains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using ElteLix.PrintAgent.Logging;

namespace ElteLix.PrintAgent.DirectoryService
{
    public sealed class ActiveDirectoryFieldExtractor
    {
        private ActiveDirectorySettings _settings;

        /// <summary>
        /// Without settings, ListAllFieldProperties returns an empty list and AssembleOutput an
        /// empty dictionary.
        /// </summary>
        public ActiveDirectoryFieldExtractor()
        {
        }

        public ActiveDirectoryFieldExtractor(ActiveDirectorySettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Names can repeat when several mappings read the same property; the list is not
        /// deduplicated.
        /// </summary>
        public List<string> ListAllFieldProperties()
        {
            var allProperties = new List<string>();

            if (_settings == null) return allProperties;

            foreach (var field in _settings.Fields)
            {
                if (field.Mappings == null) continue;

                foreach (var mapping in field.Mappings)
                {
                    allProperties.AddRange(mapping.GetMappingProperties());
                }
            }

            return allProperties;
        }

        public Dictionary<string, string> AssembleOutput(IDictionary searchResultProperties)
        {
            var fieldResults = new Dictionary<string, string>();

            if (_settings == null) return fieldResults;

            foreach (var field in _settings.Fields)
            {
                if (field.Mappings == null) continue;

                foreach (var mapping in field.Mappings)
                {
                    var fieldProperty = AssembleField(mapping, searchResultProperties, ReadPropertyValue);

                    if(fieldProperty != null)
                    {
                        fieldResults[field.Name] = fieldProperty;
                        // The first mapping with a value wins, and later mappings for the field
                        // are not evaluated.
                        break;
                    }
                }

                // The field gets Default, which may be null, when no mapping produced a value.
                if (fieldResults.ContainsKey(field.Name) == false)
                    fieldResults[field.Name] = field.Default;
            }

            return fieldResults;
        }


        /// <summary>
        /// Returns the first element of a multi-valued property as text, or null when the entry is
        /// not enumerable or has no elements.
        /// </summary>
        internal string ReadPropertyValue(IDictionary collection, string propertyName)
        {
            if (collection[propertyName] is IEnumerable values)
            {
                foreach (var value in values)
                {
                    return value.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Lets AssembleField take its reader as a parameter; AssembleOutput passes
        /// ReadPropertyValue.
        /// </summary>
        internal delegate string ReadPropertyValueFunc(IDictionary collection, string propertyName);

        internal string AssembleField(Mapping mapping, IDictionary properties, ReadPropertyValueFunc readPropertyValueFunc)
        {
            try
            {
                List<string> mappingProperties = null;

                // CombineProperties takes precedence over Property when both are set, matching
                // GetMappingProperties.
                if (mapping.CombineProperties?.Properties != null)
                {
                    mappingProperties = new List<string>(mapping.CombineProperties.Properties);
                }
                else
                {
                    mappingProperties = new List<string> { mapping.Property };
                }

                var values = new List<string>();
                foreach (var mappingProperty in mappingProperties)
                {
                    // Missing properties and blank values are skipped rather than treated as
                    // errors.
                    if (properties.Contains(mappingProperty) == false)
                        continue;

                    var value = readPropertyValueFunc(properties, mappingProperty);
                    if (string.IsNullOrWhiteSpace(value))
                        continue;

                    if (mapping.ValueReplacements != null)
                    {
                        foreach (var cvp in mapping.ValueReplacements)
                        {
                            // Matches the whole value, case-insensitively. Only the first matching
                            // rule applies, and a blank With removes the value.
                            if (string.Compare(value, cvp.Value, true) == 0)
                            {
                                value = string.IsNullOrWhiteSpace(cvp.With) ? null : cvp.With;
                                break;
                            }
                        }
                    }

                    if (value != null && mapping.CharacterReplacements != null)
                    {
                        foreach (var cr in mapping.CharacterReplacements)
                        {
                            // Each rule is applied in order to every occurrence. A null or empty
                            // Value makes Replace throw, and the catch below then returns null for
                            // the whole mapping.
                            value = value.Replace(cr.Value ?? "", cr.With ?? "");
                        }
                    }

                    if (value != null && mapping.TrimCharacters != null)
                    {
                        foreach (var tc in mapping.TrimCharacters)
                        {
                            // Control characters are dropped before the same rule's Start and End
                            // trims; for example, Start "0" turns "0042" into "42".
                            if (tc.RemoveControlCharacters)
                            {
                                var sb = new StringBuilder(value.Length);
                                foreach (var c in value)
                                {
                                    if (Char.IsControl(c) == false)
                                    {
                                        sb.Append(c);
                                    }
                                }

                                value = sb.ToString();
                            }
                            if (tc.Start != null)
                                value = value.TrimStart(tc.Start.ToCharArray());
                            if (tc.End != null)
                                value = value.TrimEnd(tc.End.ToCharArray());
                        }
                    }

                    if (value != null && mapping.ExtractSubString != null)
                    {
                        var regex = new Regex(mapping.ExtractSubString.Regex);

                        var mch = regex.Match(value);

                        // Keeps only capture group 1; a pattern with no group, or no match, drops
                        // the value. For example, ^(\w+)@ on "user@host" gives "user".
                        if (mch.Groups.Count <= 1 || mch.Groups[1].Success == false)
                            value = null;
                        else
                            value = mch.Groups[1].Value;
                    }

                    if (value != null)
                        values.Add(value);
                }

                // Values are joined in property order with the CombineProperties separator, or
                // with nothing for a single Property; for example, "first" and "last" with a space
                // give "first last".
                if (values.Count > 0)
                    return string.Join(mapping.CombineProperties?.Separator ?? "", values.ToArray());
            }
            catch (Exception ex)
            {
                // Errors such as an invalid pattern are logged and the mapping yields null, so
                // AssembleOutput moves on to the next mapping.
                Logger.LogWarning(ex.Message);
            }

            return null;
        }
    }

}
