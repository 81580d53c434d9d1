/*
 * Extension methods that apply each TransformFunction to a text and group the functions into
 * sections. transform dispatches on the function and returns an empty string for null or empty
 * input. The line-based transforms split on CRLF, LF or CR, work on each line, and rejoin the
 * lines with the first break found in the text. Two regexes find words: one for camel, snake and
 * kebab case, and one for capitalized and title case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace TransformText
{
    public enum SectionType
    {
        Case,
        Cleanup,
        Other
    }

    /// <summary>
    /// getSection compares members by their declared order, so adding or moving a member changes
    /// which section others fall into.
    /// </summary>
    public enum TransformFunction
    {
        [Description("descCapitalizeCase")]
        CapitalizedCase,

        [Description("descTitleCase")]
        TitleCase,

        [Description("descUpperCase")]
        UpperCase,

        [Description("descLowerCase")]
        LowerCase,

        [Description("descSentenceCase")]
        SentenceCase,

        [Description("descCamelCase")]
        CamelCase,

        [Description("descCamelCaseLowCase")]
        CamelCaseLowCase,

        [Description("descSnakeCase")]
        SnakeCase,

        [Description("descKebabCase")]
        KebabCase,

        [Description("descRandomCase")]
        RandomCase,

        [Description("descRemoveEmptyLines")]
        RemoveEmptyLines,

        [Description("descRemoveDuplicateLines")]
        RemoveDuplicateLines,

        [Description("descReverse")]
        Reverse,

        [Description("descURLEncoded")]
        URLEncoded,

        [Description("descUpsideDown")]
        UpsideDown
    }

    /// <summary>
    /// What each TransformFunction does to a text. Word-based transforms (camel, snake, kebab)
    /// work line by line and keep the line breaks; the line transforms keep the text's own line
    /// break.
    /// </summary>
    public static class TransformFunctions
    {
        static readonly Random _random = new Random();

        /// <summary>Words for camel, snake and kebab case: runs of letters split at case humps, and runs of digits.</summary>
        static readonly Regex _words = new Regex(@"\p{Lu}+(?=\p{Lu}[\p{Ll}\p{M}])|\p{Lu}?[\p{Ll}\p{M}]+|\p{Lu}+|[\p{Lo}\p{Lt}\p{Lm}]+|\p{Nd}+");

        /// <summary>Words for capitalized and title case: the apostrophe stays inside a word (don't).</summary>
        static readonly Regex _plainWords = new Regex(@"[\p{L}\p{Nd}][\p{L}\p{M}\p{Nd}'\u2019]*");

        /// <summary>
        /// \r\n is tried first, so a CRLF counts as one break and not two.
        /// </summary>
        static readonly Regex _lineBreak = new Regex(@"\r\n|\n|\r");

        /// <summary>Short articles, conjunctions and prepositions that title case leaves in lower case.</summary>
        static readonly HashSet<string> _minorWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "a", "an", "the", "and", "but", "or", "nor", "for", "so", "yet", "as", "at", "by", "in", "of", "on", "to", "up", "via"
        };

        /// <summary>
        /// The character at each index here maps to the character at the same index in
        /// UPSIDE_DOWN_CHARS, so the two strings must stay aligned.
        /// </summary>
        const string NORMAL_CHARS = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789.,'\"!?()[]{}<>&_;";
        const string UPSIDE_DOWN_CHARS = "ɐqɔpǝɟƃɥᴉɾʞlɯuodbɹsʇnʌʍxʎz∀ꓭƆᗡƎℲ⅁HIſꓘ˥WNOԀΌᴚS⊥∩ΛMX⅄Z0ƖᄅƐㄣϛ9ㄥ86˙',„¡¿)(][}{><⅋‾؛";

        public static SectionType getSection(this TransformFunction function)
        {
            // Every member up to RandomCase is Case, and the members up to RemoveDuplicateLines
            // are Cleanup. For example, TitleCase gives Case and Reverse gives Other.
            if (function <= TransformFunction.RandomCase)
                return SectionType.Case;
            if (function <= TransformFunction.RemoveDuplicateLines)
                return SectionType.Cleanup;
            return SectionType.Other;
        }

        public static string transform(this TransformFunction function, string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            var culture = CultureInfo.CurrentCulture;
            switch (function)
            {
                case TransformFunction.CapitalizedCase:
                    // Only the word matches change, and everything between them stays as it is:
                    // "don't STOP!" becomes "Don't Stop!".
                    return _plainWords.Replace(text, m => capitalize(m.Value));
                case TransformFunction.TitleCase:
                    return perLine(text, titleLine);
                case TransformFunction.UpperCase:
                    return text.ToUpper(culture);
                case TransformFunction.LowerCase:
                    return text.ToLower(culture);
                case TransformFunction.SentenceCase:
                    // The text is lowercased first. Then the first letter after any leading
                    // non-letters, and the first letter after . ! or ? plus whitespace, is raised:
                    // "hELLO. wORLD" becomes "Hello. World". ^ matches only at the start of the
                    // text, so a new line is not capitalized unless punctuation ends the line
                    // before it.
                    return Regex.Replace(text.ToLower(culture), @"(^[^\p{L}]*|[.!?]\s+)(\p{Ll})", m => m.Groups[1].Value + m.Groups[2].Value.ToUpper(culture));
                case TransformFunction.CamelCase:
                    return perLine(text, line => string.Concat(words(line).Select(capitalize)));
                case TransformFunction.CamelCaseLowCase:
                    return perLine(text, line => string.Concat(words(line).Select((w, i) => i == 0 ? w.ToLower(culture) : capitalize(w))));
                case TransformFunction.SnakeCase:
                    // Spaces and punctuation are dropped, and words split at case humps:
                    // "XMLHttpRequest" becomes "xml_http_request".
                    return perLine(text, line => string.Join("_", words(line).Select(w => w.ToLower(culture))));
                case TransformFunction.KebabCase:
                    return perLine(text, line => string.Join("-", words(line).Select(w => w.ToLower(culture))));
                case TransformFunction.RandomCase:
                    // Each character gets its own coin flip, so the result can differ on every
                    // call.
                    return new string(text.Select(c => _random.Next(2) == 0 ? char.ToLower(c, culture) : char.ToUpper(c, culture)).ToArray());
                case TransformFunction.RemoveEmptyLines:
                    // Lines that hold only whitespace count as empty too.
                    return string.Join(lineBreakOf(text), _lineBreak.Split(text).Where(line => !string.IsNullOrWhiteSpace(line)));
                case TransformFunction.RemoveDuplicateLines:
                    // The comparison is ordinal, so lines that differ only in case or trailing
                    // spaces both stay.
                    return string.Join(lineBreakOf(text), _lineBreak.Split(text).Distinct(StringComparer.Ordinal));
                case TransformFunction.Reverse:
                    return reverse(text);
                case TransformFunction.URLEncoded:
                    // WebUtility encodes a space as "+".
                    return WebUtility.UrlEncode(text);
                case TransformFunction.UpsideDown:
                    // The text is reversed first. Characters not in NORMAL_CHARS pass through
                    // unchanged.
                    return new string(reverse(text).Select(c => NORMAL_CHARS.IndexOf(c) is int i && i >= 0 ? UPSIDE_DOWN_CHARS[i] : c).ToArray());
                default:
                    return text;
            }
        }

        /// <summary>
        /// The first UTF-16 character is uppercased and the rest lowercased, so "mcDONALD" becomes
        /// "Mcdonald". The word must not be empty, and every regex match here has at least one
        /// character.
        /// </summary>
        static string capitalize(string word) =>
            word.Substring(0, 1).ToUpper(CultureInfo.CurrentCulture) + word.Substring(1).ToLower(CultureInfo.CurrentCulture);

        static IEnumerable<string> words(string line) => _words.Matches(line).Cast<Match>().Select(m => m.Value);

        /// <summary>Every word capitalized except the minor ones, which stay lower case unless first or last on the line.</summary>
        static string titleLine(string line)
        {
            // The matches are counted in advance so the callback can spot the last word. index
            // then counts replacements in order, so "the lord of the rings" becomes "The Lord of
            // the Rings".
            var matches = _plainWords.Matches(line);
            int index = 0;
            return _plainWords.Replace(line, m =>
            {
                bool edge = index == 0 || index == matches.Count - 1;
                index++;
                return edge || !_minorWords.Contains(m.Value) ? capitalize(m.Value) : m.Value.ToLower(CultureInfo.CurrentCulture);
            });
        }

        static string perLine(string text, Func<string, string> transformLine)
        {
            var lines = _lineBreak.Split(text);
            // Mixed breaks come out uniform: "a\r\nb\nc" is rejoined with \r\n throughout.
            return string.Join(lineBreakOf(text), lines.Select(transformLine));
        }

        static string lineBreakOf(string text)
        {
            var match = _lineBreak.Match(text);
            // Environment.NewLine is returned only when the text has no break, and then there is
            // one line and the separator is never used.
            return match.Success ? match.Value : Environment.NewLine;
        }

        /// <summary>
        /// The text backwards: the lines in reverse order, each read from its end, so line breaks,
        /// surrogate pairs and combining marks stay whole.
        /// </summary>
        static string reverse(string text) =>
            string.Join(lineBreakOf(text), _lineBreak.Split(text).Reverse().Select(line =>
            {
                // Reversing by text element keeps each surrogate pair and each letter with its
                // combining marks in the right order.
                var elements = StringInfo.GetTextElementEnumerator(line);
                var parts = new List<string>();
                while (elements.MoveNext())
                    parts.Add(elements.GetTextElement());
                parts.Reverse();
                return string.Concat(parts);
            }));
    }
}
