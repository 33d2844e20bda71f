using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace ApiClient
{
    /// <summary>
    /// Runs the configured formatter command, which turns a printed film into the document that
    /// is uploaded. Its arguments travel through a response file.
    /// </summary>
    internal sealed class CommandLauncher
    {
        private readonly AppConfig2 _config;

        public CommandLauncher(AppConfig2 config)
        {
            _config = config;
        }

        /// <summary>
        /// Writes the formatter's arguments into the response file: the quoted input and source
        /// paths, then the extra arguments and the title when they are given.
        /// </summary>
        public void WriteResponseFile(string title, string inputPath, string sourcePath, string arguments, string responseFilePath, IFormatProvider formatter)
        {
            string text = string.Format(formatter ?? CultureInfo.InvariantCulture, "\"{0}\" \"{1}\" {2} {3}", inputPath, sourcePath, arguments, title);
            File.WriteAllText(responseFilePath, text.Trim());
        }

        /// <summary>
        /// Runs the formatter with the response file's arguments, the output path and the key,
        /// and returns the output path once the formatter has written it.
        /// </summary>
        public string RunFormatter(string responseFilePath, string outputFilePath, string key)
        {
            if (string.IsNullOrWhiteSpace(_config.FormatterCommand))
                throw new InvalidOperationException("No formatter command is configured.");

            string arguments = File.ReadAllText(responseFilePath) + " \"" + outputFilePath + "\" " + key;
            using (Process process = Process.Start(new ProcessStartInfo(_config.FormatterCommand, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0 || !File.Exists(outputFilePath))
                    throw new InvalidOperationException("The formatter failed with exit code " + process.ExitCode.ToString(CultureInfo.InvariantCulture) + ".");
            }
            return outputFilePath;
        }
    }
}
