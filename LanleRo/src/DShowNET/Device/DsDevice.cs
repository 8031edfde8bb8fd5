/*
 * Pairs a device name with a COM moniker and releases that moniker on Dispose, setting the field
 * to null so a second Dispose call does nothing further.
 */
using System;
using System.Runtime.InteropServices;

namespace LanleRo.DShowNET.Device
{
    [ComVisible(false)]
    public class DsDevice : IDisposable
    {
        public string Name;
        public UCOMIMoniker Mon;
        #region IDisposable Members

        public void Dispose()
        {
            if (Mon != null)
            {
                Marshal.ReleaseComObject(Mon);
            }
            Mon = null;
        }
        #endregion
    }
}
