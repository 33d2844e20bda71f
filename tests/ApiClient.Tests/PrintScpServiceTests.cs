/*
 * Drives the print SCP service without a network: a subclass feeds it association, N-CREATE, N-SET
 * and N-ACTION requests directly and keeps the responses it produces. Each test first calls Film.
 * Film replaces the global printer list with one printer on the PDF queue and opens an association
 * to that printer's AE title. It then creates a film session and, after it, a film box that
 * references the session. The tests go on to check image box counts, rejection, error statuses,
 * printing outcomes and presentation LUT lookup. Config.Instance and the service's static color
 * flag are shared by every test in the process.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dicom.Data;
using Dicom.Network;
using Dicom.PrintScp;
using Xunit;

namespace ApiClient.Tests
{
    public class PrintScpServiceTests
    {
        // The service on an association from MODALITY, recording what it would send.
        private class Scp : PrintScpService
        {
            /// <summary>
            /// Stays null until the service answers the association; true or false then records an
            /// accept or a reject.
            /// </summary>
            public bool? Accepted;
            public DicomUID Instance;
            public DcmDataset Dataset;
            /// <summary>
            /// Every response override writes this, so it holds whatever the most recent create,
            /// set or action response carried.
            /// </summary>
            public DcmStatus Status;

            public Scp(string calledAe, DicomUID metaClass)
            {
                DcmAssociate associate = new DcmAssociate { CalledAE = calledAe, CallingAE = "MODALITY", RemoteEndPoint = new IPEndPoint(IPAddress.Loopback, 5104) };
                // One presentation context with ID 1, offering only implicit VR little endian for
                // the meta class; the request helpers below all pass that ID.
                DcmPresContext context = new DcmPresContext { ID = 1, AbstractSyntax = metaClass };
                context.ProposedTransferSyntaxes.Add(DicomTransferSyntax.ImplicitVRLittleEndian);
                associate.PresentationContexts.Add(context);
                // The tests read Accepted right after construction, so they rely on this call
                // answering before it returns.
                OnReceiveAssociateRequest(associate);
            }

            /// <summary>
            /// Passes no instance UID and returns the one carried in the N-CREATE response; message
            /// IDs 1, 2 and 3 are fixed per request kind.
            /// </summary>
            public DicomUID Create(DicomUID sopClass, DcmDataset dataset) { OnReceiveNCreateRequest(1, 1, sopClass, null, dataset); return Instance; }

            public DcmStatus Set(DicomUID sopClass, DicomUID instance, DcmDataset dataset) { OnReceiveNSetRequest(1, 2, sopClass, instance, dataset); return Status; }

            /// <summary>
            /// Action type 1 with no dataset asks for the given film session or film box to be
            /// printed.
            /// </summary>
            public DcmStatus Print(DicomUID sopClass, DicomUID instance) { OnReceiveNActionRequest(1, 3, sopClass, instance, 1, null); return Status; }

            protected override void SendAssociateAccept(DcmAssociate associate) { Accepted = true; }

            protected override void SendAssociateReject(DcmRejectResult result, DcmRejectSource source, DcmRejectReason reason) { Accepted = false; }

            /// <summary>
            /// Only the N-CREATE response keeps its dataset, which is how a film box's
            /// ReferencedImageBoxSequence becomes readable to the tests.
            /// </summary>
            protected override void SendNCreateResponse(byte id, ushort message, DicomUID sopClass, DicomUID instance, DcmDataset dataset, DcmStatus status) { Instance = instance; Dataset = dataset; Status = status; }

            protected override void SendNSetResponse(byte id, ushort message, DicomUID sopClass, DicomUID instance, DcmDataset dataset, DcmStatus status) { Status = status; }

            protected override void SendNActionResponse(byte id, ushort message, DicomUID sopClass, DicomUID instance, ushort action, DcmDataset dataset, DcmStatus status) { Status = status; }
        }

        // One printer on the PDF queue, and a film session with one film box on it.
        private static Scp Film(string aeTitle, bool previewOnly, DicomUID metaClass, string format, out DicomUID session, out DicomUID filmBox)
        {
            // Clearing the list first leaves exactly one printer, so Printers[0] in the tests is
            // this one and only aeTitle is a known AE.
            DicomPrintConfig printer = new DicomPrintConfig { AETitle = aeTitle, PreviewOnly = previewOnly };
            printer.PrinterSettings.PrinterName = "PDF";
            Config.Instance.Printers.Clear();
            Config.Instance.Printers.Add(printer);
            Scp scp = new Scp(aeTitle, metaClass);
            // The session is created with an empty dataset; its UID is what the film box must
            // reference.
            session = scp.Create(DicomUID.BasicFilmSessionSOPClass, new DcmDataset());
            DcmDataset box = new DcmDataset();
            // The display format decides how many image boxes the film box gets, as the theory
            // test below checks.
            box.AddElementWithValue(DicomTags.ImageDisplayFormat, format);
            box.AddItem(Reference(DicomTags.ReferencedFilmSessionSequence, session));
            filmBox = scp.Create(DicomUID.BasicFilmBoxSOPClass, box);
            return scp;
        }

        private static DcmItemSequence Reference(DicomTag tag, DicomUID instance)
        {
            // Builds one item holding ReferencedSOPInstanceUID inside a sequence under the given
            // tag, the shape used for both session and presentation LUT references.
            DcmDataset item = new DcmDataset();
            item.AddElementWithValue(DicomTags.ReferencedSOPInstanceUID, instance.UID);
            DcmItemSequence sequence = new DcmItemSequence(tag);
            sequence.AddSequenceItem(item);
            return sequence;
        }

        // Print jobs the CUPS queue has had, finished ones included.
        private static int Jobs()
        {
            // The -W all option lists completed jobs as well as pending ones, so a job that
            // printed and finished still changes the count.
            Process lpstat = Process.Start(new ProcessStartInfo("lpstat", "-W all -o") { UseShellExecute = false, RedirectStandardOutput = true });
            string output = lpstat.StandardOutput.ReadToEnd();
            lpstat.WaitForExit();
            // Splitting on newline also counts the trailing empty piece, e.g. two job lines
            // "a\nb\n" give 3; the tests only compare counts, so the offset cancels.
            return output.Split('\n').Length;
        }

        [Fact]
        public void FilmForAPreviewOnlyPrinterGoesThroughToPrintFilm()
        {
            DicomUID session, filmBox;
            // Color meta class, a preview-only printer and a 1,1 layout, which gives a single
            // image box.
            Scp scp = Film("FILM", true, DicomUID.BasicColorPrintManagementMetaSOPClass, "STANDARD\\1,1", out session, out filmBox);
            DcmDataset reference = scp.Dataset.GetSQ(DicomTags.ReferencedImageBoxSequence).SequenceItems[0].Dataset;
            DcmDataset image = new DcmDataset();
            // An empty color image sequence is all the N-SET dataset carries, and the test still
            // expects Success.
            image.AddItem(new DcmItemSequence(DicomTags.BasicColorImageSequence));
            Form window = new Form();
            // Application.Run on an STA thread gives the preview an open window and a message
            // loop.
            Thread ui = new Thread(() => Application.Run(window));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Invoke throws on a form whose handle does not exist yet, so the test waits for it
            // before going on.
            while (!window.IsHandleCreated)
                Thread.Sleep(50);

            Assert.Equal(DicomUID.BasicColorImageBoxSOPClass.UID, reference.GetString(DicomTags.ReferencedSOPClassUID, null));
            Assert.Equal(DcmStatus.Success.Code, scp.Set(DicomUID.BasicColorImageBoxSOPClass, DicomUID.Lookup(reference.GetString(DicomTags.ReferencedSOPInstanceUID, null)), image).Code);
            Assert.Equal(DcmStatus.Success.Code, scp.Print(DicomUID.BasicFilmSessionSOPClass, session).Code);
            // Static on the service class, so its value carries over between tests in the same
            // process.
            Assert.True(PrintScpService.IsColorImageBoxRequest);
            Assert.Equal("127.0.0.1:5104", Config.Instance.Printers[0].CallingAddress);
            // PrintFilm shows a preview of the film over the open window.
            bool previewed = (bool)window.Invoke(new Func<bool>(() => Application.OpenForms.OfType<PrintPreviewDialog>().Any()));
            // Closing ends Application.Run so the Join below can return; it happens before the
            // assertion so that a failure does not leave the loop running.
            window.Invoke(new MethodInvoker(window.Close));
            Assert.True(previewed);
            Assert.True(ui.Join(30000));
        }

        [Fact]
        public void FilmForAPrintingPrinterIsRefusedByTheLicence()
        {
            DicomUID session, filmBox;
            // A grayscale, printing (not preview-only) printer; the job count is taken before the
            // N-ACTION.
            Scp scp = Film("PAPER", false, DicomUID.BasicGrayscalePrintManagementMetaSOPClass, "STANDARD\\1,1", out session, out filmBox);
            int jobs = Jobs();

            DcmStatus status = scp.Print(DicomUID.BasicFilmBoxSOPClass, filmBox);

            // Calling the validator with the same calling and called AE, printer name and session
            // UID must throw, and its message must match the ErrorComment of the failed N-ACTION.
            LicenseException refusal = Assert.Throws<LicenseException>(() => LicenseValidator.Instance.SubmitSession(1, "MODALITY", "PAPER", "PDF", session.UID));
            Assert.Equal(DcmStatus.ProcessingFailure.Code, status.Code);
            Assert.Equal(refusal.Message, status.ErrorComment);
            // An unchanged count shows that nothing reached the print queue.
            Assert.Equal(jobs, Jobs());
        }

        /// <summary>
        /// Cells per format: STANDARD\2,3 gives 2 columns by 3 rows, 6 boxes; ROW\2,1 gives 2 plus
        /// 1, 3 boxes; SLIDE gives 1.
        /// </summary>
        [Theory]
        [InlineData("STANDARD\\2,3", 6)]
        [InlineData("ROW\\2,1", 3)]
        [InlineData("SLIDE", 1)]
        public void AFilmBoxHasAnImageBoxPerCellOfItsDisplayFormat(string format, int count)
        {
            DicomUID session, filmBox;
            Scp scp = Film("FILM", true, DicomUID.BasicGrayscalePrintManagementMetaSOPClass, format, out session, out filmBox);

            Assert.Equal(count, scp.Dataset.GetSQ(DicomTags.ReferencedImageBoxSequence).SequenceItems.Count);
        }

        [Fact]
        public void AnAssociationToAnUnknownAeTitleIsRejected()
        {
            DicomUID session, filmBox;
            Film("FILM", true, DicomUID.BasicGrayscalePrintManagementMetaSOPClass, "STANDARD\\1,1", out session, out filmBox);

            // Only FILM is configured, and Assert.False also fails on null, so the service must
            // actually send a reject.
            Assert.False(new Scp("NOBODY", DicomUID.BasicGrayscalePrintManagementMetaSOPClass).Accepted);
        }

        [Fact]
        public void AnNSetOfAnUnknownImageBoxIsAnError()
        {
            DicomUID session, filmBox;
            Scp scp = Film("FILM", true, DicomUID.BasicGrayscalePrintManagementMetaSOPClass, "STANDARD\\1,1", out session, out filmBox);

            // A freshly generated UID matches no image box that the film box created.
            Assert.Equal(DcmStatus.NoSuchObjectInstance.Code, scp.Set(DicomUID.BasicGrayscaleImageBoxSOPClass, DicomUID.Generate(), new DcmDataset()).Code);
        }

        [Fact]
        public void APresentationLutIsReachedByItsReference()
        {
            DicomUID session, filmBox;
            Scp scp = Film("FILM", true, DicomUID.BasicGrayscalePrintManagementMetaSOPClass, "STANDARD\\1,1", out session, out filmBox);
            DcmDataset lut = new DcmDataset();
            lut.AddElementWithValue(DicomTags.PresentationLUTShape, "INVERSE");
            DcmDataset film = new DcmDataset();
            // The LUT is created through N-CREATE and referenced from a film-level dataset by its
            // returned UID.
            film.AddItem(Reference(DicomTags.ReferencedPresentationLUTSequence, scp.Create(DicomUID.PresentationLUTSOPClass, lut)));

            // The renderer gets the service's presentation LUT store; GetPresentationLut is
            // private and found by name, so renaming it breaks this test.
            PrintPageRenderer renderer = new PrintPageRenderer(Config.Instance.Printers[0], null, scp.PresentationLuts);
            object reached = typeof(PrintPageRenderer).GetMethod("GetPresentationLut", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(renderer, new object[] { new PrintDefaults(DicomUID.Generate(), film, ImageBox.GrayscaleImageBoxClass) });

            Assert.Equal("INVERSE", ((PresentationLutReader)reached).LutShape);
        }
    }
}
