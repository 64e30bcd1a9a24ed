using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace IxmeZo.ProductFrame.DiscoveryAgent
{
    /// <summary>
    /// Enables or disables a privilege (such as SeShutdownPrivilege) in this process's token.
    /// </summary>
    public static class TokenAdjuster
    {
        private const int SE_PRIVILEGE_ENABLED = 2;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public long Luid;
            public int Attributes;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TOKEN_PRIVILEGES newState, int bufferLength, IntPtr previousState, IntPtr returnLength);

        /// <summary>
        /// False when the privilege is unknown or not held by the process.
        /// </summary>
        public static bool SetPrivilege(string privilege, bool enable)
        {
            TOKEN_PRIVILEGES tp = new TOKEN_PRIVILEGES();
            tp.PrivilegeCount = 1;
            tp.Attributes = enable ? SE_PRIVILEGE_ENABLED : 0;
            if (!LookupPrivilegeValue(null, privilege, out tp.Luid))
            {
                return false;
            }
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                // Succeeds with ERROR_NOT_ALL_ASSIGNED when the token lacks the privilege.
                return AdjustTokenPrivileges(identity.Token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero)
                    && Marshal.GetLastWin32Error() == 0;
            }
        }
    }
}
