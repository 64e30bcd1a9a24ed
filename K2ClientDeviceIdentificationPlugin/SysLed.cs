/*
 * Defines the colour and state values passed to the status LED COM interface, along with ISysLed,
 * whose single Set method takes one colour and one state.
 */
using System;
using System.Runtime.InteropServices;

namespace K2ClientDeviceIdentificationPlugin
{
    // Constants
    public class SysLedConstants
    {
        //  Color Definitions

        public const int SYSLED_CLR_NONE = 0x0000;
        public const int SYSLED_CLR_GREEN = 0x0002;
        public const int SYSLED_CLR_RED = 0x0004;
        public const int SYSLED_CLR_YELLOW = 0x0008;

        //  Blink States definitions

        public const int SYSLED_OFF = 0;
        public const int SYSLED_ON = 2;
        public const int SYSLED_BLINK = 4;
    }

    /// <summary>
    /// The runtime uses this interface ID when the status server object is cast to ISysLed.
    /// </summary>
    [ComImport, Guid("94959548-CD59-4861-9175-192D2B44BE6A"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISysLed
    {
        Int32 Set(int clr, int state);
    }

}
