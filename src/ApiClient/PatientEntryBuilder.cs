/*
 * Builds a PatientEntry by merging patient name, ID and birth date from a film session, its film
 * boxes and their image boxes into one ParseState. The first non-blank value for each field wins.
 * Later values are compared to it ignoring case and surrounding spaces, and any mismatch marks the
 * entry for review. The key becomes the source label of whichever dataset supplied the first value
 * of any field.
 */
using System.Collections.Generic;

using Dicom.Data;

namespace ApiClient
{
    internal sealed class PatientEntryBuilder
    {
        public PatientEntry BuildEntry(FilmSessionManager session, IList<PrintDefaults> filmBoxes)
        {
            var state = new ParseState();
            // The session is read first, so its values take precedence over those of film and
            // image boxes.
            MergeDataset(state, session != null ? session.Dataset : null, Module.t<string>(192800619u));

            if (filmBoxes != null)
            {
                for (int i = 0; i < filmBoxes.Count; i++)
                {
                    var filmBox = filmBoxes[i];
                    // Null film boxes, null image box lists and null image boxes are skipped
                    // rather than failing the build.
                    if (filmBox == null)
                        continue;

                    MergeDataset(state, filmBox.Dataset, Module.t<string>(1560144151u));

                    if (filmBox.ImageBoxes != null)
                    {
                        for (int j = 0; j < filmBox.ImageBoxes.Count; j++)
                        {
                            var imageBox = filmBox.ImageBoxes[j];
                            if (imageBox != null)
                            {
                                MergeDataset(state, imageBox.Dataset, Module.q<string>(4155507668u));
                                // Each image box's own dataset is merged before the first item of
                                // its image sequence; a null sequence dataset is ignored by
                                // MergeDataset.
                                MergeDataset(state, imageBox.ImageSequenceDataset, Module.q<string>(3810833336u));
                            }
                        }
                    }
                }
            }

            var patient = new TaggedRecord(state.PatientName, state.PatientId, state.BirthDate);
            // Review is needed when the record lacks a name or a birth date, or any two sources
            // disagreed.
            bool needsReview = !patient.HasNameAndBirthDate || state.ReviewRequired;
            
            return new PatientEntry(patient, state.Key, needsReview);
        }

        private static void MergeDataset(ParseState state, DcmDataset dataset, string source)
        {
            if (dataset == null)
                return;

            MergeValue(ref state.PatientName, GetString(dataset, DicomTags.PatientsName, string.Empty), source, state);
            MergeValue(ref state.PatientId, GetString(dataset, DicomTags.PatientID, string.Empty), source, state);
            MergeValue(ref state.BirthDate, GetString(dataset, DicomTags.PatientsBirthDate, string.Empty), source, state);
        }

        private static void MergeValue(ref string current, string candidate, string source, ParseState state)
        {
            // Candidates are trimmed, so a value made only of spaces counts as absent and never
            // fills or contradicts a field.
            string trimmed = TrimText(candidate ?? string.Empty);
            if (GetLength(trimmed) == 0)
                return;

            if (IsBlank(current))
            {
                current = trimmed;
                // Key is set once, when the first field of any kind is filled; later fills leave
                // it alone.
                if (IsEmpty(state.Key))
                    state.Key = source;

                return;
            }

            // For example, a stored ID of AB12 and a candidate ab12 match. A candidate AB13 sets
            // the review flag, and AB12 stays stored.
            if (EqualsIgnoreCase(TrimText(current), trimmed, System.StringComparison.OrdinalIgnoreCase))
                return;

            state.ReviewRequired = true;
        }

        internal static string GetString(DcmDataset dataset, DicomTag tag, string defaultValue) { return dataset.GetString(tag, defaultValue); }
        internal static string TrimText(string text) { return text.Trim(); }
        internal static int GetLength(string text) { return text.Length; }
        internal static bool IsBlank(string text) { return string.IsNullOrWhiteSpace(text); }
        internal static bool IsEmpty(string text) { return string.IsNullOrEmpty(text); }
        internal static bool EqualsIgnoreCase(string left, string right, System.StringComparison comparison) { return string.Equals(left, right, comparison); }

        /// <summary>
        /// Uses public fields rather than properties so that MergeDataset can pass them by ref to
        /// MergeValue.
        /// </summary>
        private sealed class ParseState
        {
            public string PatientName = string.Empty;
            public string PatientId = string.Empty;
            public string BirthDate = string.Empty;
            public string Key = string.Empty;
            public bool ReviewRequired;

            public ParseState()
            {
            }
        }
    }
}
