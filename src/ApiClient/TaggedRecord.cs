/*
 * Holds one patient's name, ID and birth date, and derives a family name and a sort key from them.
 * The constructor normalizes the birth date once, so every later read of BirthDate sees the same
 * cleaned value. FamilyName feeds both HasNameAndBirthDate and BuildSortKey, and BuildSortKey
 * strips accents from it before keeping only ASCII capitals. The small static helpers at the end
 * wrap single string, builder and culture calls that the rest of the class routes through.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

namespace ApiClient
{
    public sealed class TaggedRecord
    {
        /// <summary>
        /// Null name or ID arguments become empty strings, so later reads of PatientName and
        /// PatientId never see null.
        /// </summary>
        public TaggedRecord(string patientName, string patientId, string birthDate)
        {
            PatientName = patientName ?? string.Empty;
            PatientId = patientId ?? string.Empty;
            // The date is normalized once here, so BirthDate is either an 8-digit string, a
            // formatted parse result, or empty.
            BirthDate = NormalizeDate(birthDate);
        }

        public string PatientName { get; private set; }

        public string PatientId { get; private set; }

        public string BirthDate { get; private set; }

        /// <summary>
        /// Derived on every read from PatientName rather than stored, so it always matches the
        /// current name.
        /// </summary>
        public string FamilyName
        {
            get
            {
                if (IsBlank(PatientName))
                {
                    return string.Empty;
                }

                // The name is first treated as caret-separated components, for example "DOE^JOHN"
                // gives "DOE".
                string[] parts = SplitBy(PatientName, new[] { '^' });
                if (parts.Length == 0)
                {
                    return string.Empty;
                }

                // A leading caret leaves the first component blank, so the code falls back to the
                // space-separated form instead.
                if (!IsBlank(parts[0]))
                {
                    return TrimText(parts[0]);
                }

                // The fallback takes the last word of the whole trimmed name, so "^John Smith"
                // yields "Smith" and "Anna Lee" yields "Lee".
                string[] words = SplitWithOptions(TrimText(PatientName), new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    return string.Empty;
                }

                return words[words.Length - 1];
            }
        }

        /// <summary>
        /// 유효성 확인합니다.
        /// </summary>
        public bool HasNameAndBirthDate
        {
            get
            {
                // Both the family name and the normalized date must be non-blank; an unparseable
                // date alone makes this false.
                if (!IsBlank(FamilyName))
                {
                    return !IsBlank(BirthDate);
                }

                return false;
            }
        }

        /// <summary>
        /// Yields exactly three letters A to Z followed by BirthDate, for example family name
        /// "Émile" and "20240105" give "EMI20240105".
        /// </summary>
        public string BuildSortKey()
        {
            // Uppercasing happens after accent removal, so lowercase and accented letters both
            // count, as in "élan" becoming "ELAN".
            string text = ToUpperText(RemoveDiacritics(FamilyName));
            StringBuilder builder = NewBuilder(3);

            for (int index = 0; index < LengthOf(text); index++)
            {
                char current = CharAt(text, index);
                // Characters outside A to Z are skipped rather than stopping the loop, so "O'Neil"
                // gives "ONE".
                if (current >= 'A' && current <= 'Z')
                {
                    AppendChar(builder, current);
                }

                // Checked after each character, so the loop ends as soon as three letters are
                // collected and the rest of the name is not scanned.
                if (BuilderLength(builder) >= 3)
                {
                    break;
                }
            }

            // Short or letterless family names are padded, so "Li" becomes "LIX" and an empty
            // family name becomes "XXX".
            while (BuilderLength(builder) < 3)
            {
                AppendChar(builder, 'X');
            }

            return Concat(ToText(builder), BirthDate);
        }

        private static string NormalizeDate(string value)
        {
            // Null input is treated as empty and surrounding whitespace is removed before any
            // format check.
            string trimmed = TrimText(value ?? string.Empty);

            // An eight-digit string is kept exactly as given and is not checked to be a real
            // calendar date, so "20241399" passes through unchanged.
            if (LengthOf(trimmed) == 8 && IsAllDigits(trimmed))
            {
                return trimmed;
            }

            // Parsing with the invariant culture is tried first, so the current culture is
            // consulted only when that attempt fails.
            if (DateTime.TryParse(trimmed, GetInvariantCulture(), DateTimeStyles.AssumeLocal, out DateTime parsed))
            {
                return parsed.ToString(Module.q<string>(566911841u), CultureInfo.InvariantCulture);
            }

            // This second attempt lets dates written in the machine's local format still be
            // accepted.
            if (DateTime.TryParse(trimmed, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out parsed))
            {
                return parsed.ToString(Module.p<string>(629563521u), GetInvariantCulture());
            }

            // Any input neither form accepts, including blank input, becomes empty, which makes
            // HasNameAndBirthDate false.
            return string.Empty;
        }

        private static bool IsAllDigits(string value)
        {
            for (int index = 0; index < LengthOf(value); index++)
            {
                if (!char.IsDigit(CharAt(value, index)))
                {
                    return false;
                }
            }

            return true;
        }

        private static string RemoveDiacritics(string value)
        {
            // Decomposition splits an accented letter into its base letter plus a combining mark,
            // for example "É" into "E" and an acute accent.
            string decomposed = NormalizeForm(value ?? string.Empty, NormalizationForm.FormD);
            StringBuilder builder = NewBuilder(LengthOf(decomposed));

            for (int index = 0; index < LengthOf(decomposed); index++)
            {
                char current = CharAt(decomposed, index);
                // Dropping non-spacing marks keeps only the base letters; letters that have no
                // decomposition, such as "Ø", stay and are later skipped by BuildSortKey.
                if (CategoryOf(current) != System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    AppendChar(builder, current);
                }
            }

            // Recomposing restores the standard composed form for any characters that remain.
            return NormalizeForm(ToText(builder), NormalizationForm.FormC);
        }

        internal static bool IsBlank(string value)
        {
            // Null, empty and whitespace-only strings all count as blank.
            return string.IsNullOrWhiteSpace(value);
        }

        internal static string[] SplitBy(string value, char[] separators)
        {
            // Splitting without options keeps empty entries, which is why a leading caret yields a
            // blank first component.
            return value.Split(separators);
        }

        internal static string TrimText(string value)
        {
            return value.Trim();
        }

        internal static string[] SplitWithOptions(string value, char[] separators, StringSplitOptions options)
        {
            return value.Split(separators, options);
        }

        internal static string ToUpperText(string value)
        {
            return value.ToUpperInvariant();
        }

        internal static StringBuilder NewBuilder(int capacity)
        {
            return new StringBuilder(capacity);
        }

        internal static char CharAt(string value, int index)
        {
            return value[index];
        }

        internal static StringBuilder AppendChar(StringBuilder builder, char value)
        {
            return builder.Append(value);
        }

        internal static int LengthOf(string value)
        {
            return value.Length;
        }

        internal static int BuilderLength(StringBuilder builder)
        {
            return builder.Length;
        }

        internal static string ToText(object value)
        {
            return value.ToString();
        }

        internal static string Concat(string first, string second)
        {
            return first + second;
        }

        internal static CultureInfo GetInvariantCulture()
        {
            return CultureInfo.InvariantCulture;
        }

        internal static string NormalizeForm(string value, NormalizationForm form)
        {
            return value.Normalize(form);
        }

        internal static UnicodeCategory CategoryOf(char value)
        {
            return CharUnicodeInfo.GetUnicodeCategory(value);
        }
    }
}
