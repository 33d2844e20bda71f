// Stand-in for the DICOM library's network service base (mDCM-style API), written from its
// callers. API SKELETON: the bodies are to be written.
using System;
using System.Net.Sockets;
using Dicom.Data;

namespace Dicom.Network
{
    /// <summary>
    /// One association with a peer over TCP: the upper layer (PS3.8) and DIMSE (PS3.7). The
    /// On* methods are called on the association's own thread as requests arrive; a subclass
    /// answers them with the Send* methods.
    /// </summary>
    public abstract class DcmServiceBase : IDisposable
    {
        /// <summary>The association negotiated with the peer (null before A-ASSOCIATE-RQ).</summary>
        protected DcmAssociate Associate { get; private set; }

        /// <summary>Starts serving the accepted socket on a background thread.</summary>
        public void InitializeService(Socket socket) { throw new NotImplementedException(); }

        public void Dispose() { throw new NotImplementedException(); }

        protected virtual void OnReceiveAssociateRequest(DcmAssociate association) { throw new NotImplementedException(); }

        protected virtual void OnReceiveReleaseRequest() { throw new NotImplementedException(); }

        protected virtual void OnReceiveAbort() { throw new NotImplementedException(); }

        protected virtual void OnReceiveCEchoRequest(byte presentationID, ushort messageID) { throw new NotImplementedException(); }

        protected virtual void OnReceiveNGetRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance, DicomTag[] attributes) { throw new NotImplementedException(); }

        protected virtual void OnReceiveNCreateRequest(byte presentationID, ushort messageID, DicomUID affectedClass, DicomUID affectedInstance, DcmDataset dataset) { throw new NotImplementedException(); }

        protected virtual void OnReceiveNSetRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance, DcmDataset dataset) { throw new NotImplementedException(); }

        protected virtual void OnReceiveNActionRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance, ushort actionTypeID, DcmDataset dataset) { throw new NotImplementedException(); }

        protected virtual void OnReceiveNDeleteRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance) { throw new NotImplementedException(); }

        protected virtual void SendAssociateAccept(DcmAssociate associate) { throw new NotImplementedException(); }

        protected virtual void SendAssociateReject(DcmRejectResult result, DcmRejectSource source, DcmRejectReason reason) { throw new NotImplementedException(); }

        protected virtual void SendReleaseResponse() { throw new NotImplementedException(); }

        protected virtual void SendCEchoResponse(byte presentationID, ushort messageIdRespondedTo, DcmStatus status) { throw new NotImplementedException(); }

        protected virtual void SendNGetResponse(byte presentationID, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, DcmDataset dataset, DcmStatus status) { throw new NotImplementedException(); }

        protected virtual void SendNCreateResponse(byte presentationID, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, DcmDataset dataset, DcmStatus status) { throw new NotImplementedException(); }

        protected virtual void SendNSetResponse(byte presentationID, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, DcmDataset dataset, DcmStatus status) { throw new NotImplementedException(); }

        protected virtual void SendNActionResponse(byte presentationID, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, ushort actionTypeID, DcmDataset dataset, DcmStatus status) { throw new NotImplementedException(); }

        protected virtual void SendNDeleteResponse(byte presentationID, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, DcmStatus status) { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Listens on a TCP port and serves each accepted connection with a new T.
    /// </summary>
    public class DcmServer<T> where T : DcmServiceBase, new()
    {
        public DcmServer(int port) { throw new NotImplementedException(); }

        public void Start() { throw new NotImplementedException(); }

        public void Stop() { throw new NotImplementedException(); }
    }
}
