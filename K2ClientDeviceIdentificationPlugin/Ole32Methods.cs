/*
 * Declares the P/Invoke for CoCreateInstance in ole32, which returns the HRESULT and the created
 * object marshalled as IUnknown.
 */
using System;
using System.Runtime.InteropServices;

namespace K2ClientDeviceIdentificationPlugin
{
    public class Ole32Methods
    {
        [DllImport("ole32.Dll")]
        public static extern uint CoCreateInstance(ref Guid clsid, [MarshalAs(UnmanagedType.IUnknown)] object inner, uint context, ref Guid uuid, [MarshalAs(UnmanagedType.IUnknown)] out object rReturnedComObject);
    }
}
