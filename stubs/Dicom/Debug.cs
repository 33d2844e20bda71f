// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
using NLog;

namespace Dicom
{
    public static class Debug
    {
        private static readonly Logger _log = LogManager.GetLogger("Dicom");

        public static Logger Log
        {
            get { return _log; }
        }
    }
}
