using System;
using System.Collections.Generic;
using System.Reflection;

using ElteLix.PrintAgent.Contracts;

namespace ElteLix.PrintAgent
{
    internal sealed partial class JobTrimmer
    {
        /// <summary>The job being trimmed; SetAttribute writes the trimmed values back into it.</summary>
        object root;

        /// <summary>
        /// Applies the protection rules to the value at the dotted path and stores the result in the job. Values
        /// of other types than string that a rule covers are reset to their default; values inside arrays share
        /// the array's path and are left as they are.
        /// </summary>
        void SetAttribute(string path, object value)
        {
            var text = value is string s ? s : value is DateTime time ? time.ToString("o") : value?.ToString();
            var trimmed = TrimField(path, text);
            var protectedValue = value is string || value == null ? (object)trimmed : (trimmed == text ? value : null);
            if (!Equals(protectedValue, value) || value is string)
                Store(path, protectedValue);
        }

        void Store(string path, object value)
        {
            if (root == null || string.IsNullOrEmpty(path)) return;
            var names = path.Split('.');
            var target = root;
            for (var i = 0; i < names.Length - 1 && target != null; i++)
                target = Read(target, names[i]);
            if (target == null) return;

            var last = names[names.Length - 1];
            if (target is Dictionary<string, object> dictionary)
            {
                if (dictionary.ContainsKey(last)) dictionary[last] = value;
                return;
            }
            var field = target.GetType().GetField(last, BindingFlags.Public | BindingFlags.Instance);
            if (field == null || field.FieldType.IsArray) return;
            if (value == null && field.FieldType.IsValueType)
                value = Activator.CreateInstance(field.FieldType);
            if (value == null || field.FieldType.IsInstanceOfType(value))
                field.SetValue(target, value);
        }

        static object Read(object target, string name)
        {
            if (target is Dictionary<string, object> dictionary)
                return dictionary.TryGetValue(name, out var value) ? value : null;
            var field = target.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
            return field == null || field.FieldType.IsArray ? null : field.GetValue(target);
        }
    }
}
