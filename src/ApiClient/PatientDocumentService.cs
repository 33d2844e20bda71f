/*
 * Sends patient documents to a remote HTTP service in two steps: CreateDocument registers a
 * document from credentials and patient fields, then UploadDocument posts a file's bytes against
 * the returned document token. Both calls go through SendJsonRequest, which serializes the payload
 * to JSON, signs it with an HMAC-SHA256 over method, path, timestamp and body hash, and maps
 * replies into the OptIn response classes below. Non-success HTTP replies come back as
 * InvalidOperationException carrying the server's "error" text when it can be parsed. The only
 * instance state is the settings object, which the upload size check reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Dicom.PrintScp;
using Newtonsoft.Json;

namespace ApiClient
{
    internal sealed class PatientDocumentService
    {
        /// <summary>
        /// Reference point for GetUnixTimestamp; marked UTC so subtracting DateTime.UtcNow gives
        /// true elapsed seconds.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly AppConfig2 _settings;

        public PatientDocumentService()
            : this(AppConfig2.Load())
        {
        }

        /// <summary>
        /// A null settings argument falls back to AppConfig2.Load(), so _settings is never null
        /// after construction.
        /// </summary>
        internal PatientDocumentService(AppConfig2 settings)
        {
            _settings = settings ?? AppConfig2.Load();
        }

        /// <summary>
        /// A null patient sends empty strings for all three patient fields, and a null contentType
        /// is sent as "application/pdf".
        /// </summary>
        public PatientDocumentCreateResponse CreateDocument(
            string username,
            string password,
            string displayFileName,
            TaggedRecord patient,
            string contentType)
        {
            return SendJsonRequest<PatientDocumentCreateResponse>(
                "/api/v1/documents/create",
                new Dictionary<string, object>
                {
                    { "username", username },
                    { "password", password },
                    { "display_filename", displayFileName ?? string.Empty },
                    { "title", patient != null ? patient.PatientName : string.Empty },
                    { "first_name", patient != null ? patient.PatientId : string.Empty },
                    { "dob", patient != null ? patient.BirthDate : string.Empty },
                    { "content_type", contentType ?? "application/pdf" }
                });
        }

        public PatientDocumentUploadResponse UploadDocument(
            string documentToken,
            string fileName)
        {
            // The existence and size checks run before any bytes are read, so a missing or
            // oversized file fails without a network call.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Patient document file not found.", fileName);
            }

            FileInfo info = new FileInfo(fileName);
            if (info.Length > _settings.MaxFileSizeBytes)
            {
                throw new InvalidOperationException("Patient document exceeds the maximum upload size.");
            }

            // The whole file is held in memory and then base64-encoded, which grows it by a third:
            // a 3,000,000-byte file becomes a 4,000,000-character JSON field.
            byte[] fileBytes = File.ReadAllBytes(fileName);
            return SendJsonRequest<PatientDocumentUploadResponse>(
                "/api/v1/documents/upload",
                new Dictionary<string, object>
                {
                    { "document_token", documentToken },
                    { "file_bytes_b64", Convert.ToBase64String(fileBytes) }
                });
        }

        /// <summary>
        /// Static, so it reads AppConfig rather than the instance settings; a request-side failure
        /// from GetRequestStream is outside the try and surfaces as a raw WebException.
        /// </summary>
        private static T SendJsonRequest<T>(string path, object payload) where T : class
        {
            string url = AppConfig.BuildServiceUrl(path);
            string bodyJson = JsonConvert.SerializeObject(payload);
            // Computed once and used both in the signature and the X-Timestamp header, so the two
            // always match.
            string timestamp = GetUnixTimestamp().ToString(CultureInfo.InvariantCulture);
            Uri uri = new Uri(url);
            // Signs uri.AbsolutePath rather than the full URL, so a query string or host is not
            // part of the signed data.
            string signature = CreateSignature(
                "POST",
                uri.AbsolutePath,
                timestamp,
                bodyJson);

            // The OR adds TLS 1.2 to the process-wide protocol set without removing protocols
            // already enabled; it affects every later request in the process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            // Both limits are in milliseconds, giving 30 seconds for the connection and for each
            // stream read or write.
            request.Timeout = 30000;
            request.ReadWriteTimeout = 30000;
            request.Headers["X-Timestamp"] = timestamp;
            request.Headers["X-Signature"] = signature;

            // The body is encoded with the same UTF-8 bytes that were hashed for the signature,
            // and ContentLength must equal this byte count, not the string length.
            byte[] bodyBytes = Encoding.UTF8.GetBytes(bodyJson);
            request.ContentLength = bodyBytes.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(bodyBytes, 0, bodyBytes.Length);
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    string raw = ReadResponse(response);
                    T result = JsonConvert.DeserializeObject<T>(raw);
                    // Newtonsoft returns null for an empty body or the literal null, which this
                    // turns into an exception instead of a null result.
                    if (result == null)
                    {
                        throw new InvalidOperationException("Patient document response deserialization failed.");
                    }

                    return result;
                }
            }
            catch (WebException ex)
            {
                // ex.Response is null for failures with no HTTP reply, such as timeouts;
                // ReadResponse then returns empty and the outer message falls back to ex.Message.
                string raw = ReadResponse(ex.Response);
                string message = ExtractErrorMessage(raw);
                throw new InvalidOperationException(
                    "Patient document request failed: " + (string.IsNullOrEmpty(message) ? ex.Message : message),
                    ex);
            }
        }

        /// <summary>
        /// Returns the "error" field when the body is JSON that has one, the raw body when it is
        /// JSON without it or not JSON at all, and empty for blank input.
        /// </summary>
        private static string ExtractErrorMessage(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return string.Empty;
            }

            try
            {
                PatientDocumentErrorResponse response = JsonConvert.DeserializeObject<PatientDocumentErrorResponse>(raw);
                if (response != null && !string.IsNullOrWhiteSpace(response.Error))
                {
                    return response.Error;
                }

                return raw;
            }
            catch
            {
                return raw;
            }
        }

        private static string ReadResponse(WebResponse response)
        {
            if (response == null)
            {
                return string.Empty;
            }

            using (Stream stream = response.GetResponseStream())
            {
                if (stream == null)
                {
                    return string.Empty;
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Truncates toward zero: 90.7 seconds after the epoch yields 90.
        /// </summary>
        private static long GetUnixTimestamp()
        {
            return (long)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
        }

        private static string CreateSignature(
            string method,
            string path,
            string timestamp,
            string bodyJson)
        {
            // Joins four lines with "\n", for example "POST", "/api/v1/documents/upload", "90" and
            // the 64-character SHA-256 hex of the body; any change in order, case or separator
            // changes the signature.
            string canonical = string.Join("\n", new string[]
            {
                (method ?? "POST").ToUpperInvariant(),
                path ?? string.Empty,
                timestamp ?? string.Empty,
                ToSha256Hex(Encoding.UTF8.GetBytes(bodyJson ?? string.Empty))
            });

            byte[] key = Encoding.UTF8.GetBytes(AppConfig.ServiceEndpoint ?? string.Empty);
            byte[] data = Encoding.UTF8.GetBytes(canonical);
            return ToSignatureHex(ComputeHmacSha256(key, data));
        }

        /// <summary>
        /// Returns the raw 32-byte MAC; ToSignatureHex turns it into 64 lowercase hex characters.
        /// </summary>
        private static byte[] ComputeHmacSha256(byte[] key, byte[] data)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(data);
            }
        }

        private static string ToSha256Hex(byte[] bytes)
        {
            using (SHA256Managed sha256 = new SHA256Managed())
            {
                return ToSignatureHex(sha256.ComputeHash(bytes));
            }
        }

        /// <summary>
        /// Each byte becomes exactly two lowercase hex digits, so 10 becomes "0a" and 255 becomes
        /// "ff", and the capacity of twice the byte count is exact.
        /// </summary>
        private static string ToSignatureHex(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; i++)
            {
                builder.Append(bytes[i].ToString("x2", CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }
    }
}

namespace Dicom.PrintScp
{
    /// <summary>
    /// With OptIn only members marked JsonProperty are read, and JSON fields not listed here are
    /// ignored during deserialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class PatientDocumentCreateResponse
    {
        public PatientDocumentCreateResponse() { }

        [JsonProperty("ok")]
        public bool Ok { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("document_token")]
        public string DocumentToken { get; set; }

        [JsonProperty("download_url")]
        public string DownloadUrl { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// Stays 0 when the reply omits the field, since int defaults to zero.
        /// </summary>
        [JsonProperty("retention_days")]
        public int RetentionDays { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class PatientDocumentUploadResponse
    {
        public PatientDocumentUploadResponse() { }

        [JsonProperty("ok")]
        public bool Ok { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("document_token")]
        public string DocumentToken { get; set; }

        [JsonProperty("storage_bytes")]
        public int StorageBytes { get; set; }
    }

    /// <summary>
    /// Used only by ExtractErrorMessage to pull the "error" text out of a failure body.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class PatientDocumentErrorResponse
    {
        public PatientDocumentErrorResponse() { }

        [JsonProperty("ok")]
        public bool Ok { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
