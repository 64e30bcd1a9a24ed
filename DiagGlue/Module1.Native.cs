/*
 * Holds Module1's process-wide state and native entry points. These are a kill flag, a parent
 * handle and three semaphore handles, plus Win32 semaphore and sleep imports, and C runtime, std
 * string and tinyxml2 functions bound in unmanaged code. It also holds the board checks that use
 * them. The log and shared-data semaphores are created during type initialisation, before either
 * handle is first read, so every thread shares the same two handles. reportInfoLogMain brackets
 * each event-log write with a wait on the log semaphore and a release of it. CheckLAN and
 * ReadInfoEEprom_t turn adapter state and I2C reads into a status or a success flag.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// WAIT_OBJECT_0 is what WaitForSingleObject returns when it acquires the object;
	/// reportInfoLogMain compares against it, so any other result, such as a timeout, counts as not
	/// acquired.
	/// </summary>
	internal enum ewait : uint
	{
		WAIT_OBJECT_0 = 0u
	}

	internal static bool gKill;

	internal static int gParentHandle;

	/// <summary>
	/// Unlike the two semaphores below, this handle is not created here and stays null until other
	/// code assigns it.
	/// </summary>
	internal static unsafe void* gPromptSemaphore;

	/// <summary>
	/// The log and shared-data semaphores are module globals, created once when the module starts,
	/// each admitting one thread at a time.
	/// </summary>
	internal static unsafe void* ghLogSemaphore = CreateSemaphoreW(null, 1, 1, null);

	/// <summary>
	/// Both semaphores have a maximum count of 1, so a ReleaseSemaphore not matched by a successful
	/// wait fails and returns 0 instead of admitting a second thread.
	/// </summary>
	internal static unsafe void* gPubDataSemaphore = CreateSemaphoreW(null, 1, 1, null);

	internal static unsafe void* gpScbLib;

	/// <summary>
	/// Null attributes and a null name create an unnamed semaphore with default security; the call
	/// returns null when creation fails.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "CreateSemaphoreW")]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* CreateSemaphoreW(void* lpSemaphoreAttributes, int lInitialCount, int lMaximumCount, char* lpName);

	/// <summary>
	/// dwMilliseconds is a timeout, so the 10000 passed below waits up to 10 seconds.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "WaitForSingleObject")]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint WaitForSingleObject(void* hHandle, uint dwMilliseconds);

	/// <summary>
	/// Returns nonzero on success and 0 on failure; lpPreviousCount may be null when the previous
	/// count is not wanted.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "ReleaseSemaphore")]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int ReleaseSemaphore(void* hSemaphore, int lReleaseCount, int* lpPreviousCount);

	[DllImport("KERNEL32.dll", EntryPoint = "CloseHandle")]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int CloseHandle(void* hObject);

	[DllImport("KERNEL32.dll", EntryPoint = "Sleep")]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint dwMilliseconds);

	/// <summary>
	/// From here on the functions carry MethodImplOptions.Unmanaged and no DllImport, so they are
	/// native functions inside this image, called with their native argument order; strncmp
	/// compares at most p2 bytes and returns 0 when they match.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern int strncmp(sbyte* p0, sbyte* p1, uint p2);

	/// <summary>
	/// Copies p2 bytes from p1 to p0, correctly even when the two ranges overlap, and returns p0.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern void* memmove(void* p0, void* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern int fputc(int p0, uint p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern void std___Xbad_alloc();

	/// <summary>
	/// The @ lets the C# keyword new serve as the method name; p0 is the size in bytes.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern void* @new(uint p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern void delete(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern void FreeBuffer(uint p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern std.dq* std_string__append_(std.dq* p0, sbyte* p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern std.dq* std_string__append_(std.dq* p0, std.dq* p1, uint p2, uint p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern std.dq* std_string__assign_(std.dq* p0, sbyte* p1, uint p2);

	/// <summary>
	/// MarshalAs U1 passes the bool as a single byte, 1 or 0, as in the other U1-marked imports
	/// below.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern void std_string__Tidy_(std.dq* p0, [MarshalAs(UnmanagedType.U1)] bool p1, uint p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern sbyte* tinyxml2_StrPair__GetStr_(tinyxml2.StrPair* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern void tinyxml2_StrPair__SetStr_(tinyxml2.StrPair* p0, sbyte* p1, int p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern sbyte* tinyxml2_StrPair__ParseName_(tinyxml2.StrPair* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool tinyxml2_XMLUtil__IsWhiteSpace_(sbyte p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern tinyxml2.XMLAttribute* tinyxml2_XMLElement__CreateAttribute_(tinyxml2.XMLElement* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern void tinyxml2_XMLElement__DeleteAttribute_(tinyxml2.XMLAttribute* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern sbyte* tinyxml2_XMLElement__ParseAttributes_(tinyxml2.XMLElement* p0, sbyte* p1, int* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern sbyte* tinyxml2_XMLNode__ParseDeep_(tinyxml2.XMLNode* p0, sbyte* p1, tinyxml2.StrPair* p2, int* p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern void tinyxml2_XMLNode__SetValue_(tinyxml2.XMLNode* p0, sbyte* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern tinyxml2.XMLNode* tinyxml2_XMLNode__InsertEndChild_(tinyxml2.XMLNode* p0, tinyxml2.XMLNode* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern tinyxml2.XMLNode* tinyxml2_XMLNode__DeepClone_(tinyxml2.XMLNode* p0, tinyxml2.XMLDocument* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern tinyxml2.XMLElement* tinyxml2_XMLNode__FirstChildElement_(tinyxml2.XMLNode* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern tinyxml2.XMLElement* tinyxml2_XMLNode__LastChildElement_(tinyxml2.XMLNode* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern void tinyxml2_XMLDocument__Clear_(tinyxml2.XMLDocument* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern tinyxml2.XMLElement* tinyxml2_XMLDocument__CreateUnlinkedNode_TXMLElement4__(tinyxml2.XMLDocument* p0, tinyxml2.bh* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern tinyxml2.XMLComment* tinyxml2_XMLDocument__CreateUnlinkedNode_TXMLCommenta__(tinyxml2.XMLDocument* p0, tinyxml2.be* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern tinyxml2.XMLText* tinyxml2_XMLDocument__CreateUnlinkedNode_TXMLTextc__(tinyxml2.XMLDocument* p0, tinyxml2.bf* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern tinyxml2.XMLUnknown* tinyxml2_XMLDocument__CreateUnlinkedNode_TXMLUnknowne__(tinyxml2.XMLDocument* p0, tinyxml2.be* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern void tinyxml2_DynArray_char__EnsureCapacity_(tinyxml2.bc* p0, int p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal unsafe static extern void ScbLib_SetFrontPanelColor(void* p0, ScbFpColor p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern status FanTest(eDevNum p0, int p1, int p2, float p3, int p4, int p5);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	internal static extern status checkUSB(USBPorts p0);

	/// <summary>
	/// Returns STATUS_FAIL at the first adapter that is down, at another speed, or failing
	/// GetIPAddress; the || short-circuits, so GetIPAddress runs only for adapters already up at
	/// the right speed. The speed is scaled in long arithmetic: 1000 gives 1000000000, and 10000
	/// gives 10000000000, which would not fit in an int.
	/// </summary>
	internal static status CheckLAN(string DevName, int speed)
	{
		// Every adapter of the device must be up at the given speed in Mb/s with an IPv4 address.
		NetworkInterface[] adapters = GetLANInfo("", DevName);
		// IPDat and IPString only receive GetIPAddress results by ref; each adapter overwrites
		// them and the method never reads them.
		IPAddress IPDat = IPAddress.Any;
		string IPString = "";
		foreach (NetworkInterface adapter in adapters)
		{
			if (adapter.OperationalStatus != OperationalStatus.Up || adapter.Speed != speed * 1000000L || GetIPAddress(adapter, ref IPDat, ref IPString) == status.STATUS_FAIL)
			{
				return status.STATUS_FAIL;
			}
		}

		// An empty adapter list also fails, so a device name matching no adapter never passes.
		return adapters.Length == 0 ? status.STATUS_FAIL : status.STATUS_SUCCESS;
	}

	/// <summary>
	/// Returns all listsize records even when reads fail; result is true only when no single byte
	/// read failed. The 33-byte stack buffer is reused for every record.
	/// </summary>
	internal static unsafe string[] ReadInfoEEprom_t(ref bool result, int listsize)
	{
		string[] BoardInfo = new string[listsize];
		int failures = 0;
		sbyte* text = stackalloc sbyte[33];
		for (int record = 0; record < listsize; record++)
		{
			// Each record is read back from the 32-byte slot ProgramInfoEEprom_t writes, with the
			// same (byte) wrap. A slot with no terminator gives all 32 characters.
			int address = record * 32;
			/// <summary>
			/// The index and the address advance together, so record 8 starts at address 256, which
			/// (byte) turns into 0: the same bytes as record 0.
			/// </summary>
			for (int index = 0; index < 32; index++, address++)
			{
				// Zeroing first means a byte that ReadI2C leaves unwritten ends the string there
				// when it is converted.
				text[index] = 0;
				if (ReadI2C(2u, 162, (byte)address, (byte*)(text + index), 1u) == status.STATUS_FAIL)
				{
					// failures counts bytes, not records, so one bad byte in any record makes
					// result false.
					failures = failures + 1;
				}
			}

			/// <summary>
			/// The terminator at index 32 stops the conversion after 32 characters when no read
			/// byte was zero; an earlier zero cuts the string short.
			/// </summary>
			text[32] = 0;
			BoardInfo[record] = new string(text);
		}

		result = failures == 0;
		return BoardInfo;
	}

	/// <summary>
	/// message must be a zero-terminated byte string; it is copied into a managed string and
	/// written under the event source DiagGlue.
	/// </summary>
	internal static unsafe void reportInfoLogMain(sbyte* message)
	{
		// Every test thread logs here, so each entry is written while the log semaphore is held.
		// A timeout drops the entry.
		if (WaitForSingleObject(ghLogSemaphore, 10000u) == (uint)ewait.WAIT_OBJECT_0)
		{
			EventLog.WriteEntry("DiagGlue", new string(message));
			// The release happens only on the path that acquired the semaphore; if it fails, the
			// entry has already been written and only a debug message follows.
			if (ReleaseSemaphore(ghLogSemaphore, 1, null) == 0)
			{
				Debug.Print("ReleaseSemaphore error on Logging Semaphore\n");
			}
		}
		else
		{
			Debug.Print("Thread wait timed out Getting ghLogSemaphore Semaphore\n");
		}
	}
}
