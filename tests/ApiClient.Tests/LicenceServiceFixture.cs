/*
 * An xUnit collection fixture that makes a licence service reachable at the host and port of
 * AppConfig.BaseUrl. It starts a Python script only when nothing answers there, and it kills that
 * process when disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ApiClient.Tests
{
    // Starts stubs/licence_service.py at the BaseUrl setting's port for the tests that reach the
    // licence service, unless something answers there already.
    public sealed class LicenceServiceFixture : IDisposable
    {
        /// <summary>
        /// Stays null when a service already answered, so Dispose leaves alone any process it did
        /// not start.
        /// </summary>
        private readonly Process service;

        public LicenceServiceFixture()
        {
            Uri url = new Uri(AppConfig.BaseUrl);
            if (Answers(url))
            {
                return;
            }
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up parent folders from the test output directory until it reaches the folder
            // that holds ApiClient.slnx, where the stubs folder is found.
            while (!File.Exists(Path.Combine(root, "ApiClient.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string script = Path.Combine(root, "stubs", "licence_service.py");
            // The script gets the port as its only argument, and its path is quoted in case it
            // contains spaces.
            service = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + url.Port) { UseShellExecute = false });
            // Polls up to 100 times at 100 ms, about ten seconds in all, then carries on even if
            // the port never opened.
            for (int i = 0; i < 100 && !Answers(url); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Any completed TCP connect counts as an answer, and a refused connection surfaces as
        /// SocketException.
        /// </summary>
        private static bool Answers(Uri url)
        {
            try
            {
                using (new TcpClient(url.Host, url.Port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (service != null)
            {
                service.Kill();
                service.Dispose();
            }
        }
    }

    /// <summary>
    /// Every test class marked with this collection name shares one fixture instance, and those
    /// tests do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition("licence service")]
    public class LicenceServiceCollection : ICollectionFixture<LicenceServiceFixture>
    {
    }
}
