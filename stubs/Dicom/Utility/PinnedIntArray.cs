// Stand-in for the DICOM library (mDCM-style API) that this project was built against,
// written from its callers.
using System;
using System.Runtime.InteropServices;

namespace Dicom.Utility
{
    // Keeps an int array pinned so its address can be handed to native code.
    public class PinnedIntArray : IDisposable
    {
        private readonly int[] _data;
        private GCHandle _handle;

        public PinnedIntArray(int[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            _data = data;
            _handle = GCHandle.Alloc(data, GCHandleType.Pinned);
        }

        ~PinnedIntArray()
        {
            Free();
        }

        public int[] Data
        {
            get { return _data; }
        }

        public IntPtr Pointer
        {
            get { return _handle.IsAllocated ? _handle.AddrOfPinnedObject() : IntPtr.Zero; }
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }

        private void Free()
        {
            if (_handle.IsAllocated)
                _handle.Free();
        }
    }
}
