// Stand-in for the DICOM library's network service base (mDCM-style API), written from its
// callers: the upper layer (PS3.8) and DIMSE (PS3.7) of an association acceptor over TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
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
        private const string ApplicationContextName = "1.2.840.10008.3.1.1.1";
        private const string ImplementationClassUID = "2.25.237550606572076178577405819330442333043";
        private const string ImplementationVersion = "DCMSTUB_1";
        private const uint OwnMaxPduLength = 16384;

        private readonly object _sendLock = new object();
        private readonly MemoryStream _command = new MemoryStream();
        private readonly MemoryStream _data = new MemoryStream();
        private DcmDataset _pendingCommand;
        private Socket _socket;
        private NetworkStream _stream;
        private volatile bool _closed;

        /// <summary>The association negotiated with the peer (null before A-ASSOCIATE-RQ).</summary>
        protected DcmAssociate Associate { get; private set; }

        internal bool IsClosed
        {
            get { return _closed; }
        }

        /// <summary>Starts serving the accepted socket on a background thread.</summary>
        public void InitializeService(Socket socket)
        {
            _socket = socket;
            _stream = new NetworkStream(socket, false);
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "DICOM association " + socket.RemoteEndPoint;
            thread.Start();
        }

        public void Dispose()
        {
            lock (_sendLock)
            {
                if (_closed || _socket == null)
                    return;
                _closed = true;
            }
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            _socket.Close();
        }

        protected virtual void OnReceiveAssociateRequest(DcmAssociate association)
        {
            SendAssociateReject(DcmRejectResult.Permanent, DcmRejectSource.ServiceUser, DcmRejectReason.NoReasonGiven);
        }

        protected virtual void OnReceiveReleaseRequest()
        {
            SendReleaseResponse();
        }

        protected virtual void OnReceiveAbort()
        {
        }

        protected virtual void OnReceiveCEchoRequest(byte presentationID, ushort messageID)
        {
            SendCEchoResponse(presentationID, messageID, DcmStatus.Success);
        }

        protected virtual void OnReceiveNGetRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance, DicomTag[] attributes)
        {
            SendNGetResponse(presentationID, messageID, requestedClass, requestedInstance, null, DcmStatus.UnrecognizedOperation);
        }

        protected virtual void OnReceiveNCreateRequest(byte presentationID, ushort messageID, DicomUID affectedClass, DicomUID affectedInstance, DcmDataset dataset)
        {
            SendNCreateResponse(presentationID, messageID, affectedClass, affectedInstance, null, DcmStatus.UnrecognizedOperation);
        }

        protected virtual void OnReceiveNSetRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance, DcmDataset dataset)
        {
            SendNSetResponse(presentationID, messageID, requestedClass, requestedInstance, null, DcmStatus.UnrecognizedOperation);
        }

        protected virtual void OnReceiveNActionRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance, ushort actionTypeID, DcmDataset dataset)
        {
            SendNActionResponse(presentationID, messageID, requestedClass, requestedInstance, actionTypeID, null, DcmStatus.UnrecognizedOperation);
        }

        protected virtual void OnReceiveNDeleteRequest(byte presentationID, ushort messageID, DicomUID requestedClass, DicomUID requestedInstance)
        {
            SendNDeleteResponse(presentationID, messageID, requestedClass, requestedInstance, DcmStatus.UnrecognizedOperation);
        }

        // Accepted contexts get Explicit VR Little Endian when proposed, else Implicit.
        protected virtual void SendAssociateAccept(DcmAssociate associate)
        {
            MemoryStream body = new MemoryStream();
            WriteAssociateHeader(body, associate);
            WriteItem(body, 0x10, Encoding.ASCII.GetBytes(ApplicationContextName));
            foreach (DcmPresContext context in associate.PresentationContexts)
            {
                if (context.Result == DcmPresContextResult.Accept && context.AcceptedTransferSyntax == null)
                {
                    if (context.ProposedTransferSyntaxes.Contains(DicomTransferSyntax.ExplicitVRLittleEndian))
                        context.AcceptedTransferSyntax = DicomTransferSyntax.ExplicitVRLittleEndian;
                    else if (context.ProposedTransferSyntaxes.Contains(DicomTransferSyntax.ImplicitVRLittleEndian))
                        context.AcceptedTransferSyntax = DicomTransferSyntax.ImplicitVRLittleEndian;
                    else
                        context.Result = DcmPresContextResult.RejectTransferSyntaxesNotSupported;
                }
                DicomTransferSyntax syntax = context.AcceptedTransferSyntax ?? DicomTransferSyntax.ImplicitVRLittleEndian;
                MemoryStream item = new MemoryStream();
                item.Write(new byte[] { context.ID, 0, (byte)context.Result, 0 }, 0, 4);
                WriteItem(item, 0x40, Encoding.ASCII.GetBytes(syntax.UID.UID));
                WriteItem(body, 0x21, item.ToArray());
            }
            MemoryStream user = new MemoryStream();
            WriteItem(user, 0x51, BigEndian(OwnMaxPduLength, 4));
            WriteItem(user, 0x52, Encoding.ASCII.GetBytes(ImplementationClassUID));
            WriteItem(user, 0x55, Encoding.ASCII.GetBytes(ImplementationVersion));
            WriteItem(body, 0x50, user.ToArray());
            WritePdu(0x02, body.ToArray());
        }

        protected virtual void SendAssociateReject(DcmRejectResult result, DcmRejectSource source, DcmRejectReason reason)
        {
            WritePdu(0x03, new byte[] { 0, (byte)result, (byte)source, (byte)reason });
            Dispose();
        }

        protected virtual void SendReleaseResponse()
        {
            WritePdu(0x06, new byte[4]);
        }

        protected virtual void SendCEchoResponse(byte presentationID, ushort messageIdRespondedTo, DcmStatus status)
        {
            DicomUID syntax = Associate.GetAbstractSyntax(presentationID) ?? DicomUID.VerificationSOPClass;
            SendResponse(presentationID, 0x8030, messageIdRespondedTo, syntax, null, null, status, null);
        }

        protected virtual void SendNGetResponse(byte presentationID, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, DcmDataset dataset, DcmStatus status)
        {
            SendResponse(presentationID, 0x8110, messageIdRespondedTo, affectedClass, affectedInstance, dataset, status, null);
        }

        protected virtual void SendNCreateResponse(byte presentationID, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, DcmDataset dataset, DcmStatus status)
        {
            SendResponse(presentationID, 0x8140, messageIdRespondedTo, affectedClass, affectedInstance, dataset, status, null);
        }

        protected virtual void SendNSetResponse(byte presentationID, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, DcmDataset dataset, DcmStatus status)
        {
            SendResponse(presentationID, 0x8120, messageIdRespondedTo, affectedClass, affectedInstance, dataset, status, null);
        }

        protected virtual void SendNActionResponse(byte presentationID, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, ushort actionTypeID, DcmDataset dataset, DcmStatus status)
        {
            SendResponse(presentationID, 0x8130, messageIdRespondedTo, affectedClass, affectedInstance, dataset, status, actionTypeID);
        }

        protected virtual void SendNDeleteResponse(byte presentationID, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, DcmStatus status)
        {
            SendResponse(presentationID, 0x8150, messageIdRespondedTo, affectedClass, affectedInstance, null, status, null);
        }

        // Reads PDUs until the association ends; a dropped connection or a malformed PDU
        // closes it.
        private void Run()
        {
            try
            {
                while (!_closed)
                {
                    byte[] header = ReadExactly(6);
                    uint length = ReadBigEndian(header, 2, 4);
                    if (length > 0x1000000)
                        throw new InvalidDataException("PDU of " + length + " bytes");
                    byte[] body = ReadExactly((int)length);
                    switch (header[0])
                    {
                        case 0x01:
                            ReceiveAssociateRequest(body);
                            break;
                        case 0x04:
                            if (Associate == null)
                                throw new InvalidDataException("P-DATA-TF before A-ASSOCIATE-RQ");
                            ReceivePData(body);
                            break;
                        case 0x05:
                            OnReceiveReleaseRequest();
                            Dispose();
                            break;
                        case 0x07:
                            OnReceiveAbort();
                            Dispose();
                            break;
                        default:
                            throw new InvalidDataException("Unexpected PDU type " + header[0]);
                    }
                }
            }
            catch (Exception e)
            {
                if (e is IOException || e is InvalidDataException || e is SocketException)
                {
                    if (!_closed)
                        Debug.Log.Info("DICOM association closed: {0}", e.Message);
                }
                else
                {
                    Debug.Log.Error(e, "DICOM association failed");
                }
            }
            Dispose();
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException("Connection closed by the peer");
                read += n;
            }
            return buffer;
        }

        private void ReceiveAssociateRequest(byte[] b)
        {
            DcmAssociate associate = new DcmAssociate();
            associate.CalledAE = Encoding.ASCII.GetString(b, 4, 16).Trim(' ', '\0');
            associate.CallingAE = Encoding.ASCII.GetString(b, 20, 16).Trim(' ', '\0');
            associate.RemoteEndPoint = (IPEndPoint)_socket.RemoteEndPoint;
            foreach (KeyValuePair<int, byte[]> item in ReadItems(b, 68, b.Length))
            {
                if (item.Key == 0x20)
                {
                    DcmPresContext context = new DcmPresContext();
                    context.ID = item.Value[0];
                    foreach (KeyValuePair<int, byte[]> sub in ReadItems(item.Value, 4, item.Value.Length))
                    {
                        string uid = Encoding.ASCII.GetString(sub.Value).Trim(' ', '\0');
                        if (sub.Key == 0x30)
                            context.AbstractSyntax = DicomUID.Lookup(uid);
                        else if (sub.Key == 0x40 && DicomTransferSyntax.Lookup(uid) != null)
                            context.ProposedTransferSyntaxes.Add(DicomTransferSyntax.Lookup(uid));
                    }
                    associate.PresentationContexts.Add(context);
                }
                else if (item.Key == 0x50)
                {
                    foreach (KeyValuePair<int, byte[]> sub in ReadItems(item.Value, 0, item.Value.Length))
                    {
                        if (sub.Key == 0x51)
                            associate.MaxPduLength = ReadBigEndian(sub.Value, 0, 4);
                        else if (sub.Key == 0x52)
                            associate.ImplementationClassUID = Encoding.ASCII.GetString(sub.Value).Trim(' ', '\0');
                        else if (sub.Key == 0x55)
                            associate.ImplementationVersion = Encoding.ASCII.GetString(sub.Value).Trim(' ', '\0');
                    }
                }
            }
            Debug.Log.Info("A-ASSOCIATE-RQ from {0} ({1}) to {2}, implementation {3} {4}", associate.CallingAE,
                associate.RemoteEndPoint, associate.CalledAE, associate.ImplementationClassUID, associate.ImplementationVersion);
            Associate = associate;
            OnReceiveAssociateRequest(associate);
        }

        // The items (type, value) of a PDU body from start to end (PS3.8 9.3.2).
        private static List<KeyValuePair<int, byte[]>> ReadItems(byte[] b, int start, int end)
        {
            List<KeyValuePair<int, byte[]>> items = new List<KeyValuePair<int, byte[]>>();
            while (start + 4 <= end)
            {
                int length = (int)ReadBigEndian(b, start + 2, 2);
                if (start + 4 + length > end)
                    throw new InvalidDataException("Item runs past its PDU");
                byte[] value = new byte[length];
                Buffer.BlockCopy(b, start + 4, value, 0, length);
                items.Add(new KeyValuePair<int, byte[]>(b[start], value));
                start += 4 + length;
            }
            return items;
        }

        // PDVs (PS3.8 9.3.5.1): the message control header says command or data set and last
        // fragment; a message is dispatched when its last fragment is in.
        private void ReceivePData(byte[] b)
        {
            for (int pos = 0; pos + 6 <= b.Length; )
            {
                int length = (int)ReadBigEndian(b, pos, 4);
                if (length < 2 || pos + 4 + length > b.Length)
                    throw new InvalidDataException("PDV runs past its PDU");
                byte presentationID = b[pos + 4];
                byte control = b[pos + 5];
                bool command = (control & 1) != 0;
                (command ? _command : _data).Write(b, pos + 6, length - 2);
                pos += 4 + length;
                if ((control & 2) == 0)
                    continue;
                if (command)
                {
                    _pendingCommand = DcmDatasetCodec.Decode(_command.ToArray(), DicomTransferSyntax.ImplicitVRLittleEndian);
                    _command.SetLength(0);
                    if (_pendingCommand.GetUInt16(DicomTags.CommandDataSetType, 0x0101) == 0x0101)
                        Dispatch(presentationID, TakeCommand(), null);
                }
                else
                {
                    if (_pendingCommand == null)
                        throw new InvalidDataException("Data set without a command");
                    DcmDataset dataset = DcmDatasetCodec.Decode(_data.ToArray(), Associate.GetTransferSyntax(presentationID));
                    _data.SetLength(0);
                    Dispatch(presentationID, TakeCommand(), dataset);
                }
            }
        }

        private DcmDataset TakeCommand()
        {
            DcmDataset command = _pendingCommand;
            _pendingCommand = null;
            return command;
        }

        private void Dispatch(byte presentationID, DcmDataset command, DcmDataset dataset)
        {
            ushort field = command.GetUInt16(DicomTags.CommandField, 0);
            ushort messageID = command.GetUInt16(DicomTags.MessageID, 0);
            DicomUID affectedClass = GetUID(command, DicomTags.AffectedSOPClassUID);
            DicomUID affectedInstance = GetUID(command, DicomTags.AffectedSOPInstanceUID);
            DicomUID requestedClass = GetUID(command, DicomTags.RequestedSOPClassUID);
            DicomUID requestedInstance = GetUID(command, DicomTags.RequestedSOPInstanceUID);
            switch (field)
            {
                case 0x0030:
                    OnReceiveCEchoRequest(presentationID, messageID);
                    break;
                case 0x0110:
                    DcmElement list = command.GetElement(DicomTags.AttributeIdentifierList);
                    object[] values = list == null ? new object[0] : list.GetValueObjectArray();
                    OnReceiveNGetRequest(presentationID, messageID, requestedClass, requestedInstance, Array.ConvertAll(values, v => (DicomTag)v));
                    break;
                case 0x0120:
                    OnReceiveNSetRequest(presentationID, messageID, requestedClass, requestedInstance, dataset);
                    break;
                case 0x0130:
                    OnReceiveNActionRequest(presentationID, messageID, requestedClass, requestedInstance, command.GetUInt16(DicomTags.ActionTypeID, 0), dataset);
                    break;
                case 0x0140:
                    OnReceiveNCreateRequest(presentationID, messageID, affectedClass, affectedInstance, dataset);
                    break;
                case 0x0150:
                    OnReceiveNDeleteRequest(presentationID, messageID, requestedClass, requestedInstance);
                    break;
                // C-STORE, C-FIND, C-MOVE, C-GET and N-EVENT-REPORT requests all land here in this
                // stub and, since their command field lacks the 0x8000 response bit, get an
                // Unrecognized Operation response; mDCM instead passes each of them to its own
                // overridable OnReceive handler.
                default:
                    Debug.Log.Warn("DIMSE command 0x{0:X4} is not served", field);
                    if ((field & 0x8000) == 0)
                        SendResponse(presentationID, (ushort)(field | 0x8000), messageID, affectedClass ?? requestedClass, affectedInstance ?? requestedInstance, null, DcmStatus.UnrecognizedOperation, null);
                    break;
            }
        }

        private static DicomUID GetUID(DcmDataset command, DicomTag tag)
        {
            return DicomUID.Lookup(command.GetString(tag, null));
        }

        // A -RSP command (PS3.7 9.3, 10.3) in Implicit VR Little Endian, then its data set.
        private void SendResponse(byte presentationID, ushort field, ushort messageIdRespondedTo, DicomUID affectedClass, DicomUID affectedInstance, DcmDataset dataset, DcmStatus status, ushort? actionTypeID)
        {
            DcmDataset command = new DcmDataset();
            if (affectedClass != null)
                command.AddElementWithValue(DicomTags.AffectedSOPClassUID, affectedClass.UID);
            command.AddElementWithValue(DicomTags.CommandField, field);
            command.AddElementWithValue(DicomTags.MessageIDBeingRespondedTo, messageIdRespondedTo);
            command.AddElementWithValue(DicomTags.CommandDataSetType, dataset == null ? (ushort)0x0101 : (ushort)0x0102);
            command.AddElementWithValue(DicomTags.Status, status.Code);
            if (status.ErrorComment != null)
                command.AddElementWithValue(DicomTags.ErrorComment, status.ErrorComment);
            if (affectedInstance != null)
                command.AddElementWithValue(DicomTags.AffectedSOPInstanceUID, affectedInstance.UID);
            if (actionTypeID.HasValue)
                command.AddElementWithValue(DicomTags.ActionTypeID, actionTypeID.Value);
            byte[] encoded = DcmDatasetCodec.Encode(command, DicomTransferSyntax.ImplicitVRLittleEndian);
            MemoryStream message = new MemoryStream();
            message.Write(new byte[] { 0, 0, 0, 0, 4, 0, 0, 0 }, 0, 8);
            message.Write(BitConverter.GetBytes((uint)encoded.Length), 0, 4);
            message.Write(encoded, 0, encoded.Length);
            SendPdvs(presentationID, message.ToArray(), true);
            if (dataset != null)
                SendPdvs(presentationID, DcmDatasetCodec.Encode(dataset, Associate.GetTransferSyntax(presentationID)), false);
        }

        // One PDV per P-DATA-TF PDU, fragments sized to the peer's maximum PDU length.
        private void SendPdvs(byte presentationID, byte[] message, bool command)
        {
            uint max = Associate.MaxPduLength;
            int fragment = max == 0 || max > int.MaxValue ? message.Length : (int)max - 6;
            int offset = 0;
            do
            {
                int count = Math.Min(fragment, message.Length - offset);
                bool last = offset + count == message.Length;
                byte[] pdv = new byte[6 + count];
                Buffer.BlockCopy(BigEndian((uint)count + 2, 4), 0, pdv, 0, 4);
                pdv[4] = presentationID;
                pdv[5] = (byte)((command ? 1 : 0) | (last ? 2 : 0));
                Buffer.BlockCopy(message, offset, pdv, 6, count);
                WritePdu(0x04, pdv);
                offset += count;
            }
            while (offset < message.Length);
        }

        private static void WriteAssociateHeader(MemoryStream body, DcmAssociate associate)
        {
            body.Write(new byte[] { 0, 1, 0, 0 }, 0, 4);
            body.Write(Encoding.ASCII.GetBytes((associate.CalledAE ?? "").PadRight(16).Substring(0, 16)), 0, 16);
            body.Write(Encoding.ASCII.GetBytes((associate.CallingAE ?? "").PadRight(16).Substring(0, 16)), 0, 16);
            body.Write(new byte[32], 0, 32);
        }

        private static void WriteItem(MemoryStream stream, byte type, byte[] value)
        {
            stream.WriteByte(type);
            stream.WriteByte(0);
            stream.Write(BigEndian((uint)value.Length, 2), 0, 2);
            stream.Write(value, 0, value.Length);
        }

        private void WritePdu(byte type, byte[] body)
        {
            byte[] pdu = new byte[6 + body.Length];
            pdu[0] = type;
            Buffer.BlockCopy(BigEndian((uint)body.Length, 4), 0, pdu, 2, 4);
            Buffer.BlockCopy(body, 0, pdu, 6, body.Length);
            lock (_sendLock)
            {
                if (_closed)
                    throw new IOException("The association is closed");
                _stream.Write(pdu, 0, pdu.Length);
            }
        }

        private static byte[] BigEndian(uint value, int size)
        {
            byte[] bytes = new byte[size];
            for (int i = 0; i < size; i++)
                bytes[i] = (byte)(value >> (8 * (size - 1 - i)));
            return bytes;
        }

        private static uint ReadBigEndian(byte[] b, int offset, int size)
        {
            uint value = 0;
            for (int i = 0; i < size; i++)
                value = (value << 8) | b[offset + i];
            return value;
        }
    }

    /// <summary>
    /// Listens on a TCP port and serves each accepted connection with a new T.
    /// </summary>
    public class DcmServer<T> where T : DcmServiceBase, new()
    {
        private readonly int _port;
        private readonly List<T> _services = new List<T>();
        private TcpListener _listener;

        public DcmServer(int port)
        {
            _port = port;
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Any, _port);
            _listener.Start();
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Name = "DICOM server :" + _port;
            thread.Start(_listener);
        }

        public void Stop()
        {
            if (_listener != null)
                _listener.Stop();
            _listener = null;
            lock (_services)
            {
                foreach (T service in _services)
                    service.Dispose();
                _services.Clear();
            }
        }

        private void Accept(object listener)
        {
            try
            {
                while (true)
                {
                    Socket socket = ((TcpListener)listener).AcceptSocket();
                    T service = new T();
                    lock (_services)
                    {
                        _services.RemoveAll(s => s.IsClosed);
                        _services.Add(service);
                    }
                    service.InitializeService(socket);
                }
            }
            catch (Exception e)
            {
                if (_listener == listener)
                    Debug.Log.Error("DICOM server on port {0} stopped: {1}", _port, e.Message);
            }
        }
    }
}
