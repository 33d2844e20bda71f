/*
 * Starts the application's real entry point on an STA thread, waits for its main window to appear,
 * then closes it so the entry point returns.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dicom.PrintScp;
using Xunit;

// Windows Forms under Mono wants one window-owning test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApiClient.Tests
{
    public class StartupTests
    {
        [Fact]
        public void MainOpensTheMainWindow()
        {
            MainForm opened = null;
            Thread ui = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, null));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Polls up to 300 times at 100 ms, about 30 seconds in all.
            for (int i = 0; i < 300 && opened == null; i++)
            {
                Thread.Sleep(100);
                opened = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
            }

            Assert.NotNull(opened);
            // BeginInvoke queues the close on the UI thread without blocking this one.
            opened.BeginInvoke(new MethodInvoker(opened.Close));
            Assert.True(ui.Join(30000));
        }
    }
}
