// Stand-in for the DICOM library's association types (mDCM-style API), written from their
// callers.
using System.Collections.Generic;
using System.Net;
using Dicom.Data;

namespace Dicom.Network
{
    public enum DcmRejectResult : byte { Permanent = 1, Transient = 2 }

    public enum DcmRejectSource : byte { ServiceUser = 1, ServiceProviderACSE = 2, ServiceProviderPresentation = 3 }

    public enum DcmRejectReason : byte { NoReasonGiven = 1, ApplicationContextNotSupported = 2, CallingAENotRecognized = 3, CalledAENotRecognized = 7 }

    public enum DcmPresContextResult : byte { Accept = 0, RejectUser = 1, RejectNoReason = 2, RejectAbstractSyntaxNotSupported = 3, RejectTransferSyntaxesNotSupported = 4 }

    /// <summary>One proposed presentation context and the answer given to it.</summary>
    public class DcmPresContext
    {
        // A context the service does not answer is rejected as not supported.
        public DcmPresContext()
        {
            ProposedTransferSyntaxes = new List<DicomTransferSyntax>();
            Result = DcmPresContextResult.RejectAbstractSyntaxNotSupported;
        }

        public byte ID { get; set; }

        public DicomUID AbstractSyntax { get; set; }

        public List<DicomTransferSyntax> ProposedTransferSyntaxes { get; private set; }

        public DcmPresContextResult Result { get; set; }

        public DicomTransferSyntax AcceptedTransferSyntax { get; set; }
    }

    /// <summary>The A-ASSOCIATE request of a peer, and the answers to its contexts.</summary>
    public class DcmAssociate
    {
        public DcmAssociate()
        {
            PresentationContexts = new List<DcmPresContext>();
        }

        public string CalledAE { get; set; }

        public string CallingAE { get; set; }

        public IPEndPoint RemoteEndPoint { get; set; }

        public IList<DcmPresContext> PresentationContexts { get; private set; }

        /// <summary>The abstract syntax of an accepted presentation context, or null.</summary>
        public DicomUID GetAbstractSyntax(byte presentationID)
        {
            foreach (DcmPresContext context in PresentationContexts)
            {
                if (context.ID == presentationID && context.Result == DcmPresContextResult.Accept)
                    return context.AbstractSyntax;
            }
            return null;
        }

        // The peer's user information (PS3.8 D.3.3); a maximum PDU length of 0 means unlimited.
        internal uint MaxPduLength { get; set; }

        internal string ImplementationClassUID { get; set; }

        internal string ImplementationVersion { get; set; }

        internal DicomTransferSyntax GetTransferSyntax(byte presentationID)
        {
            foreach (DcmPresContext context in PresentationContexts)
            {
                if (context.ID == presentationID && context.AcceptedTransferSyntax != null)
                    return context.AcceptedTransferSyntax;
            }
            return DicomTransferSyntax.ImplicitVRLittleEndian;
        }
    }

    /// <summary>A DIMSE status (PS3.7 annex C) with its optional error comment.</summary>
    public class DcmStatus
    {
        public static readonly DcmStatus Success = new DcmStatus(0x0000, null);
        public static readonly DcmStatus ProcessingFailure = new DcmStatus(0x0110, null);
        public static readonly DcmStatus NoSuchObjectInstance = new DcmStatus(0x0112, null);
        public static readonly DcmStatus NoSuchSOPClass = new DcmStatus(0x0118, null);
        public static readonly DcmStatus NoSuchActionType = new DcmStatus(0x0123, null);
        public static readonly DcmStatus UnrecognizedOperation = new DcmStatus(0x0211, null);

        public DcmStatus(ushort code, string errorComment)
        {
            Code = code;
            ErrorComment = errorComment;
        }

        public ushort Code { get; private set; }

        public string ErrorComment { get; private set; }

        /// <summary>The same status carrying an error comment.</summary>
        public DcmStatus WithComment(string errorComment) { return new DcmStatus(Code, errorComment); }
    }
}
