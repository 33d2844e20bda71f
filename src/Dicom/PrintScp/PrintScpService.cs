/*
 * Answers the DICOM messages of one association. OnReceiveAssociateRequest binds the association
 * to the configured printer whose AE title matches the called AE. N-CREATE builds film sessions,
 * film boxes with their image boxes, and presentation LUTs into dictionaries keyed by instance
 * UID. N-SET merges attributes into whichever object owns the UID, and N-DELETE removes objects
 * together with their children. An N-ACTION print reserves pages from the licence service, renders
 * and prints the film boxes, commits or releases the reservation, and may then upload the film.
 */
using System;
using System.Collections.Generic;

using ApiClient;
using Dicom.Data;
using Dicom.Network;

namespace Dicom.PrintScp
{
    /// <summary>
    /// The DICOM print SCP: one instance serves one association with a modality, keeps the film
    /// sessions, film boxes, image boxes and presentation LUTs it creates, and prints a film on
    /// the printer whose AE title was called.
    /// </summary>
    public class PrintScpService : DcmServiceBase
    {
        /// <summary>
        /// Whether the film being printed came through the Basic Color Print Management Meta SOP
        /// class.
        /// </summary>
        public static bool IsColorImageBoxRequest;

        /// <summary>
        /// Action Type ID 1 is the print action of Basic Film Session and Basic Film Box N-ACTION;
        /// any other id is answered with No Such Action Type.
        /// </summary>
        private const ushort PrintAction = 1;

        private DcmAssociate _associate;
        /// <summary>
        /// The entry found in Config.Instance.Printers itself, so the caller details written into
        /// it also show there.
        /// </summary>
        private DicomPrintConfig _config;
        private readonly Dictionary<DicomUID, FilmSessionManager> _sessions = new Dictionary<DicomUID, FilmSessionManager>();
        private readonly Dictionary<DicomUID, PrintDefaults> _filmBoxes = new Dictionary<DicomUID, PrintDefaults>();
        /// <summary>
        /// An image box enters this dictionary only when its film box is created and leaves it only
        /// when that film box is deleted.
        /// </summary>
        private readonly Dictionary<DicomUID, ImageBox> _imageBoxes = new Dictionary<DicomUID, ImageBox>();
        /// <summary>
        /// Keyed by the UID string with ordinal comparison and handed to the page renderer at print
        /// time.
        /// </summary>
        internal readonly Dictionary<string, PresentationLutReader> PresentationLuts = new Dictionary<string, PresentationLutReader>(StringComparer.Ordinal);

        protected override void OnReceiveAssociateRequest(DcmAssociate association)
        {
            string calledAe = (association.CalledAE ?? string.Empty).Trim();
            // The called AE is trimmed and compared with each printer's trimmed AE title, ignoring
            // case. When two printers share a title, the first in the list is used.
            _config = Config.Instance.Printers.Find(p => string.Equals((p.AETitle ?? string.Empty).Trim(), calledAe, StringComparison.OrdinalIgnoreCase));
            if (_config == null)
            {
                Debug.Log.Warn("Association from {0} rejected: no printer has the AE title {1}", association.CallingAE, calledAe);
                // The reject is sent before any presentation context is examined, giving "called
                // AE not recognised" as the reason.
                SendAssociateReject(DcmRejectResult.Permanent, DcmRejectSource.ServiceUser, DcmRejectReason.CalledAENotRecognized);
                return;
            }

            foreach (DcmPresContext context in association.PresentationContexts)
            {
                // Only the two print meta SOP classes, Presentation LUT and Verification are
                // accepted. Explicit VR Little Endian is preferred over Implicit when both are
                // offered, and a context offering neither is rejected for its transfer syntaxes.
                if (context.AbstractSyntax != DicomUID.BasicGrayscalePrintManagementMetaSOPClass
                    && context.AbstractSyntax != DicomUID.BasicColorPrintManagementMetaSOPClass
                    && context.AbstractSyntax != DicomUID.PresentationLUTSOPClass
                    && context.AbstractSyntax != DicomUID.VerificationSOPClass)
                    context.Result = DcmPresContextResult.RejectAbstractSyntaxNotSupported;
                else if (context.ProposedTransferSyntaxes.Contains(DicomTransferSyntax.ExplicitVRLittleEndian))
                    Accept(context, DicomTransferSyntax.ExplicitVRLittleEndian);
                else if (context.ProposedTransferSyntaxes.Contains(DicomTransferSyntax.ImplicitVRLittleEndian))
                    Accept(context, DicomTransferSyntax.ImplicitVRLittleEndian);
                else
                    context.Result = DcmPresContextResult.RejectTransferSyntaxesNotSupported;
            }

            _associate = association;
            // These overwrite the caller details in the shared printer entry each time an
            // association to this printer is accepted.
            _config.CallingAE = association.CallingAE;
            _config.CalledAE = association.CalledAE;
            _config.CallingAddress = association.RemoteEndPoint.Address + ":" + association.RemoteEndPoint.Port;
            Debug.Log.Info("Association from {0} ({1}) to {2} accepted", _config.CallingAE, _config.CallingAddress, _config.CalledAE);
            SendAssociateAccept(association);
        }

        private static void Accept(DcmPresContext context, DicomTransferSyntax syntax)
        {
            context.Result = DcmPresContextResult.Accept;
            context.AcceptedTransferSyntax = syntax;
        }

        protected override void OnReceiveCEchoRequest(byte presentationID, ushort messageID)
        {
            SendCEchoResponse(presentationID, messageID, DcmStatus.Success);
        }

        protected override void OnReceiveNGetRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance, DicomTag[] attributes)
        {
            // Only the Printer SOP instance can be read. It reports NORMAL status and the
            // printer's AE title as its name whatever attributes were asked for.
            if (requestedClass != DicomUID.PrinterSOPClass || requestedInstance != DicomUID.PrinterSOPInstance)
            {
                SendNGetResponse(presentationID, messageID, requestedClass, requestedInstance, null, DcmStatus.NoSuchObjectInstance);
                return;
            }

            DcmDataset printer = new DcmDataset();
            printer.AddElementWithValue(DicomTags.PrinterStatus, "NORMAL");
            printer.AddElementWithValue(DicomTags.PrinterStatusInfo, "NORMAL");
            printer.AddElementWithValue(DicomTags.PrinterName, _config.AETitle);
            SendNGetResponse(presentationID, messageID, requestedClass, requestedInstance, printer, DcmStatus.Success);
        }

        protected override void OnReceiveNCreateRequest(byte presentationID, ushort messageID, DicomUID affectedClass, DicomUID affectedInstance, DcmDataset dataset)
        {
            // A modality may leave the instance UID to the SCP. One is generated then and returned
            // in the response, so the modality can address the object later. A missing dataset is
            // treated as empty.
            DicomUID uid = affectedInstance ?? DicomUID.Generate();
            dataset = dataset ?? new DcmDataset();
            if (affectedClass == DicomUID.BasicFilmSessionSOPClass)
            {
                // A session UID already in use is overwritten in the dictionary.
                _sessions[uid] = new FilmSessionManager(uid, dataset);
            }
            else if (affectedClass == DicomUID.BasicFilmBoxSOPClass)
            {
                // A film box must name a session of this association in its Referenced Film
                // Session Sequence; only the first item is read.
                FilmSessionManager session = FindReferencedSession(dataset);
                if (session == null)
                {
                    SendNCreateResponse(presentationID, messageID, affectedClass, uid, null, DcmStatus.NoSuchObjectInstance.WithComment("No film session is referenced"));
                    return;
                }

                // The image box class follows the meta SOP class of the presentation context the
                // request came on: color gives color image boxes, and anything else gives
                // grayscale.
                DicomUID imageBoxClass = _associate.GetAbstractSyntax(presentationID) == DicomUID.BasicColorPrintManagementMetaSOPClass
                    ? ImageBox.ColorImageBoxClass
                    : ImageBox.GrayscaleImageBoxClass;
                PrintDefaults filmBox = new PrintDefaults(uid, dataset, imageBoxClass);
                // One item per created box, carrying its class and instance UID. This is how the
                // modality learns the image box UIDs it must later N-SET image data into.
                DcmItemSequence references = new DcmItemSequence(DicomTags.ReferencedImageBoxSequence);
                foreach (ImageBox box in filmBox.ImageBoxes)
                {
                    _imageBoxes[box.InstanceUid] = box;
                    DcmDataset reference = new DcmDataset();
                    reference.AddElementWithValue(DicomTags.ReferencedSOPClassUID, box.ClassUid.UID);
                    reference.AddElementWithValue(DicomTags.ReferencedSOPInstanceUID, box.InstanceUid.UID);
                    references.AddSequenceItem(reference);
                }
                // The sequence is added to the film box's own dataset, which is also the dataset
                // sent back in the response.
                dataset.AddItem(references);
                session.FilmBoxes.Add(filmBox);
                _filmBoxes[uid] = filmBox;
            }
            else if (affectedClass == DicomUID.PresentationLUTSOPClass)
            {
                try
                {
                    PresentationLuts[uid.UID] = new PresentationLutReader(affectedClass, dataset);
                }
                catch (Exception ex)
                {
                    // A LUT that fails to parse is answered with Processing Failure and the
                    // exception message, and nothing is stored.
                    SendNCreateResponse(presentationID, messageID, affectedClass, uid, null, DcmStatus.ProcessingFailure.WithComment(ex.Message));
                    return;
                }
            }
            else
            {
                // Any other class is refused, including image boxes, which are only created along
                // with their film box.
                SendNCreateResponse(presentationID, messageID, affectedClass, uid, null, DcmStatus.NoSuchSOPClass);
                return;
            }

            Debug.Log.Info("N-CREATE {0} {1}", affectedClass.Description, uid);
            // On success the stored dataset is echoed; for a film box it now includes the image
            // box references.
            SendNCreateResponse(presentationID, messageID, affectedClass, uid, dataset, DcmStatus.Success);
        }

        private FilmSessionManager FindReferencedSession(DcmDataset dataset)
        {
            DcmItemSequence sequence = dataset.GetSQ(DicomTags.ReferencedFilmSessionSequence);
            if (sequence == null || sequence.SequenceItems.Count == 0)
                return null;
            FilmSessionManager session;
            // A UID that is not among this association's sessions leaves session null, which the
            // caller answers with No Such Object Instance.
            _sessions.TryGetValue(DicomUID.Lookup(sequence.SequenceItems[0].Dataset.GetString(DicomTags.ReferencedSOPInstanceUID, string.Empty)), out session);
            return session;
        }

        protected override void OnReceiveNSetRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance, DcmDataset dataset)
        {
            FilmSessionManager session;
            PrintDefaults filmBox;
            ImageBox imageBox;
            DcmDataset target = null;
            // The UID is looked for among sessions, then film boxes, then image boxes. The first
            // dictionary that holds it decides whose dataset is changed.
            if (_sessions.TryGetValue(requestedInstance, out session))
                target = session.Dataset;
            else if (_filmBoxes.TryGetValue(requestedInstance, out filmBox))
                target = filmBox.Dataset;
            else if (_imageBoxes.TryGetValue(requestedInstance, out imageBox))
                target = imageBox.Dataset;

            if (target == null)
            {
                SendNSetResponse(presentationID, messageID, requestedClass, requestedInstance, null, DcmStatus.NoSuchObjectInstance);
                return;
            }

            // An image box's image sequence goes into its dataset with the rest.
            target.Merge(dataset);
            // The answer carries only the status, with no attribute list.
            SendNSetResponse(presentationID, messageID, requestedClass, requestedInstance, null, DcmStatus.Success);
        }

        protected override void OnReceiveNDeleteRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance)
        {
            FilmSessionManager session;
            PrintDefaults filmBox;
            DcmStatus status = DcmStatus.Success;
            if (_sessions.TryGetValue(requestedInstance, out session))
            {
                // ToArray is needed because DeleteFilmBox removes each box from session.FilmBoxes
                // while the session's boxes are being walked.
                foreach (PrintDefaults box in session.FilmBoxes.ToArray())
                    DeleteFilmBox(box);
                _sessions.Remove(requestedInstance);
            }
            else if (_filmBoxes.TryGetValue(requestedInstance, out filmBox))
                DeleteFilmBox(filmBox);
            else if (!PresentationLuts.Remove(requestedInstance.UID))
                status = DcmStatus.NoSuchObjectInstance;

            SendNDeleteResponse(presentationID, messageID, requestedClass, requestedInstance, status);
        }

        private void DeleteFilmBox(PrintDefaults filmBox)
        {
            foreach (ImageBox box in filmBox.ImageBoxes)
                _imageBoxes.Remove(box.InstanceUid);
            _filmBoxes.Remove(filmBox.InstanceUid);
            FindSession(filmBox).FilmBoxes.Remove(filmBox);
        }

        private FilmSessionManager FindSession(PrintDefaults filmBox)
        {
            // Scans every session's film box list and returns null when no session holds the box.
            foreach (FilmSessionManager session in _sessions.Values)
            {
                if (session.FilmBoxes.Contains(filmBox))
                    return session;
            }
            return null;
        }

        protected override void OnReceiveNActionRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance, ushort actionTypeID, DcmDataset dataset)
        {
            FilmSessionManager session;
            PrintDefaults filmBox;
            DcmStatus status;
            // Film boxes are looked up before sessions. A film box prints alone, and a session
            // prints all its film boxes in creation order.
            if (actionTypeID != PrintAction)
                status = DcmStatus.NoSuchActionType;
            else if (_filmBoxes.TryGetValue(requestedInstance, out filmBox))
                status = Print(presentationID, FindSession(filmBox), new[] { filmBox });
            else if (_sessions.TryGetValue(requestedInstance, out session))
                status = Print(presentationID, session, session.FilmBoxes);
            else
                status = DcmStatus.NoSuchObjectInstance;

            SendNActionResponse(presentationID, messageID, requestedClass, requestedInstance, actionTypeID, null, status);
        }

        /// <summary>
        /// Prints the film boxes once the licence service grants their pages, and commits the
        /// grant after printing or releases it when anything fails.
        /// </summary>
        private DcmStatus Print(byte presentationID, FilmSessionManager session, IEnumerable<PrintDefaults> filmBoxes)
        {
            // Set on each print from the presentation context. Being static, it holds the value of
            // the most recent print in the process.
            IsColorImageBoxRequest = _associate.GetAbstractSyntax(presentationID) == DicomUID.BasicColorPrintManagementMetaSOPClass;
            PrintPageRenderer renderer = new PrintPageRenderer(_config, session, PresentationLuts);
            foreach (PrintDefaults filmBox in filmBoxes)
                renderer.AddPage(filmBox);

            DcmStatus status = DcmStatus.Success;
            ConfigEntry entry = null;
            try
            {
                // Pages are reserved before anything reaches the printer. If SubmitSession throws,
                // nothing prints and entry stays null, so the catch has nothing to release.
                entry = LicenseValidator.Instance.SubmitSession(renderer.GetPageCount(), renderer.GetCallingAeTitle(), renderer.GetCalledAeTitle(), renderer.GetPrinterName(), session.InstanceUid.UID);
                renderer.PrintFilm();
                // The commit comes only after PrintFilm returns. If the commit throws, the catch
                // releases the same entry and the film is reported as not printed.
                LicenseValidator.Instance.ProcessMutationRequest(entry);
                Debug.Log.Info("Film session {0} printed on {1}", session.InstanceUid, renderer.GetPrinterName());
            }
            catch (Exception ex)
            {
                Debug.Log.Error("Film session {0} not printed: {1}", session.InstanceUid, ex.Message);
                status = DcmStatus.ProcessingFailure.WithComment(ex.Message);
                // The release is guarded separately, so a failure there is only logged and the
                // original failure's status still goes back to the modality.
                try
                {
                    if (entry != null)
                        LicenseValidator.Instance.ExecuteMutation(entry);
                }
                catch (Exception releaseError)
                {
                    Debug.Log.Error("Page reservation not released: {0}", releaseError.Message);
                }
            }

            // The upload runs only after a successful print and when DocumentWorkflowMode is above
            // 0. An upload failure leaves the status sent to the modality unchanged; its message
            // goes to DisableWorkflowMode instead.
            if (status == DcmStatus.Success && _config.DocumentWorkflowMode > 0)
            {
                try
                {
                    renderer.UploadFilm(session.InstanceUid.UID, renderer.GetCalledAeTitle());
                }
                catch (Exception ex)
                {
                    renderer.DisableWorkflowMode(ex.Message);
                }
            }

            // Runs after every print attempt, whether it succeeded or failed.
            renderer.ShowLicenseStatus();
            return status;
        }
    }
}
