/*
 * Turns a record and two input files into a formatted output file in a target directory, and can
 * register and upload that file to a document service. UploadDocument runs its checks first, then
 * writes a temporary response file, passes it to the launcher's formatter and deletes it whether
 * formatting succeeds or not. When caching is enabled in the config, it creates the document
 * remotely and then uploads it using the token from that create step, throwing on either failed
 * response. The returned result holds the output path, the sort key and any remote details, and is
 * printed when logging is also enabled.
 */
using System;
using System.Globalization;
using System.IO;
using Dicom.PrintScp;

namespace ApiClient
{
    /// <summary>
    /// The four collaborators are set once in the constructor and never reassigned.
    /// </summary>
    internal sealed class DocumentUploadService
    {
        private readonly AppConfig2 m_config;
        private readonly CommandLauncher m_launcher;
        private readonly PatientDocumentService m_documentService;
        private readonly ReportPrinter m_reportPrinter;

        /// <summary>
        /// Loads the config and lets the internal constructor build a default for every
        /// collaborator.
        /// </summary>
        public DocumentUploadService()
            : this(AppConfig2.Load(), null, null, null)
        {
        }

        /// <summary>
        /// Each null argument is replaced with a default. The config is resolved first because the
        /// default launcher and printer are built from m_config, so even a null config gives them
        /// the loaded one.
        /// </summary>
        internal DocumentUploadService(AppConfig2 config, CommandLauncher launcher, PatientDocumentService documentService, ReportPrinter reportPrinter)
        {
            m_config = config ?? AppConfig2.Load();
            m_launcher = launcher ?? new CommandLauncher(m_config);
            m_documentService = documentService ?? new PatientDocumentService();
            m_reportPrinter = reportPrinter ?? new ReportPrinter(m_config);
        }

        /// <summary>
        /// The checks run in the order gate, license, record, then both files, so any of them
        /// throws before a directory is created or the formatter runs.
        /// </summary>
        public UploadResult UploadDocument(TaggedRecord record, string filePath, string sourcePath, string fileDescription, string outputDirectory)
        {
            if (IsUploadEnabled() == false)
            {
                throw new InvalidOperationException(Module.q<string>(3620303591u));
            }

            if (LicenseValidator.Instance.ExecuteGuarded(Module.t<string>(730644894u)) == false)
            {
                throw new InvalidOperationException(StringDecoder.Decode(Module.r<string>(3055256037u)));
            }

            // The record must carry a name and a birth date. This is checked before any file or
            // directory work begins.
            if (record == null || record.HasNameAndBirthDate == false)
            {
                throw new InvalidOperationException(StringDecoder.Decode(Module.r<string>(4175292671u)));
            }

            EnsureFileExists(filePath, StringDecoder.Decode(Module.t<string>(3689387497u)));
            EnsureFileExists(sourcePath, StringDecoder.Decode(Module.t<string>(1737638321u)));

            // A null, empty or whitespace outputDirectory falls back to m_config.StoragePath.
            // CreateDirectory leaves an existing directory as it is.
            var targetDirectory = string.IsNullOrWhiteSpace(outputDirectory) ? m_config.StoragePath : outputDirectory;
            Directory.CreateDirectory(targetDirectory);

            // Both file names use this one UTC timestamp, so the response file and the output file
            // of a single call share it.
            var timestamp = DateTime.UtcNow.ToString(Module.s<string>(85320696u), CultureInfo.InvariantCulture);
            var responseFilePath = Path.Combine(targetDirectory, Module.q<string>(4003314805u) + timestamp + Module.p<string>(1884095133u));
            var outputFilePath = Path.Combine(targetDirectory, Module.t<string>(3714896149u) + timestamp + Module.r<string>(3867662549u));
            // The same key is passed to the formatter and stored as the result's SortKey.
            var sortKey = record.BuildSortKey();

            // The finally block removes the temporary response file even when writing or
            // formatting throws, and the exception still reaches the caller.
            try
            {
                m_launcher.WriteResponseFile(string.Empty, filePath, sourcePath, string.Empty, responseFilePath, null);
                m_launcher.RunFormatter(responseFilePath, outputFilePath, sortKey);
            }
            finally
            {
                DeleteQuietly(responseFilePath);
            }

            PatientDocumentCreateResponse createResponse = null;
            PatientDocumentUploadResponse uploadResponse = null;
            // Create must succeed before upload, because the upload needs
            // createResponse.DocumentToken. A null response or an Ok of false throws. The message
            // uses the response's error text after SafeText, or fixed text when the response
            // itself is null.
            if (m_config.EnableCache)
            {
                var machineId = LicenseValidator.Instance.BuildMachineId();
                var encodedMachineId = LicenseValidator.Instance.GetEncodedMachineId();
                createResponse = m_documentService.CreateDocument(encodedMachineId, machineId, fileDescription, record, Path.GetFileName(outputFilePath));
                if (createResponse == null || createResponse.Ok == false)
                {
                    throw new InvalidOperationException(Module.p<string>(318150779u) + SafeText(createResponse != null ? createResponse.Error : Module.t<string>(1956083673u)));
                }

                uploadResponse = m_documentService.UploadDocument(createResponse.DocumentToken, outputFilePath);
                if (uploadResponse == null || uploadResponse.Ok == false)
                {
                    throw new InvalidOperationException(Module.p<string>(2525863056u) + SafeText(uploadResponse != null ? uploadResponse.Error : Module.q<string>(228122899u)));
                }
            }

            // Without caching both responses stay null, so the download URL, username and password
            // are empty and StorageBytes is 0.
            var result = new UploadResult(outputFilePath, sortKey, createResponse != null ? createResponse.DownloadUrl : string.Empty, createResponse != null ? createResponse.Username : string.Empty, createResponse != null ? createResponse.Password : string.Empty, uploadResponse != null ? uploadResponse.StorageBytes : 0);

            // createResponse is non-null only when caching ran, and it is Ok there because a
            // failure has already thrown. Printing therefore needs both EnableCache and
            // EnableLogging.
            if (m_config.EnableLogging && createResponse != null && createResponse.Ok)
            {
                m_reportPrinter.PrintReport(result, record);
            }

            return result;
        }

        /// <summary>
        /// A false return makes UploadDocument throw before any other check runs.
        /// </summary>
        private static bool IsUploadEnabled()
        {
            return false;
        }

        /// <summary>
        /// A null or blank value becomes fixed text. Certain exact values, compared
        /// case-sensitively, are swapped for other fixed text, and any other value is returned
        /// unchanged.
        /// </summary>
        private static string SafeText(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Module.p<string>(3342071987u);
            }

            if (value == Module.p<string>(1392598023u))
            {
                return Module.q<string>(1281314336u);
            }
            if (value == Module.r<string>(1003970130u))
            {
                return Module.s<string>(2675912140u);
            }
            if (value == Module.t<string>(2205647864u))
            {
                return Module.s<string>(229837404u);
            }
            if (value == Module.r<string>(2294691611u))
            {
                return Module.p<string>(3265930401u);
            }
            if (value == Module.p<string>(2958542377u))
            {
                return Module.r<string>(1493711749u);
            }
            if (value == Module.q<string>(2236078479u))
            {
                return Module.q<string>(3601135150u);
            }
            if (value == Module.q<string>(2821472065u))
            {
                return Module.s<string>(42109427u);
            }
            if (value == Module.q<string>(2547943713u))
            {
                return Module.q<string>(1333291875u);
            }
            if (value == Module.r<string>(648106043u))
            {
                return Module.q<string>(3217766330u);
            }

            return value;
        }

        /// <summary>
        /// A blank path throws InvalidOperationException, and a path to a file that does not exist
        /// throws FileNotFoundException carrying that path. The label starts both messages.
        /// </summary>
        private static void EnsureFileExists(string filePath, string label)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new InvalidOperationException(label + Module.r<string>(1352015688u));
            }

            if (File.Exists(filePath) == false)
            {
                throw new FileNotFoundException(label + Module.t<string>(3318503712u), filePath);
            }
        }

        /// <summary>
        /// Swallows every exception, so that cleanup in the finally block cannot replace an
        /// exception thrown by the formatter.
        /// </summary>
        private static void DeleteQuietly(string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) == false && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Null strings are stored as empty, so readers never see null. StorageBytes is 0 when nothing
    /// was uploaded.
    /// </summary>
    public sealed class UploadResult
    {
        /// <summary>
        /// storageBytes is stored exactly as given, with no range check.
        /// </summary>
        public UploadResult(string fileName, string sortKey, string downloadUrl, string username, string password, int storageBytes)
        {
            FileName = fileName ?? string.Empty;
            SortKey = sortKey ?? string.Empty;
            DownloadUrl = downloadUrl ?? string.Empty;
            Username = username ?? string.Empty;
            Password = password ?? string.Empty;
            StorageBytes = storageBytes;
        }

        public string FileName { get; private set; }

        public string SortKey { get; private set; }

        public string DownloadUrl { get; private set; }

        public string Username { get; private set; }

        public string Password { get; private set; }

        public int StorageBytes { get; private set; }
    }
}
