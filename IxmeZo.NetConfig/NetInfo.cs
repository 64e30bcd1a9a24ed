/*
 * Declares a struct of three unsigned 32-bit fields and a four-value status enum.
 */
using System;


namespace IxmeZo.NetConfig
{
        public struct netInfo
        {
            public UInt32 ipAddr;
            public UInt32 ipMask;
            public UInt32 ipGateway;
        }

        public enum nicStatus
        {
            /// <summary>
            /// A default or uninitialized nicStatus equals zero, which is Up.
            /// </summary>
            Up = 0,
            Down = 1,
            Disabled = 2,
            Unknown = 3
        }
}
