/*
 * Covers how a patient record builds its sort key and how entries are built, or found, from a film
 * session and its films. Patient builds a dataset holding the three fields a record uses: name, ID
 * and birth date.
 */
using Dicom.Data;
using Xunit;

namespace ApiClient.Tests
{
    public class PatientRecordTests
    {
        private static DcmDataset Patient(string name, string id, string birthDate)
        {
            DcmDataset dataset = new DcmDataset();
            dataset.AddElementWithValue(DicomTags.PatientsName, name);
            dataset.AddElementWithValue(DicomTags.PatientID, id);
            dataset.AddElementWithValue(DicomTags.PatientsBirthDate, birthDate);
            return dataset;
        }

        [Fact]
        public void RecordKeysOnTheFamilyNameWithoutDiacriticsPaddedToThreeLetters()
        {
            // Surrounding spaces are trimmed, and the family name is the part before the caret.
            // The key is its first three letters, upper-cased with the accent removed ("EMI"),
            // followed by the trimmed birth date "20241399", which is used even though it is not a
            // real date.
            TaggedRecord record = new TaggedRecord(" Émile ^Zola", "P1", " 20241399 ");
            Assert.Equal("Émile", record.FamilyName);
            Assert.Equal("EMI20241399", record.BuildSortKey());
            // A blank first part takes the last word, caret and all; letters short of three pad with X.
            Assert.Equal("LIX19991231", new TaggedRecord("^Li", "", "19991231").BuildSortKey());
        }

        [Fact]
        public void SourcesThatDisagreeFlagReviewAndTheSessionWins()
        {
            PrintDefaults film = new PrintDefaults(DicomUID.Generate(), Patient(" doe^john ", "P1", ""), ImageBox.GrayscaleImageBoxClass);
            FilmSessionManager session = new FilmSessionManager(DicomUID.Generate(), Patient("DOE^JOHN", "", "19700101"));
            // The film's " doe^john " and the session's "DOE^JOHN" agree despite case and spaces.
            // An ID present only on the film and a birth date present only on the session cause no
            // review either.
            Assert.False(new PatientEntryBuilder().BuildEntry(session, new[] { film }).NeedsReview);

            // Giving the image box its own, different name adds a third source that disagrees.
            film.ImageBoxes[0].Dataset.AddElementWithValue(DicomTags.PatientsName, "DOE^JANE");
            PatientEntry entry = new PatientEntryBuilder().BuildEntry(session, new[] { film });

            Assert.True(entry.NeedsReview);
            // The session's name wins, while the ID that the session lacks still comes from the
            // film.
            Assert.Equal(new[] { "DOE^JOHN", "P1" }, new[] { entry.Patient.PatientName, entry.Patient.PatientId });
        }

        [Fact]
        public void FinderFallsBackToAReviewEntryKeepingTheRecord()
        {
            // No birth date: the record is not complete.
            PatientEntry entry = new RecordFinder().FindRecord(new FilmSessionManager(DicomUID.Generate(), Patient("DOE^JOHN", "P1", "")), null);
            Assert.True(entry.NeedsReview);
            // PatientKey is expected to equal a Module lookup string rather than a sort key.
            Assert.Equal(Module.p<string>(1949759320u), entry.PatientKey);
            Assert.Equal("DOE^JOHN", entry.Patient.PatientName);
        }
    }
}
