/*
 * Converts keywords between two naming styles. PddToIppKeyword produces a kebab-case keyword with
 * a hyphen before each run of digits. Ppdize joins hyphenated words into one word with each part
 * capitalized.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CaseExtensions;

namespace PrinterPreferenceCli
{
    public static class StringExtensions
    {
        public static string PddToIppKeyword(this string keyword)
        {
            var kebab = keyword.ToKebabCase();

            var builder = new StringBuilder();

            builder.Append(kebab[0]);

            for (var i = 1; i < kebab.Length; i++)
            {
                // A hyphen goes only before the first digit of a run: a kebab string "tray12"
                // becomes "tray-12". The first character is copied before the loop, so the input
                // must not be empty.
                if (char.IsDigit(kebab[i]) && !char.IsDigit(kebab[i - 1]))
                {
                    builder.Append('-');
                    builder.Append(kebab[i]);
                }
                else
                {
                    builder.Append(kebab[i]);
                }
            }

            return builder.ToString();
        }

        public static string Ppdize(this string value)
        {
            // For "output-bin", CapitalizeAfter gives "Output-Bin", and removing the hyphens gives
            // "OutputBin".
            return value.CapitalizeAfter('-')!.Replace("-", "");
        }

        public static string? CapitalizeAfter(this string s, params char[] chars)
        {
            var set = new HashSet<char>(chars);

            var builder = new StringBuilder(s);

            builder[0] = char.ToUpper(builder[0]);

            // The loop stops one short of the end so builder[i + 1] stays in range; a trailing
            // separator is left unchanged.
            for (var i = 1; i < builder.Length - 1; i++)
            {
                if (!set.Contains(builder[i]))
                    continue;

                builder[i + 1] = char.ToUpper(builder[i + 1]);
            }

            return builder.ToString();
        }
    }
}
