/*
 * Holds the module-wide state and helpers of a mixed managed and native program in one static
 * class. Native routines are declared without managed bodies and are called directly. Small
 * helpers from the tinyxml2 XML library, the clara command-line parser and standard string and
 * vector support get managed bodies that work on raw pointers, using fixed element sizes and
 * offset-zero casts in place of member access. Module start runs through
 * InitializeLanguageSupport, which counts each load in loadCount, stores a stage message in a
 * GCHandle slot and, on failure, undoes the count and throws a module-load exception.
 * OnDomainUnload, UninitializeDomainCallback and the Reset methods clear that state again so a
 * later load can initialize once more. A reference-counted Monitor lock guards exit-list setup,
 * and each exit list keeps its start pointer encoded with EncodePointer.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for the life of the domain.
    /// Native code may therefore hold pointers to them.
    /// </summary>
    [FixedAddressValueType]
    internal static int uninitializedFlag;

    /// <summary>
    /// End pointer of the per-domain exit list. _initatexit_app_domain sets it to the same encoded
    /// value as __onexitbegin_app_domain, so begin equal to end means no entries. Like the start,
    /// it must be decoded before it is used as an address.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw GCHandle value for the module lock, or null when none is stored. GetLockHandle rebuilds
    /// a GCHandle from it, and SetLockObject clears it before a new lock object is stored.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;

    /// <summary>
    /// Number of InitializeLock calls not yet matched by UninitializeLock. When AddLockReference
    /// creates the lock it sets this to 0 and then 1. ReleaseLockReference destroys the lock when
    /// it falls to exactly 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Capacity of the per-domain exit list, counted in 8-byte entries rather than bytes. It is 32
    /// after a successful _initatexit_app_domain, matching the 256-byte block.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Start of the per-domain exit list, stored in EncodePointer form. It has to go through
    /// DecodePointer before it can be read as an address.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Progress marker for native initialization. ResetNativeProgress puts it back to its default
    /// value.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress nativeInitProgress;

    /// <summary>
    /// Progress marker for per-process initialization. ResetPerProcessProgress sets it back to
    /// default.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress perProcessInitProgress;

    /// <summary>
    /// Nonzero once the domain has been initialized. OnDomainUnload does nothing while it is 0, and
    /// ResetDomainInitialized sets it to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int isDomainInitialized;

    /// <summary>
    /// Per-process initialization flag. ResetProcessInitialized clears it without touching
    /// loadCount or the progress markers.
    /// </summary>
    [FixedAddressValueType]
    internal static bool isProcessInitialized;

    /// <summary>
    /// Progress marker for vtable initialization. ResetVtableProgress sets it back to default.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress vtableInitProgress;

    /// <summary>
    /// Progress marker for per-domain initialization. ResetPerAppDomainProgress sets it back to
    /// default.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress perAppDomainInitProgress;

    /// <summary>
    /// DecodePointer reverses EncodePointer for the same process. A value stored encoded must be
    /// decoded before use, and a value never encoded must not be decoded.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* DecodePointer(void* _Ptr);

    /// <summary>
    /// EncodePointer returns a value that differs from the raw address and means something only to
    /// DecodePointer in the same process. _initatexit_m and _initatexit_app_domain store their
    /// exit-list starts in this form.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public unsafe static extern void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Native startup routine with no managed body. Because of PreserveSig, its uint result reaches
    /// the managed caller unchanged.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern uint mainCRTStartup();

    /// <summary>
    /// Arguments are buffer, buffer size, maximum count, format and argument list, in that order.
    /// FormatVarArgs is the wrapper that fixes the count at ulong.MaxValue.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe static extern int vsnprintf_s(sbyte* p0, ulong p1, ulong p2, sbyte* p3, sbyte* p4);

    /// <summary>
    /// Standard fread: returns the number of whole elements of size p1 read into p0. The result is
    /// below p2 at end of file or on error, and ferror tells the two apart.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern ulong fread(void* p0, ulong p1, ulong p2, _iobuf* p3);

    /// <summary>
    /// Standard isdigit. Its argument must be an unsigned char value or EOF, which is why
    /// IsNameChar passes a byte widened to int and never a negative value.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int isdigit(int p0);

    /// <summary>
    /// Standard strchr: returns a pointer to the first byte equal to p1 in the null-terminated p0,
    /// or null if there is none. Searching for 0 returns the terminator's address.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern sbyte* strchr(sbyte* p0, int p1);

    /// <summary>
    /// Standard isspace, whose answer depends on the locale. IsWhiteSpace calls it only for bytes
    /// below 128.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern int isspace(int p0);

    /// <summary>
    /// Native allocation routine with no managed body. The pointer it returns is unmanaged memory
    /// that the garbage collector does not track.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe static extern void* AllocateArray(ulong p0);

    /// <summary>
    /// Standard fopen_s, with p1 the path and p2 the mode string. On success it returns 0 and
    /// writes the opened stream through p0. On failure it returns an error code and leaves *p0
    /// null.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int fopen_s(_iobuf** p0, sbyte* p1, sbyte* p2);

    /// <summary>
    /// Standard fwrite: returns the number of whole elements written, which is below p2 only on
    /// error.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern ulong fwrite(void* p0, ulong p1, ulong p2, _iobuf* p3);

    /// <summary>
    /// Standard strncmp: compares at most p2 bytes and stops at the first difference or at a
    /// terminator. StringEqual and GetAttribute rely on a result of zero meaning equal.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern int strncmp(sbyte* p0, sbyte* p1, ulong p2);

    /// <summary>
    /// DestroyExceptionPtr forwards to this native routine, passing the address of the exception
    /// pointer object.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void __ExceptionPtrDestroy(void* p0);

    /// <summary>
    /// Overloads of delete are chosen by the type of the second argument. A ulong such as 48uL
    /// reaches this native sized form, as DeleteColumn does. A pointer reaches the managed
    /// placement form, which does nothing.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe static extern void delete(void* p0, ulong p1);

    /// <summary>
    /// Unsized native delete, which takes only the address.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void delete(void* p0);

    /// <summary>
    /// Standard fgetc: returns the next byte as 0..255, or -1 at end of file or on error. Check the
    /// int result before narrowing it to a byte, or -1 becomes indistinguishable from byte 255.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern int fgetc(_iobuf* p0);

    /// <summary>
    /// Standard isalpha, whose answer depends on the locale. IsNameStartChar calls it only after
    /// ruling out bytes of 128 and above.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int isalpha(int p0);

    /// <summary>
    /// Native routine that takes two exception data records. It has no managed body.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    /// <summary>
    /// Standard fseek: p1 is the offset and p2 the origin, where 0 is the start, 1 the current
    /// position and 2 the end. It returns 0 on success.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int fseek(_iobuf* p0, int p1, int p2);

    /// <summary>
    /// Native copy of an exception pointer. AssignExceptionPtr passes the target first and the
    /// source second.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern void __ExceptionPtrCopy(void* p0, void* p1);

    /// <summary>
    /// Standard fclose: returns 0 on success. The stream pointer must not be used after this call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern int fclose(_iobuf* p0);

    /// <summary>
    /// Native operator new taking a byte count. The managed overload with an extra address argument
    /// is the placement form and allocates nothing.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern void* @new(ulong p0);

    /// <summary>
    /// Standard UCRT accessor for the standard streams: 0 gives stdin, 1 gives stdout and 2 gives
    /// stderr.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern _iobuf* __acrt_iob_func(uint p0);

    /// <summary>
    /// Standard ferror: nonzero when the stream's error indicator is set. This is how a short fread
    /// or fwrite caused by an error is told apart from end of file.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int ferror(_iobuf* p0);

    /// <summary>
    /// Standard fputc: returns the byte written, or -1 on error.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern int fputc(int p0, _iobuf* p1);

    /// <summary>
    /// Native release routine that also takes an element count. The overload after it takes the
    /// address alone.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern void FreeArray(void* p0, ulong p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern void FreeArray(void* p0);

    /// <summary>
    /// Native counterpart that releases an exception data record.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern void __std_exception_destroy(__std_exception_data* p0);

    /// <summary>
    /// Standard ftell: returns the current position, or -1 on failure.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern int ftell(_iobuf* p0);

    /// <summary>
    /// The U1 attribute marshals the return as the native one-byte bool. Without it, the default
    /// four-byte boolean marshalling would apply to the return value.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static extern bool IosGood(std.ios_base* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static extern bool IosFail(std.ios_base* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static extern bool IosBad(std.ios_base* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern int IosFlags(std.ios_base* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern long IosWidth(std.ios_base* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern long IosWidth(std.ios_base* p0, long p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern sbyte* PrinterCStr(tinyxml2.XMLPrinter* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern void DestroyIosInit(std.ir* p0);

    /// <summary>
    /// The overload is chosen by the static type of the second argument, so a ushort value reaches
    /// the ushort form and not the uint one. Both forms return the stream pointer so writes can be
    /// chained.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern std.fq* WriteNumber(std.fq* p0, uint p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern std.fq* WriteNumber(std.fq* p0, ushort p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void OstreamOsfx(std.fq* p0);

    /// <summary>
    /// The bool parameter is marshalled as one byte to match the native signature. The pointer
    /// returned has the same type as p0.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern std.fq* ConstructOstream(std.fq* p0, std.iu* p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern void DestroyIstream(std.iv* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern void DestroyStreambuf(std.iu* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern std.iw* ConstructIos(std.iw* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern std.iu* GetRdbuf(std.iw* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern void DestroyIos(std.iw* p0);

    /// <summary>
    /// Two pointers, a one-byte bool and an int are passed straight through. The result has the
    /// same type as p0.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern std.iv* ConstructIstream(std.iv* p0, std.iu* p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern sbyte* GetNextRead(std.iu* p0);

    /// <summary>
    /// SetPointers has two arities, four arguments here and three in the next overload. The extra
    /// pointer is the only difference between them.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void SetPointers(std.iu* p0, sbyte* p1, sbyte* p2, sbyte* p3);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void SetPointers(std.iu* p0, sbyte* p1, sbyte* p2);

    /// <summary>
    /// The int offset is passed through unchanged, including negative values.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern void AdvanceRead(std.iu* p0, int p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern sbyte* GetReadEnd(std.iu* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void SetWritePointers(std.iu* p0, sbyte* p1, sbyte* p2, sbyte* p3);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void AdvanceWrite(std.iu* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern sbyte* GetReadBegin(std.iu* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern sbyte* GetWriteBegin(std.iu* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern sbyte* GetNextWrite(std.iu* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern sbyte* GetWriteEnd(std.iu* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern sbyte* GetBufferBase(std.iu* p0);

    /// <summary>
    /// Takes the storage for a stream buffer and returns a pointer of the same type.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern std.iu* ConstructStreambuf(std.iu* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern sbyte GetFill(std.iw* p0);

    /// <summary>
    /// The bool third argument is marshalled as one byte.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern void SetState(std.iw* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern std.fq* Flush(std.fq* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern void DestroyOstream(std.fq* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern sbyte Widen(std.iw* p0, sbyte p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern std.fq* GetTie(std.iw* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int PutChar(std.iu* p0, sbyte p1);

    /// <summary>
    /// Returns an int, wider than a byte, which leaves room for the -1 that Eof returns.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern int GetChar(std.iu* p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern int PeekChar(std.iu* p0);

    /// <summary>
    /// Writes one sbyte and returns the stream pointer, so calls can be chained.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern std.fq* PutToStream(std.fq* p0, sbyte p1);

    /// <summary>
    /// Takes a pointer and a long count and returns a long. The count is not checked on the managed
    /// side.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern long PutString(std.iu* p0, sbyte* p1, long p2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern int SyncBuffer(std.iu* p0);

    /// <summary>
    /// Both the bool argument and the bool result use one-byte marshalling.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static extern bool IstreamPrefix(std.iv* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    /// <summary>
    /// Writes the parsed value through p1 and returns the stream pointer, so further reads can be
    /// chained.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern std.iv* ReadUInt(std.iv* p0, uint* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern std.ir* ConstructIosInit(std.ir* p0, std.iu* p1, int p2);

    /// <summary>
    /// Standard CRT routine that invokes the invalid-parameter handler. It does not return to the
    /// caller.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    /// <summary>
    /// Native routine taking a node, a location and an event pointer. Its uint status comes back
    /// unchanged.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal unsafe static extern uint CudlTestPeerSenderResponder(_ADAPTER_NODE* p0, _NAL_DEVICE_LOCATION* p1, _CUDL_EVENT* p2);

    /// <summary>
    /// Writes a list pointer through p2. ScanBus treats a result of 0 as success and reads the list
    /// only in that case.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern uint CudlGenerateAdapterList(_CUDL_SCAN_FILTER p0, byte p1, _ADAPTER_LIST** p2);

    /// <summary>
    /// Returns a raw tick count. Elapsed seconds are the tick difference divided by
    /// _Query_perf_frequency; for example, 30,000,000 ticks at 10,000,000 ticks per second is 3
    /// seconds.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long _Query_perf_counter();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void NalDelayMilliseconds(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void GalResetCtrlBreak();

    /// <summary>
    /// Returns a _CUDL_TEST_STATUS struct by value rather than through a pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern _CUDL_TEST_STATUS CudlGetCurrentTestStatus(_ADAPTER_NODE* p0);

    /// <summary>
    /// Takes a list and a uint index, and returns a node pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern _ADAPTER_NODE* CudlGetNthAdapter(_ADAPTER_LIST* p0, uint p1);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    /// <summary>
    /// Standard memchr: searches the first p2 bytes of p0 for p1 converted to a byte. It returns
    /// the address of the match, or null.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* memchr(void* p0, int p1, ulong p2);

    /// <summary>
    /// Standard routine that throws a native C++ exception described by p1. It does not return
    /// normally.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint NalGetDeviceBrandingString(_NAL_DEVICE_LOCATION* p0, sbyte* p1, uint* p2);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern int __CxxDetectRethrow(void* p0);

    /// <summary>
    /// Native copy that wmemcpy, CopyChars and CopyBytes call with a byte count. Those callers
    /// return its result.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern void* NalMemoryCopy(void* p0, void* p1, ulong p2);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern uint NalUnregisterTimerCallback(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern byte GalWasCtrlBreakPressed();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern _NAL_DEVICE_LOCATION* CudlGetDeviceLocationStruct(_ADAPTER_NODE* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint NalInitializeOs();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern uint NalExitOs();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern sbyte* NalGetStatusCodeDescription(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void ThrowLengthError(sbyte* p0);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern std.mo* ConstructLocale(std.mo* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void ThrowOutOfRange(sbyte* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void ThrowBadAlloc();

    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static extern bool UncaughtException();

    /// <summary>
    /// Ticks per second for _Query_perf_counter. The value stays fixed while the system runs, so it
    /// can be read once and reused.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long _Query_perf_frequency();

    /// <summary>
    /// Writes into the key code structure at p0 and returns a uint status.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal unsafe static extern uint GalGetPendingKeyStroke(_GAL_KEY_CODE* p0);

    /// <summary>
    /// Takes the list that ScanBus received and returns its count. ScanBus calls it only after a
    /// successful scan.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint CudlGetNumberOfAdaptersInList(_ADAPTER_LIST* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    /// <summary>
    /// Standard memmove: copies p2 bytes and gives the correct result even when the two ranges
    /// overlap. MoveChars, MoveBytes and wmemmove rely on that.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

    /// <summary>
    /// Takes a uint first and the node second. The uint status is returned unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern uint CudlInitializeAdapter(uint p0, _ADAPTER_NODE* p1);

    /// <summary>
    /// Standard exit: runs the registered exit handlers and then ends the process. It does not
    /// return.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void exit(int p0);

    /// <summary>
    /// Takes the address of the list pointer rather than the pointer itself.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void CudlFreeAdapterList(_ADAPTER_LIST** p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern void* _getFiberPtrId();

    /// <summary>
    /// Standard _cexit: runs exit-time cleanup without ending the process.
    /// UninitializeDomainCallback calls it before resetting the native startup state.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _cexit();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    /// <summary>
    /// Standard abort: ends the process without running exit handlers.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    /// <summary>
    /// Standard routine that sets the stack security cookie. It must run before any code that
    /// checks the cookie.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void __security_init_cookie();

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// Standard terminate. It does not return.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    /// <summary>
    /// Takes a timeout and returns a one-byte bool. The four _Init_thread routines support
    /// thread-safe initialization of function-local statics.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool _Init_thread_wait(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void _Init_thread_notify();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_unlock();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_lock();

    /// <summary>
    /// Default visitor callbacks. Returning true tells the traversal to continue into children and
    /// siblings, so a visitor only overrides the node kinds it cares about.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool VisitEnter(tinyxml2.XMLVisitor* self, tinyxml2.XMLDocument* document)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool VisitExit(tinyxml2.XMLVisitor* self, tinyxml2.XMLDocument* document)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool VisitEnter(tinyxml2.XMLVisitor* self, tinyxml2.XMLElement* element, tinyxml2.XMLAttribute* firstAttribute)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool VisitExit(tinyxml2.XMLVisitor* self, tinyxml2.XMLElement* element)
    {
        return true;
    }

    /// <summary>
    /// Leaf node kinds have a single Visit callback instead of an enter and exit pair.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Visit(tinyxml2.XMLVisitor* self, tinyxml2.XMLDeclaration* declaration)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Visit(tinyxml2.XMLVisitor* self, tinyxml2.XMLText* text)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Visit(tinyxml2.XMLVisitor* self, tinyxml2.XMLComment* comment)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Visit(tinyxml2.XMLVisitor* self, tinyxml2.XMLUnknown* unknown)
    {
        return true;
    }

    /// <summary>
    /// Bytes with the high bit set are never whitespace, whatever the current locale's isspace
    /// would say. This keeps UTF-8 continuation and lead bytes out of whitespace handling.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsWhiteSpace(sbyte p)
    {
        // The byte cast makes the value 0..255 before isspace sees it. Passing a sign-extended
        // negative sbyte such as -32 would leave the range isspace accepts.
        byte result = (((uint)(byte)p >> 7) == 0 && isspace((int)(byte)p) != 0) ? ((byte)1) : ((byte)0);
        return result != 0;
    }

    /// <summary>
    /// Decides whether a byte may start a name. Any byte of 128 or above is accepted, so multi-byte
    /// UTF-8 names pass byte by byte without being decoded.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNameStartChar(byte ch)
    {
        // Testing for 128 and above first keeps high bytes away from isalpha, whose answer for
        // them would depend on the current locale.
        if (ch >= 128)
        {
            return true;
        }
        // For example, 65 'A' passes here, while 49 '1' fails and goes on to the switch.
        if (isalpha(ch) != 0)
        {
            return true;
        }
        // Besides letters, the ASCII bytes 58 ':' and 95 '_' may start a name. Every other byte is
        // rejected.
        switch (ch)
        {
        default:
            {
                // Reached for every byte except 58. For example, 95 gives true and 45 gives false.
                byte result = ((ch != 95) ? ((byte)0) : ((byte)1));
                return result != 0;
            }
        // Byte 58 leaves the switch and reaches the block below, which returns true.
        case 58:
            break;
        }
        {
            byte result = 1;
            return result != 0;
        }
    }

    /// <summary>
    /// Continuation bytes also accept ASCII digits, 46 '.' and 45 '-'. These three are not allowed
    /// as the first character.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNameChar(byte ch)
    {
        // For example, 55 '7' fails IsNameStartChar but passes isdigit, so it is accepted after
        // the first character. 32 fails every test and is rejected.
        byte result = (((IsNameStartChar(ch) || isdigit((int)ch) != 0) || ch == 46) || ch == 45) ? ((byte)1) : ((byte)0);
        return result != 0;
    }

    /// <summary>
    /// Compares at most nChar bytes. Identical pointers return true without reading memory, so null
    /// == null is equal.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool StringEqual(sbyte* p, sbyte* q, int nChar)
    {
        if (p == q)
        {
            return true;
        }
        // A negative nChar widens to a huge count: -1 becomes 2^64 - 1. The comparison then runs
        // to the first difference or terminator.
        return (byte)((strncmp(p, q, (ulong)nChar) == 0) ? 1u : 0u) != 0;
    }

    /// <summary>
    /// True for bytes 128..255, the non-ASCII bytes of a UTF-8 sequence.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsHighBitSet(sbyte p)
    {
        // For example, the byte 0xC3 arrives as sbyte -61. Cast to byte it is 195, and 195 >> 7 is
        // 1, so the result is true. 'A' is 65, and 65 >> 7 is 0.
        return (byte)((byte)p >> 7) != 0;
    }

    /// <summary>
    /// Base-node versions of the type queries always return null. Callers must check the result
    /// before use, because only the matching concrete type returns a pointer.
    /// </summary>
    internal static unsafe tinyxml2.XMLElement* ToElement(tinyxml2.XMLNode* self)
    {
        return null;
    }

    internal static unsafe tinyxml2.XMLText* ToText(tinyxml2.XMLNode* self)
    {
        return null;
    }

    internal static unsafe tinyxml2.XMLComment* ToComment(tinyxml2.XMLNode* self)
    {
        return null;
    }

    internal static unsafe tinyxml2.XMLDocument* ToDocument(tinyxml2.XMLNode* self)
    {
        return null;
    }

    internal static unsafe tinyxml2.XMLDeclaration* ToDeclaration(tinyxml2.XMLNode* self)
    {
        return null;
    }

    internal static unsafe tinyxml2.XMLUnknown* ToUnknown(tinyxml2.XMLNode* self)
    {
        return null;
    }

    /// <summary>
    /// The const forms are separate entry points that also return null.
    /// </summary>
    internal static unsafe tinyxml2.XMLElement* ToElementConst(tinyxml2.XMLNode* self)
    {
        return null;
    }

    internal static unsafe tinyxml2.XMLText* ToTextConst(tinyxml2.XMLNode* self)
    {
        return null;
    }

    internal static unsafe tinyxml2.XMLComment* ToCommentConst(tinyxml2.XMLNode* self)
    {
        return null;
    }

    internal static unsafe tinyxml2.XMLDocument* ToDocumentConst(tinyxml2.XMLNode* self)
    {
        return null;
    }

    internal static unsafe tinyxml2.XMLDeclaration* ToDeclarationConst(tinyxml2.XMLNode* self)
    {
        return null;
    }

    internal static unsafe tinyxml2.XMLUnknown* ToUnknownConst(tinyxml2.XMLNode* self)
    {
        return null;
    }

    /// <summary>
    /// The concrete type answers its own query with itself. This and the null base version let
    /// callers test a node's kind without a cast.
    /// </summary>
    internal static unsafe tinyxml2.XMLText* TextToText(tinyxml2.XMLText* self)
    {
        return self;
    }

    internal static unsafe tinyxml2.XMLText* TextToTextConst(tinyxml2.XMLText* self)
    {
        // The const form returns the same pointer; no copy is made.
        return self;
    }

    internal static unsafe tinyxml2.XMLComment* CommentToComment(tinyxml2.XMLComment* self)
    {
        return self;
    }

    internal static unsafe tinyxml2.XMLComment* CommentToCommentConst(tinyxml2.XMLComment* self)
    {
        return self;
    }

    internal static unsafe tinyxml2.XMLDeclaration* DeclarationToDeclaration(tinyxml2.XMLDeclaration* self)
    {
        return self;
    }

    internal static unsafe tinyxml2.XMLDeclaration* DeclarationToDeclarationConst(tinyxml2.XMLDeclaration* self)
    {
        return self;
    }

    internal static unsafe tinyxml2.XMLUnknown* UnknownToUnknown(tinyxml2.XMLUnknown* self)
    {
        return self;
    }

    internal static unsafe tinyxml2.XMLUnknown* UnknownToUnknownConst(tinyxml2.XMLUnknown* self)
    {
        return self;
    }

    internal static unsafe sbyte* ElementName(tinyxml2.XMLElement* self)
    {
        // An element's name is its node value, so reading the name is reading the value.
        return NodeValue((tinyxml2.XMLNode*)self);
    }

    internal static unsafe void SetElementName(tinyxml2.XMLElement* self, sbyte* str, [MarshalAs(UnmanagedType.U1)] bool staticMem)
    {
        // staticMem is forwarded unchanged, and SetNodeValue decides how the text is kept.
        SetNodeValue((tinyxml2.XMLNode*)self, str, staticMem);
    }

    internal static unsafe tinyxml2.XMLElement* ElementToElement(tinyxml2.XMLElement* self)
    {
        return self;
    }

    internal static unsafe tinyxml2.XMLElement* ElementToElementConst(tinyxml2.XMLElement* self)
    {
        return self;
    }

    /// <summary>
    /// Shared pattern for the typed queries below. A missing attribute gives XML_NO_ATTRIBUTE and
    /// leaves *value unwritten. Text that does not convert gives XML_WRONG_ATTRIBUTE_TYPE.
    /// </summary>
    internal static unsafe tinyxml2.XMLError QueryIntAttribute(tinyxml2.XMLElement* self, sbyte* name, int* value)
    {
        tinyxml2.XMLAttribute* attribute = FindAttribute(self, name);
        if (attribute == null)
        {
            return tinyxml2.XMLError.XML_NO_ATTRIBUTE;
        }
        // Conversion and its error code are left to QueryIntValue, so a found attribute yields
        // either XML_SUCCESS or XML_WRONG_ATTRIBUTE_TYPE.
        return QueryIntValue(attribute, value);
    }

    internal static unsafe tinyxml2.XMLError QueryUnsignedAttribute(tinyxml2.XMLElement* self, sbyte* name, uint* value)
    {
        tinyxml2.XMLAttribute* attribute = FindAttribute(self, name);
        if (attribute == null)
        {
            return tinyxml2.XMLError.XML_NO_ATTRIBUTE;
        }
        // Same two-step shape as QueryIntAttribute; only the value parser differs.
        return QueryUnsignedValue(attribute, value);
    }

    internal static unsafe tinyxml2.XMLError QueryInt64Attribute(tinyxml2.XMLElement* self, sbyte* name, long* value)
    {
        tinyxml2.XMLAttribute* attribute = FindAttribute(self, name);
        if (attribute == null)
        {
            return tinyxml2.XMLError.XML_NO_ATTRIBUTE;
        }
        return QueryInt64Value(attribute, value);
    }

    internal static unsafe tinyxml2.XMLError QueryBoolAttribute(tinyxml2.XMLElement* self, sbyte* name, bool* value)
    {
        tinyxml2.XMLAttribute* attribute = FindAttribute(self, name);
        if (attribute == null)
        {
            return tinyxml2.XMLError.XML_NO_ATTRIBUTE;
        }
        return QueryBoolValue(attribute, value);
    }

    internal static unsafe tinyxml2.XMLError QueryDoubleAttribute(tinyxml2.XMLElement* self, sbyte* name, double* value)
    {
        tinyxml2.XMLAttribute* attribute = FindAttribute(self, name);
        if (attribute == null)
        {
            return tinyxml2.XMLError.XML_NO_ATTRIBUTE;
        }
        return QueryDoubleValue(attribute, value);
    }

    internal static unsafe tinyxml2.XMLError QueryFloatAttribute(tinyxml2.XMLElement* self, sbyte* name, float* value)
    {
        tinyxml2.XMLAttribute* attribute = FindAttribute(self, name);
        if (attribute == null)
        {
            return tinyxml2.XMLError.XML_NO_ATTRIBUTE;
        }
        return QueryFloatValue(attribute, value);
    }

    internal static unsafe void SetAttribute(tinyxml2.XMLElement* self, sbyte* name, sbyte* value)
    {
        // FindOrCreateAttribute supplies the attribute whether or not it existed. A missing name
        // is therefore added, an existing value is replaced, and no error is returned.
        SetAttributeValue(FindOrCreateAttribute(self, name), value);
    }

    internal static unsafe tinyxml2.XMLDocument* DocumentToDocument(tinyxml2.XMLDocument* self)
    {
        return self;
    }

    internal static unsafe tinyxml2.XMLDocument* DocumentToDocumentConst(tinyxml2.XMLDocument* self)
    {
        return self;
    }

    internal static unsafe void ClearError(tinyxml2.XMLDocument* self)
    {
        // Resets the document to XML_SUCCESS. The two zeros fill SetError's remaining arguments.
        SetError(self, tinyxml2.XMLError.XML_SUCCESS, 0, 0L);
    }

    /// <summary>
    /// The document's clone and equality hooks always return null and false. A document is never
    /// cloned or matched through this path.
    /// </summary>
    internal static unsafe tinyxml2.XMLNode* ShallowClone(tinyxml2.XMLDocument* self, tinyxml2.XMLDocument* document)
    {
        return null;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ShallowEqual(tinyxml2.XMLDocument* self, tinyxml2.XMLNode* compare)
    {
        return false;
    }

    /// <summary>
    /// The handle is copied as one 8-byte word. If the handle grows past a single pointer, this
    /// copy loses the extra fields.
    /// </summary>
    [SpecialName]
    internal unsafe static tinyxml2.XMLHandle* AssignHandle(tinyxml2.XMLHandle* self, tinyxml2.XMLHandle* @ref)
    {
        *(long*)self = *(long*)@ref;
        // Returns self so assignments can be chained.
        return self;
    }

    [SpecialName]
    internal unsafe static tinyxml2.XMLConstHandle* AssignConstHandle(tinyxml2.XMLConstHandle* self, tinyxml2.XMLConstHandle* @ref)
    {
        *(long*)self = *(long*)@ref;
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool PrinterVisitEnter(tinyxml2.XMLPrinter* self, tinyxml2.XMLDocument* document)
    {
        // Returns true without printing anything for the document node, so the traversal still
        // reaches its children.
        return true;
    }

    internal static unsafe void DestroyExceptionPtr(std.exception_ptr* self)
    {
        // Destruction is entirely native; nothing is freed on the managed side.
        __ExceptionPtrDestroy(self);
    }

    [SpecialName]
    internal unsafe static std.exception_ptr* AssignExceptionPtr(std.exception_ptr* self, std.exception_ptr* _Rhs)
    {
        // The copy is done natively into self, and self is returned so assignments can be chained.
        __ExceptionPtrCopy(self, _Rhs);
        return self;
    }

    /// <summary>
    /// Placement new allocates nothing and returns the given address. The object is built in memory
    /// the caller already owns.
    /// </summary>
    internal static unsafe void* @new(ulong _Size, void* _Where)
    {
        return _Where;
    }

    /// <summary>
    /// Placement delete does nothing. The guarded constructors below call it when construction
    /// throws, so the caller keeps ownership of the storage.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// A count of ulong.MaxValue is the CRT's _TRUNCATE. Output longer than size - 1 is cut to fit
    /// and the call returns -1 instead of invoking the invalid-parameter handler. On success it
    /// returns the number of characters written, without the terminator.
    /// </summary>
    internal static unsafe int FormatVarArgs(sbyte* buffer, ulong size, sbyte* format, sbyte* va)
    {
        return vsnprintf_s(buffer, size, ulong.MaxValue, format, va);
    }

    internal static unsafe void DestroyStrPair(tinyxml2.StrPair* self)
    {
        // Destroying a pair is the same as resetting it, so whatever ResetStrPair releases is
        // released here.
        ResetStrPair(self);
    }

    internal static unsafe void DeleteChild(tinyxml2.XMLNode* self, tinyxml2.XMLNode* node)
    {
        // Unlinking comes before deleting, so the parent no longer refers to the node by the time
        // DeleteNode runs.
        UnlinkChild(self, node);
        DeleteNode(node);
    }

    /// <summary>
    /// The conversion result only decides success or XML_WRONG_ATTRIBUTE_TYPE. No other error code
    /// is produced here.
    /// </summary>
    internal static unsafe tinyxml2.XMLError QueryIntValue(tinyxml2.XMLAttribute* self, int* value)
    {
        // AttributeValue supplies the raw text and ToInt decides whether it converts. A false
        // result maps to XML_WRONG_ATTRIBUTE_TYPE.
        return (!ToInt(AttributeValue(self), value)) ? tinyxml2.XMLError.XML_WRONG_ATTRIBUTE_TYPE : tinyxml2.XMLError.XML_SUCCESS;
    }

    internal static unsafe tinyxml2.XMLError QueryUnsignedValue(tinyxml2.XMLAttribute* self, uint* value)
    {
        return (!ToUnsigned(AttributeValue(self), value)) ? tinyxml2.XMLError.XML_WRONG_ATTRIBUTE_TYPE : tinyxml2.XMLError.XML_SUCCESS;
    }

    internal static unsafe tinyxml2.XMLError QueryInt64Value(tinyxml2.XMLAttribute* self, long* value)
    {
        return (!ToInt64(AttributeValue(self), value)) ? tinyxml2.XMLError.XML_WRONG_ATTRIBUTE_TYPE : tinyxml2.XMLError.XML_SUCCESS;
    }

    internal static unsafe tinyxml2.XMLError QueryBoolValue(tinyxml2.XMLAttribute* self, bool* value)
    {
        // ToBool decides whether the text converts. The mapping to error codes is the same as for
        // the numeric queries.
        return (!ToBool(AttributeValue(self), value)) ? tinyxml2.XMLError.XML_WRONG_ATTRIBUTE_TYPE : tinyxml2.XMLError.XML_SUCCESS;
    }

    internal static unsafe tinyxml2.XMLError QueryFloatValue(tinyxml2.XMLAttribute* self, float* value)
    {
        return (!ToFloat(AttributeValue(self), value)) ? tinyxml2.XMLError.XML_WRONG_ATTRIBUTE_TYPE : tinyxml2.XMLError.XML_SUCCESS;
    }

    internal static unsafe tinyxml2.XMLError QueryDoubleValue(tinyxml2.XMLAttribute* self, double* value)
    {
        return (!ToDouble(AttributeValue(self), value)) ? tinyxml2.XMLError.XML_WRONG_ATTRIBUTE_TYPE : tinyxml2.XMLError.XML_SUCCESS;
    }

    /// <summary>
    /// Returns the attribute's text. It returns null when the attribute is missing, or when value
    /// is given and the text does not match it.
    /// </summary>
    internal static unsafe sbyte* GetAttribute(tinyxml2.XMLElement* self, sbyte* name, sbyte* value)
    {
        tinyxml2.XMLAttribute* attribute = FindAttribute(self, name);
        if (attribute == null)
        {
            return null;
        }
        // A null value means "any value". The attribute text is returned as it is.
        if (value != null)
        {
            sbyte* text = AttributeValue(attribute);
            // The match is exact and whole-string: int.MaxValue as the limit means both strings
            // are compared up to their terminators. Pointer equality skips the compare.
            if (text != value && strncmp(text, value, 2147483647uL) != 0)
            {
                return null;
            }
        }
        // The text is fetched again here; both reads return the attribute's current text.
        return AttributeValue(attribute);
    }

    /// <summary>
    /// Every value is accepted; no input is rejected here.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSupported(uint value)
    {
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool PrinterVisit(tinyxml2.XMLPrinter* self, tinyxml2.XMLComment* comment)
    {
        // A comment's text is its node value. Returning true keeps the traversal going.
        PushComment(self, NodeValue((tinyxml2.XMLNode*)comment));
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool PrinterVisit(tinyxml2.XMLPrinter* self, tinyxml2.XMLDeclaration* declaration)
    {
        // A declaration's text is likewise taken from its node value.
        PushDeclaration(self, NodeValue((tinyxml2.XMLNode*)declaration));
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool PrinterVisit(tinyxml2.XMLPrinter* self, tinyxml2.XMLUnknown* unknown)
    {
        // Unknown nodes are printed from their node value in the same way.
        PushUnknown(self, NodeValue((tinyxml2.XMLNode*)unknown));
        return true;
    }

    /// <summary>
    /// Fixed per-pool item sizes in bytes. They must match the layout of the item kind each pool
    /// holds.
    /// </summary>
    internal unsafe static int ItemSize(tinyxml2.aw* self)
    {
        return 104;
    }

    internal unsafe static int ItemSize(tinyxml2.ax* self)
    {
        return 112;
    }

    internal unsafe static int ItemSize(tinyxml2.ay* self)
    {
        return 80;
    }

    internal unsafe static int ItemSize(tinyxml2.az* self)
    {
        return 120;
    }

    /// <summary>
    /// Slots are 8-byte node pointers. Example: i = 3 gives base + 24. No bounds check is made; i
    /// must be below the slot count.
    /// </summary>
    internal unsafe static tinyxml2.XMLNode** GetItemPointer(tinyxml2.ba* self, int i)
    {
        return (tinyxml2.XMLNode**)(i * 8L + *(long*)self);
    }

    /// <summary>
    /// Has an empty body; calling it has no effect. TermNoOp below is the same.
    /// </summary>
    internal static void InitNoOp()
    {
    }

    internal static void TermNoOp()
    {
    }

    /// <summary>
    /// The count is in 16-bit chars, so the byte count is doubled: _N = 5 copies 10 bytes. wmemmove
    /// tolerates overlapping ranges through memmove; wmemcpy gives no such guarantee here.
    /// </summary>
    internal unsafe static char* wmemcpy(char* _S1, char* _S2, ulong _N)
    {
        return (char*)NalMemoryCopy(_S1, _S2, _N * 2);
    }

    internal unsafe static char* wmemmove(char* _S1, char* _S2, ulong _N)
    {
        // Overlap-safe counterpart of wmemcpy. For example, _N = 3 moves 6 bytes through memmove.
        return (char*)memmove(_S1, _S2, _N * 2);
    }

    /// <summary>
    /// A zero count skips the call and returns the destination unchanged, so null pointers are
    /// allowed when _Count is 0.
    /// </summary>
    internal unsafe static char* CopyChars(char* _First1, char* _First2, ulong _Count)
    {
        // For example, _Count = 4 copies 8 bytes, while _Count = 0 returns _First1 without
        // touching either pointer.
        if (_Count != 0L)
        {
            return (char*)NalMemoryCopy(_First1, _First2, _Count * 2);
        }
        return _First1;
    }

    /// <summary>
    /// Same zero-count rule as CopyChars. memmove keeps this correct when source and destination
    /// overlap.
    /// </summary>
    internal unsafe static char* MoveChars(char* _First1, char* _First2, ulong _Count)
    {
        if (_Count != 0L)
        {
            // For example, _Count = 3 moves 6 bytes, even when the source and destination ranges
            // overlap.
            return (char*)memmove(_First1, _First2, _Count * 2);
        }
        return _First1;
    }

    /// <summary>
    /// Copies one 16-bit character.
    /// </summary>
    internal unsafe static void AssignChar(char* _Left, char* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Byte version of CopyChars: the count is bytes, and zero skips the copy.
    /// </summary>
    internal unsafe static sbyte* CopyBytes(sbyte* _First1, sbyte* _First2, ulong _Count)
    {
        if (_Count != 0L)
        {
            // For example, _Count = 5 copies exactly 5 bytes; the count is not doubled as it is in
            // CopyChars.
            return (sbyte*)NalMemoryCopy(_First1, _First2, _Count);
        }
        return _First1;
    }

    internal unsafe static sbyte* MoveBytes(sbyte* _First1, sbyte* _First2, ulong _Count)
    {
        // A zero count skips the call. Any other count moves that many bytes through memmove, so
        // the ranges may overlap.
        if (_Count != 0L)
        {
            return (sbyte*)memmove(_First1, _First2, _Count);
        }
        return _First1;
    }

    internal unsafe static void AssignByte(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool CharsEqual(sbyte* _Left, sbyte* _Right)
    {
        // Compares the two bytes as signed values. Equal bit patterns compare equal whether read
        // as signed or unsigned.
        return (byte)((*_Left == *_Right) ? 1u : 0u) != 0;
    }

    /// <summary>
    /// Keeps only the low 8 bits. Example: 0x141 gives 0x41, and -1 gives -1 as an sbyte.
    /// </summary>
    internal unsafe static sbyte ToCharType(int* _Meta)
    {
        return (sbyte)(*_Meta);
    }

    /// <summary>
    /// Goes through byte so characters 0x80..0xFF come out as 128..255. No real character can equal
    /// Eof's -1.
    /// </summary>
    internal unsafe static int ToIntType(sbyte* _Ch)
    {
        return (byte)(*_Ch);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IntTypesEqual(int* _Left, int* _Right)
    {
        // Compares two int-typed values, so the -1 from Eof equals only another -1.
        return (byte)((*_Left == *_Right) ? 1u : 0u) != 0;
    }

    /// <summary>
    /// Maps the end marker -1 to 0 and passes any other value through. The result is therefore
    /// never mistaken for end of stream.
    /// </summary>
    internal unsafe static int NotEof(int* _Meta)
    {
        int num = *_Meta;
        int result;
        // For example, -1 becomes 0 and 65 stays 65. A byte widened by ToIntType is never -1, so
        // it always passes through unchanged.
        if (num == -1)
        {
            result = 0;
        }
        else
        {
            result = num;
        }
        return result;
    }

    /// <summary>
    /// End-of-stream marker. ToIntType never produces it, which is what makes the test unambiguous.
    /// </summary>
    internal static int Eof()
    {
        return -1;
    }

    /// <summary>
    /// This and the next two hooks have empty bodies; calling them changes nothing.
    /// </summary>
    internal unsafe static void OrphanAll(std._Container_base0* self)
    {
    }

    internal unsafe static void SwapProxy(std._Container_base0* self, std._Container_base0* other)
    {
    }

    internal unsafe static void AdoptIterator(std._Iterator_base0* self, void* parent)
    {
    }

    /// <summary>
    /// Assignment does not copy other's first word. The target's first word is cleared, so the
    /// target never shares other's proxy.
    /// </summary>
    [SpecialName]
    internal unsafe static std._Container_base12* AssignContainerBase(std._Container_base12* self, std._Container_base12* other)
    {
        *(long*)self = 0L;
        return self;
    }

    /// <summary>
    /// A null parent leaves self as it was, rather than clearing it.
    /// </summary>
    internal unsafe static void AdoptParent(std._Iterator_base12* self, std._Container_base12* _Parent)
    {
        if (_Parent != null)
        {
            *(long*)self = *(long*)_Parent;
        }
    }

    /// <summary>
    /// Nothing is copied from other; self is returned as it was.
    /// </summary>
    [SpecialName]
    internal unsafe static std.fd* AssignFd(std.fd* self, std.fd* other)
    {
        return self;
    }

    /// <summary>
    /// Writing through int keeps all 32 bits: 0xFFFFFFFF is stored as -1 and reads back as
    /// 0xFFFFFFFF.
    /// </summary>
    internal unsafe static void SetCounter(uint* _Counter, uint _Value)
    {
        *(int*)_Counter = (int)_Value;
    }

    internal unsafe static clara.TextFlow.Column.iterator* ColumnBegin(clara.TextFlow.Column* self, clara.TextFlow.Column.iterator* result)
    {
        // The iterator is built in storage the caller supplies, and that same pointer is returned.
        ConstructColumnIterator(result, self);
        return result;
    }

    internal unsafe static void DestroyColumn(clara.TextFlow.Column* self)
    {
        // The cast treats the start of the column as its string vector. Tidying that vector is the
        // whole of the column's teardown.
        TidyStringVector((std.ha*)self);
    }

    internal unsafe static clara.TextFlow.Columns* AddColumn(clara.TextFlow.Columns* self, clara.TextFlow.Column* col)
    {
        // The Columns object is treated as its column vector at offset zero. Self is returned so
        // more columns can be added in a chain.
        PushBackColumn((std.gy*)self, col);
        return self;
    }

    [SpecialName]
    internal unsafe static clara.TextFlow.Columns* AssignColumns(clara.TextFlow.Columns* self, clara.TextFlow.Columns* other)
    {
        // Assignment is delegated to the vectors at offset zero of both objects.
        AssignColumnVector((std.gy*)self, (std.gy*)other);
        return self;
    }

    internal unsafe static void DestroyColumns(clara.TextFlow.Columns* self)
    {
        TidyColumnVector((std.gy*)self);
    }

    internal unsafe static clara.TextFlow.Columns* MoveAssignColumns(clara.TextFlow.Columns* self, clara.TextFlow.Columns* other)
    {
        // Move assignment also works on the underlying vectors. Other is left in whatever state
        // MoveAssignColumnVector leaves it.
        MoveAssignColumnVector((std.gy*)self, (std.gy*)other);
        return self;
    }

    /// <summary>
    /// No custom deleter is attached, so lookups for one always return null.
    /// </summary>
    internal unsafe static void* GetDeleter(std._Ref_count_base* self, type_info* typeInfo)
    {
        return null;
    }

    /// <summary>
    /// Has an empty body; neither argument is touched.
    /// </summary>
    internal unsafe static void ReleaseNothing(void* first, void* second)
    {
    }

    /// <summary>
    /// Both 45 '-' and 47 '/' mark an option token. Any other first byte makes it a positional
    /// argument.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsOptionPrefix(sbyte ch)
    {
        // For example, "-v" and "/v" are options, while "v" and "+v" are not.
        if (ch != 45 && ch != 47)
        {
            return false;
        }
        return true;
    }

    internal unsafe static void DestroyResultBase(clara.detail.ResultBase* self)
    {
    }

    /// <summary>
    /// The parse type is the first int of the state. The enum values must stay in step with
    /// whatever writes that field.
    /// </summary>
    internal unsafe static clara.detail.ParseResultType GetParseType(clara.detail.ParseState* self)
    {
        return (clara.detail.ParseResultType)(*(int*)self);
    }

    /// <summary>
    /// A plain bound reference is neither a container nor a flag. Only the flag base type answers
    /// true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsContainerRef(clara.detail.BoundRef* self)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsFlagRef(clara.detail.BoundRef* self)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsFlagRefBase(clara.detail.BoundFlagRefBase* self)
    {
        return true;
    }

    internal unsafe static void DestroyBoundFlagRef(clara.detail.BoundFlagRef* self)
    {
    }

    internal unsafe static void DestroyBoundFlagRefBase(clara.detail.BoundFlagRefBase* self)
    {
    }

    internal unsafe static void DestroyBoundRef(clara.detail.BoundRef* self)
    {
    }

    /// <summary>
    /// Each parser of this kind takes exactly one value.
    /// </summary>
    internal unsafe static ulong CardinalityOf(clara.detail.ParserBase* self)
    {
        return 1uL;
    }

    internal unsafe static void DestroyFv(clara.detail.fv* self)
    {
    }

    internal unsafe static void DestroyFw(clara.detail.fw* self)
    {
    }

    internal unsafe static void DestroyParserBase(clara.detail.ParserBase* self)
    {
    }

    internal unsafe static void DestroyFz(clara.detail.fz* self)
    {
    }

    /// <summary>
    /// Writes the parser's text and returns os for chaining.
    /// </summary>
    internal unsafe static std.fq* WriteParser(std.fq* os, clara.detail.Parser* parser)
    {
        // The parser writes itself to os, and the same stream pointer comes back so output can
        // continue.
        WriteToStream(parser, os);
        return os;
    }

    internal unsafe static void DestroySpacer(clara.TextFlow.Spacer* self)
    {
        // A spacer is torn down the same way as a column, by tidying the string vector at its
        // start.
        TidyStringVector((std.ha*)self);
    }

    /// <summary>
    /// Returns the number of adapters found. It returns 0 both when the scan call fails and when it
    /// finds nothing, so callers cannot tell the two apart from the count.
    /// </summary>
    internal unsafe static uint ScanBus(_ADAPTER_LIST** AdapterList)
    {
        // Starts at 0, which is also the result on failure.
        var result = 0;
        // The filter value 3 and flag 0 select which devices the scan lists. The list is written
        // through AdapterList on success.
        if (CudlGenerateAdapterList(
                (_CUDL_SCAN_FILTER)3,
                0,
                AdapterList) == 0)
        {
            // *AdapterList is read only after the scan reported 0. On any other status the list
            // pointer is never dereferenced.
            result = (int)CudlGetNumberOfAdaptersInList(
                *AdapterList);
        }

        // The (int) and (uint) casts keep all 32 bits, so any count returned for the list comes
        // back unchanged.
        return (uint)result;
    }

    internal unsafe static void DestroyArg(clara.detail.Arg* self)
    {
        eco((clara.detail.gc*)self);
    }

    internal unsafe static void DestroyGd(std.gd* self)
    {
    }

    internal unsafe static void DestroyGe(clara.detail.ge* self)
    {
    }

    internal unsafe static void DestroyGf(std.gf* self)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ArgIteratorNotEqual(std.dg* self, std.dg* _Right)
    {
        // Each iterator is a single pointer word, so two iterators differ exactly when their
        // element addresses differ.
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) == 0;
    }

    /// <summary>
    /// Each Arg element is 96 bytes. This step, DeallocateArgs, AllocateArgs and ArgMaxSize all use
    /// the same size and must change together.
    /// </summary>
    internal unsafe static std.dg* ArgIteratorNext(std.dg* self)
    {
        *(long*)self += 96L;
        return self;
    }

    internal unsafe static clara.detail.Arg* ArgIteratorGet(std.dg* self)
    {
        // The iterator holds the element address directly, so dereferencing it is a plain read of
        // that word.
        return (clara.detail.Arg*)*(long*)self;
    }

    /// <summary>
    /// The vector's first word is its begin pointer, so copying it gives an iterator at the first
    /// element.
    /// </summary>
    internal unsafe static std.dg* ArgVectorBegin(std.gg* self, std.dg* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    internal unsafe static void DestroyArgVector(std.gg* self)
    {
        // Releasing the elements and their storage is left to TidyArgVector.
        TidyArgVector(self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool OptIteratorNotEqual(std.df* self, std.df* _Right)
    {
        // Same one-word comparison as the Arg iterators: Opt iterators at the same address are
        // equal.
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) == 0;
    }

    /// <summary>
    /// Opt elements are 120 bytes; this matches AllocateOpts, DeallocateOpts and OptMaxSize.
    /// </summary>
    internal unsafe static std.df* OptIteratorNext(std.df* self)
    {
        *(long*)self += 120L;
        return self;
    }

    internal unsafe static clara.detail.Opt* OptIteratorGet(std.df* self)
    {
        return (clara.detail.Opt*)*(long*)self;
    }

    /// <summary>
    /// Copies the vector's first word, which is the address of its first 120-byte Opt.
    /// </summary>
    internal unsafe static std.df* OptVectorBegin(std.gi* self, std.df* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    internal unsafe static void DestroyOptVector(std.gi* self)
    {
        // Teardown of the Opt elements and their block is left to TidyOptVector.
        TidyOptVector(self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HelpConstIteratorNotEqual(std.di* self, std.di* _Right)
    {
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) == 0;
    }

    /// <summary>
    /// Help-column elements are 64 bytes; this matches the help allocators, HelpIteratorDistance
    /// and HelpMaxSize.
    /// </summary>
    internal unsafe static std.dh* HelpIteratorNext(std.dh* self)
    {
        *(long*)self += 64L;
        return self;
    }

    internal unsafe static clara.detail.HelpColumns* HelpIteratorGet(std.dh* self)
    {
        return (clara.detail.HelpColumns*)*(long*)self;
    }

    /// <summary>
    /// The begin iterator is the first word of the help vector. Stepping it then moves in 64-byte
    /// strides.
    /// </summary>
    internal unsafe static std.dh* HelpVectorBegin(std.fx* self, std.dh* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    internal unsafe static void DestroyHelpVector(std.fx* self)
    {
        TidyHelpVector(self);
    }

    /// <summary>
    /// Returns self unchanged; nothing is copied.
    /// </summary>
    internal unsafe static std.gl* CopyHelpAllocator(std.gl* self)
    {
        return self;
    }

    /// <summary>
    /// An empty holder has zero in its first word. GetBoundValue on such a holder returns null.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasBoundValue(std.gp* self)
    {
        byte result = ((*(long*)self != 0L) ? ((byte)1) : ((byte)0));
        return result != 0;
    }

    internal unsafe static clara.detail.BoundValueRefBase* GetBoundValue(std.gp* self)
    {
        return (clara.detail.BoundValueRefBase*)*(long*)self;
    }

    internal unsafe static std.fe* GetStringPointer(std.gq* self)
    {
        // Reads the pointer stored in the first word; a stored null comes back as null.
        return (std.fe*)*(long*)self;
    }

    internal unsafe static clara.detail.BoundRef* GetBoundRef(std.gm* self)
    {
        return (clara.detail.BoundRef*)*(long*)self;
    }

    internal unsafe static clara.detail.BoundRef* GetBoundRefConst(std.gm* self)
    {
        return (clara.detail.BoundRef*)*(long*)self;
    }

    /// <summary>
    /// Token iterators start at the vector's first word, and TokenIteratorGet later reads that same
    /// word back.
    /// </summary>
    internal unsafe static std.gw* TokenVectorBegin(std.gv* self, std.gw* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    internal unsafe static void DestroyTokenVector(std.gv* self)
    {
        TidyTokenVector(self);
    }

    /// <summary>
    /// Position to address with no bounds check: _Pos = 2 gives base + 96. Callers must keep _Pos
    /// below the element count.
    /// </summary>
    internal unsafe static clara.TextFlow.Column.iterator* IteratorAt(std.gx* self, ulong _Pos)
    {
        return (clara.TextFlow.Column.iterator*)((long)(_Pos * 48) + *(long*)self);
    }

    internal unsafe static clara.TextFlow.Column.iterator* IteratorAtConst(std.gx* self, ulong _Pos)
    {
        // Same 48-byte arithmetic as IteratorAt, and likewise without a range check.
        return (clara.TextFlow.Column.iterator*)((long)(_Pos * 48) + *(long*)self);
    }

    internal unsafe static void DestroyIteratorVector(std.gx* self)
    {
        TidyIteratorVector(self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ColumnIteratorNotEqual(std.ds* self, std.ds* _Right)
    {
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) == 0;
    }

    /// <summary>
    /// Column elements are 48 bytes, the same step used by ColumnAt, IteratorAt and the column
    /// allocators.
    /// </summary>
    internal unsafe static std.ds* ColumnIteratorNext(std.ds* self)
    {
        *(long*)self += 48L;
        return self;
    }

    internal unsafe static clara.TextFlow.Column* ColumnIteratorGet(std.ds* self)
    {
        return (clara.TextFlow.Column*)*(long*)self;
    }

    /// <summary>
    /// Same 48-byte stride as IteratorAt: _Pos = 4 gives base + 192.
    /// </summary>
    internal unsafe static clara.TextFlow.Column* ColumnAt(std.gy* self, ulong _Pos)
    {
        return (clara.TextFlow.Column*)((long)(_Pos * 48) + *(long*)self);
    }

    internal unsafe static std.ds* ColumnVectorBegin(std.gy* self, std.ds* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    internal unsafe static void DestroyColumnVector(std.gy* self)
    {
        // Same teardown that DestroyColumns performs on this vector type.
        TidyColumnVector(self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool StringIteratorNotEqual(std.cy* self, std.cy* _Right)
    {
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) == 0;
    }

    /// <summary>
    /// String elements are 32 bytes, matching StringAt, the string allocators and StringMaxSize.
    /// </summary>
    internal unsafe static std.cy* StringIteratorNext(std.cy* self)
    {
        *(long*)self += 32L;
        return self;
    }

    internal unsafe static std.fe* StringIteratorGet(std.cy* self)
    {
        return (std.fe*)*(long*)self;
    }

    internal unsafe static std.fe* StringIteratorGetConst(std.cy* self)
    {
        return (std.fe*)*(long*)self;
    }

    /// <summary>
    /// 32-byte stride: _Pos = 3 gives base + 96. No range check.
    /// </summary>
    internal unsafe static std.fe* StringAt(std.ha* self, ulong _Pos)
    {
        return (std.fe*)((long)(_Pos * 32) + *(long*)self);
    }

    /// <summary>
    /// Begin is the vector's first word, and StringIteratorNext then steps 32 bytes per string.
    /// </summary>
    internal unsafe static std.cy* StringVectorBegin(std.ha* self, std.cy* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    internal unsafe static void DestroyStringVector(std.ha* self)
    {
        // Tidying is the whole of destroying a string vector here. DestroyColumn and DestroySpacer
        // call the same routine.
        TidyStringVector(self);
    }

    internal unsafe static int DurationCount(std.chrono.hq* self)
    {
        // Reads the count as a 32-bit int from the start of the object.
        return *(int*)self;
    }

    /// <summary>
    /// Clears the whole 8-byte count, so the duration reads as zero afterwards.
    /// </summary>
    internal unsafe static std.chrono.fn* ResetDuration(std.chrono.fn* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal unsafe static void DestroyStringBuffer(std.gf._Bxty* self)
    {
    }

    [SpecialName]
    internal unsafe static std.hz* CopyCharAllocator(std.hz* self, std.hz* _Right)
    {
        // Returns self unchanged and ignores _Right.
        return self;
    }

    internal unsafe static std.fe* AssignString(std.fe* self, std.fe* _Right)
    {
        // Offset 0 with count ulong.MaxValue asks Assign for the whole of _Right.
        return Assign(self, _Right, 0uL, ulong.MaxValue);
    }

    internal unsafe static std.fe* AppendString(std.fe* self, std.fe* _Right)
    {
        // The same whole-string request, passed to Append instead.
        return Append(self, _Right, 0uL, ulong.MaxValue);
    }

    /// <summary>
    /// Self-assignment is skipped, so a string is never copied onto itself while its buffer is
    /// being rewritten.
    /// </summary>
    internal unsafe static std.fe* CopyAssignString(std.fe* self, std.fe* _Right)
    {
        if (self != _Right)
        {
            Assign(self, _Right, 0uL, ulong.MaxValue);
        }
        return self;
    }

    /// <summary>
    /// A move onto itself leaves the string untouched. Otherwise self is reset before taking over
    /// _Right's contents.
    /// </summary>
    internal unsafe static std.fe* MoveAssignString(std.fe* self, std.fe* _Right)
    {
        if (self != _Right)
        {
            // Tidy runs before AssignRvalue, so self holds nothing of its own when _Right's
            // contents arrive.
            Tidy(self, true, 0uL);
            AssignRvalue(self, _Right);
        }
        return self;
    }

    internal unsafe static void DestroyWideString(std.ja* self)
    {
    }

    internal unsafe static void DestroyNarrowString(std.gb* self)
    {
    }

    internal unsafe static void DestroyWideStringPair(std.jd* self)
    {
    }

    internal unsafe static void DestroyWideStringData(std.jg* self)
    {
    }

    internal unsafe static std.fe* ForwardString(std.fe* _Val)
    {
        return _Val;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ArgIteratorEqual(std.dg* self, std.dg* _Right)
    {
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) != 0;
    }

    /// <summary>
    /// _Pvector is ignored; only the element address is stored.
    /// </summary>
    internal unsafe static std.dg* ArgIteratorInit(std.dg* self, clara.detail.Arg* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    /// <summary>
    /// The pair's first member lies at offset zero, so a cast gives its address.
    /// </summary>
    internal unsafe static clara.detail.Arg** ArgFirst(std.ji* self)
    {
        return (clara.detail.Arg**)self;
    }

    internal unsafe static clara.detail.Arg** ArgFirstConst(std.ji* self)
    {
        return (clara.detail.Arg**)self;
    }

    internal unsafe static std.jj* ArgPairBase(std.ji* self)
    {
        return (std.jj*)self;
    }

    internal unsafe static std.jj* ArgPairBaseConst(std.ji* self)
    {
        return (std.jj*)self;
    }

    internal unsafe static std.jk* ArgAllocator(std.ji* self)
    {
        return (std.jk*)self;
    }

    /// <summary>
    /// Has an empty body; the range is not examined.
    /// </summary>
    internal unsafe static void OrphanArgRange(std.gg* self, clara.detail.Arg* first, clara.detail.Arg* last)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool OptIteratorEqual(std.df* self, std.df* _Right)
    {
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) != 0;
    }

    internal unsafe static std.df* OptIteratorInit(std.df* self, clara.detail.Opt* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal unsafe static clara.detail.Opt** OptFirst(std.jm* self)
    {
        // Offset-zero cast, as in ArgFirst.
        return (clara.detail.Opt**)self;
    }

    internal unsafe static clara.detail.Opt** OptFirstConst(std.jm* self)
    {
        return (clara.detail.Opt**)self;
    }

    internal unsafe static std.jn* OptPairBase(std.jm* self)
    {
        return (std.jn*)self;
    }

    internal unsafe static std.jn* OptPairBaseConst(std.jm* self)
    {
        return (std.jn*)self;
    }

    internal unsafe static std.jo* OptAllocator(std.jm* self)
    {
        return (std.jo*)self;
    }

    internal unsafe static void OrphanOptRange(std.gi* self, clara.detail.Opt* first, clara.detail.Opt* last)
    {
    }

    internal unsafe static clara.detail.HelpColumns* HelpPointerGet(std.dd* self)
    {
        // Reads the stored help element address from the first word.
        return (clara.detail.HelpColumns*)*(long*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HelpIteratorEqual(std.di* self, std.di* _Right)
    {
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) != 0;
    }

    /// <summary>
    /// The const form steps the same 64 bytes as HelpIteratorNext.
    /// </summary>
    internal unsafe static std.di* HelpConstIteratorNext(std.di* self)
    {
        *(long*)self += 64L;
        return self;
    }

    internal unsafe static clara.detail.HelpColumns* HelpConstIteratorGet(std.di* self)
    {
        return (clara.detail.HelpColumns*)*(long*)self;
    }

    internal unsafe static std.dh* HelpIteratorInit(std.dh* self, clara.detail.HelpColumns* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal unsafe static clara.detail.HelpColumns** HelpFirst(std.jq* self)
    {
        return (clara.detail.HelpColumns**)self;
    }

    internal unsafe static std.jr* HelpPairBase(std.jq* self)
    {
        return (std.jr*)self;
    }

    internal unsafe static std.js* HelpAllocator(std.jq* self)
    {
        return (std.js*)self;
    }

    internal unsafe static clara.detail.BoundValueRefBase* GetBoundValueRef(std.jw* self)
    {
        return (clara.detail.BoundValueRefBase*)*(long*)self;
    }

    internal unsafe static std.fe* GetStringRef(std.jx* self)
    {
        return (std.fe*)*(long*)self;
    }

    internal unsafe static clara.detail.BoundRef* GetBoundRefPtr(std.jy* self)
    {
        return (clara.detail.BoundRef*)*(long*)self;
    }

    internal unsafe static clara.detail.Token* TokenIteratorGet(std.cz* self)
    {
        // The word read is the address of a 40-byte Token, as stored by TokenIteratorInit.
        return (clara.detail.Token*)*(long*)self;
    }

    /// <summary>
    /// _Pvector is ignored; only _Parg is stored.
    /// </summary>
    internal unsafe static std.gw* TokenIteratorInit(std.gw* self, clara.detail.Token* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    /// <summary>
    /// Returns result untouched; self adds nothing to it.
    /// </summary>
    internal unsafe static std.jz* TokenAllocatorSelect(std.jz* self, std.jz* result, std._Nil tag)
    {
        return result;
    }

    internal unsafe static clara.detail.Token** TokenFirst(std.kb* self)
    {
        return (clara.detail.Token**)self;
    }

    internal unsafe static clara.detail.Token** TokenFirstConst(std.kb* self)
    {
        return (clara.detail.Token**)self;
    }

    internal unsafe static std.kc* TokenPairBase(std.kb* self)
    {
        return (std.kc*)self;
    }

    internal unsafe static std.jz* TokenAllocator(std.kb* self)
    {
        return (std.jz*)self;
    }

    internal unsafe static std.jz* TokenAllocatorConst(std.kb* self)
    {
        return (std.jz*)self;
    }

    internal unsafe static void OrphanTokenRange(std.gv* self, clara.detail.Token* first, clara.detail.Token* last)
    {
    }

    internal unsafe static std.cz* TokenVectorBegin(std.gv* self, std.cz* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    internal unsafe static std.kd* IteratorAllocatorSelect(std.kd* self, std.kd* result, std._Nil tag)
    {
        return result;
    }

    internal unsafe static clara.TextFlow.Column.iterator** IteratorFirst(std.kf* self)
    {
        // Offset-zero cast: the first member of the pair is its iterator pointer.
        return (clara.TextFlow.Column.iterator**)self;
    }

    internal unsafe static clara.TextFlow.Column.iterator** IteratorFirstConst(std.kf* self)
    {
        return (clara.TextFlow.Column.iterator**)self;
    }

    internal unsafe static std.kd* IteratorAllocator(std.kf* self)
    {
        return (std.kd*)self;
    }

    internal unsafe static std.kd* IteratorAllocatorConst(std.kf* self)
    {
        return (std.kd*)self;
    }

    internal unsafe static void OrphanIteratorRange(std.gx* self, clara.TextFlow.Column.iterator* first, clara.TextFlow.Column.iterator* last)
    {
    }

    /// <summary>
    /// Largest element count whose byte size fits in 64 bits: floor((2^64 - 1) / 48) =
    /// 384307168202282325. The other MaxSize and Limit values follow the same rule for their
    /// element sizes.
    /// </summary>
    internal unsafe static ulong IteratorMaxSize(std.gx* self)
    {
        return 384307168202282325L;
    }

    /// <summary>
    /// Copies the first word of the iterator vector, which is the address of its first 48-byte
    /// element.
    /// </summary>
    internal unsafe static std.dr* IteratorVectorBegin(std.gx* self, std.dr* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ColumnIteratorEqual(std.ds* self, std.ds* _Right)
    {
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) != 0;
    }

    internal unsafe static std.ds* ColumnIteratorInit(std.ds* self, clara.TextFlow.Column* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    /// <summary>
    /// Returns result untouched.
    /// </summary>
    internal unsafe static std.kg* ColumnAllocatorSelect(std.kg* self, std.kg* result, std._Nil tag)
    {
        return result;
    }

    internal unsafe static clara.TextFlow.Column** ColumnFirst(std.ki* self)
    {
        return (clara.TextFlow.Column**)self;
    }

    internal unsafe static clara.TextFlow.Column** ColumnFirstConst(std.ki* self)
    {
        return (clara.TextFlow.Column**)self;
    }

    internal unsafe static std.kj* ColumnPairBase(std.ki* self)
    {
        return (std.kj*)self;
    }

    internal unsafe static std.kg* ColumnAllocator(std.ki* self)
    {
        return (std.kg*)self;
    }

    internal unsafe static std.kg* ColumnAllocatorConst(std.ki* self)
    {
        return (std.kg*)self;
    }

    internal unsafe static void OrphanColumnRange(std.gy* self, clara.TextFlow.Column* first, clara.TextFlow.Column* last)
    {
    }

    internal unsafe static void CompatibleStringIterators(std.cy* self, std.cy* other)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool StringIteratorEqual(std.cy* self, std.cy* _Right)
    {
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) != 0;
    }

    internal unsafe static std.cy* StringIteratorInit(std.cy* self, std.fe* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal unsafe static std.fe** StringFirst(std.kk* self)
    {
        // Offset-zero cast, as for the other vector pairs.
        return (std.fe**)self;
    }

    internal unsafe static std.fe** StringFirstConst(std.kk* self)
    {
        return (std.fe**)self;
    }

    internal unsafe static std.kl* StringPairBase(std.kk* self)
    {
        return (std.kl*)self;
    }

    internal unsafe static std.km* StringAllocator(std.kk* self)
    {
        return (std.km*)self;
    }

    internal unsafe static void OrphanStringRange(std.ha* self, std.fe* first, std.fe* last)
    {
    }

    internal unsafe static std.chrono.hr* ResetTimePoint(std.chrono.hr* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal unsafe static void DestroyWideBuffer(std.jg._Bxty* self)
    {
    }

    internal unsafe static sbyte* CharIteratorGet(std.db* self)
    {
        // The word read is a byte address.
        return (sbyte*)*(long*)self;
    }

    internal unsafe static std.db* CharIteratorInit(std.db* self, sbyte* _Parg, std._Container_base0* _Pstring)
    {
        *(long*)self = (long)_Parg;
        // _Pstring is ignored; only the character address is stored.
        return self;
    }

    internal unsafe static sbyte* UnfancyChar(std.hz* self, sbyte* _Val)
    {
        // Returns the pointer unchanged; a plain pointer needs no conversion.
        return _Val;
    }

    internal unsafe static std.hz* CharAllocatorSelect(std.hz* self, std.hz* result, std._Nil tag)
    {
        return result;
    }

    internal unsafe static std.gf* NarrowStringValue(std.gb* self)
    {
        // The value part of the string sits at offset zero, so the cast is the whole accessor.
        return (std.gf*)self;
    }

    internal unsafe static std.hz* NarrowStringAllocator(std.gb* self)
    {
        // The allocator is taken from offset zero of the string, the same address as its value
        // part.
        return (std.hz*)self;
    }

    internal unsafe static std.hz* NarrowStringAllocatorConst(std.gb* self)
    {
        return (std.hz*)self;
    }

    internal unsafe static void NarrowStringAllocProxy(std.gb* self, std.hz* _Al)
    {
    }

    internal unsafe static void NarrowStringFreeProxy(std.gb* self, std.hz* _Al)
    {
    }

    internal unsafe static std.ko* GetStringAllocator(std.fe* self, std.ko* result)
    {
        // Returns result as it was; the string adds nothing to it.
        return result;
    }

    internal unsafe static std.fe* AssignFromString(std.fe* self, std.fe* _Right)
    {
        // The same request as AssignString: from offset 0, up to ulong.MaxValue characters.
        return Assign(self, _Right, 0uL, ulong.MaxValue);
    }

    internal unsafe static std.fe* AppendString(std.fe* self, sbyte _Ch)
    {
        // Appends one copy of _Ch; the count 1 and the character are passed in that order.
        return Append(self, 1uL, _Ch);
    }

    /// <summary>
    /// Maps one set of mode bits to another. Worked values: _Mode 0 gives 6, _Mode 1 gives 2, _Mode
    /// 2 gives 4, _Mode 3 gives 0, _Mode 4 gives 22 and _Mode 8 gives 14.
    /// </summary>
    internal unsafe static int TranslateOpenMode(std.ip* self, int _Mode)
    {
        int num = 0;
        // Bit 0 of _Mode decides whether the result starts at 0 or 4. The other bits are added on
        // top.
        int num2 = (((_Mode & 1) != 0) ? num : 4);
        num = num2;
        // Here the bit being clear sets 2 in the result, the opposite sense to the checks below.
        if ((_Mode & 2) == 0)
        {
            num |= 2;
        }
        // Bit 8 is copied to the same position. For example, _Mode 9 gives 0 from the set bit 0, 2
        // from the clear bit 1 and 8 here, for a total of 10.
        if ((_Mode & 8) != 0)
        {
            num |= 8;
        }
        // Bit 4 of the input maps to bit 0x10 of the output. The bit moves up one place; it is not
        // copied in place.
        if ((_Mode & 4) != 0)
        {
            num |= 0x10;
        }
        // For example, _Mode 5 gives 0, then 2, then 0x10, for a result of 18.
        return num;
    }

    internal unsafe static sbyte* AllocateChars(std.ko* self, ulong _Count)
    {
        // The element size is 1, so the byte count equals _Count.
        return (sbyte*)Allocate(_Count, 1uL, true);
    }

    internal unsafe static void DeallocateChars(std.ko* self, sbyte* _Ptr, ulong _Count)
    {
        // The count and element size must match the AllocateChars call that produced _Ptr.
        Deallocate(_Ptr, _Count, 1uL);
    }

    [SpecialName]
    internal unsafe static std.ko* CopyByteAllocator(std.ko* self, std.ko* other)
    {
        return self;
    }

    internal unsafe static std.ko* CopyByteAllocator(std.ko* self)
    {
        return self;
    }

    internal unsafe static sbyte* ForwardChars(sbyte* _Val)
    {
        return _Val;
    }

    internal static long ZeroOffset()
    {
        // Always returns 0.
        return 0L;
    }

    internal unsafe static std.jj* ArgVectorPair(std.kr* self)
    {
        // Offset-zero cast to the vector's pair.
        return (std.jj*)self;
    }

    internal unsafe static std.jj* ArgVectorPairConst(std.kr* self)
    {
        return (std.jj*)self;
    }

    internal unsafe static std.jk* ArgVectorAllocator(std.kr* self)
    {
        return (std.jk*)self;
    }

    internal unsafe static void CompatibleArgIterators(std.dg* self, std.dg* other)
    {
    }

    /// <summary>
    /// Frees a block obtained with AllocateArgs. Count and element size must match the allocation:
    /// 3 Args means 3 × 96 = 288 bytes.
    /// </summary>
    internal unsafe static void DeallocateArgs(std.jk* self, clara.detail.Arg* _Ptr, ulong _Count)
    {
        Deallocate(_Ptr, _Count, 96uL);
    }

    internal unsafe static void DestroyArgPair(std.ji* self)
    {
    }

    /// <summary>
    /// floor((2^64 - 1) / 96) = 192153584101141162 for 96-byte Arg elements.
    /// </summary>
    internal unsafe static ulong ArgMaxSize(std.gg* self)
    {
        return 192153584101141162L;
    }

    internal unsafe static std.jn* OptVectorPair(std.ks* self)
    {
        return (std.jn*)self;
    }

    internal unsafe static std.jn* OptVectorPairConst(std.ks* self)
    {
        return (std.jn*)self;
    }

    internal unsafe static std.jo* OptVectorAllocator(std.ks* self)
    {
        return (std.jo*)self;
    }

    internal unsafe static void CompatibleOptIterators(std.df* self, std.df* other)
    {
    }

    internal unsafe static void DeallocateOpts(std.jo* self, clara.detail.Opt* _Ptr, ulong _Count)
    {
        // Opt elements are 120 bytes, so 2 Opts release 240 bytes.
        Deallocate(_Ptr, _Count, 120uL);
    }

    internal unsafe static void DestroyOptPair(std.jm* self)
    {
    }

    /// <summary>
    /// floor((2^64 - 1) / 120) = 153722867280912930 for 120-byte Opt elements.
    /// </summary>
    internal unsafe static ulong OptMaxSize(std.gi* self)
    {
        return 153722867280912930L;
    }

    internal unsafe static std.jr* HelpVectorPair(std.kt* self)
    {
        return (std.jr*)self;
    }

    internal unsafe static std.js* HelpVectorAllocator(std.kt* self)
    {
        return (std.js*)self;
    }

    internal unsafe static void CompatibleHelpIterators(std.di* self, std.di* other)
    {
    }

    /// <summary>
    /// _Pvector is ignored; only _Parg is stored.
    /// </summary>
    internal unsafe static std.di* HelpConstIteratorInit(std.di* self, clara.detail.HelpColumns* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal unsafe static void DeallocateHelp(std.js* self, clara.detail.HelpColumns* _Ptr, ulong _Count)
    {
        // Help elements are 64 bytes, so 4 elements release 256 bytes.
        Deallocate(_Ptr, _Count, 64uL);
    }

    internal unsafe static void SwapHelpPair(std.jq* self, std.jq* _Right)
    {
    }

    internal unsafe static void DestroyHelpPair(std.jq* self)
    {
    }

    internal unsafe static std.kc* TokenVectorPair(std.ku* self)
    {
        return (std.kc*)self;
    }

    internal unsafe static std.jz* TokenVectorAllocator(std.ku* self)
    {
        return (std.jz*)self;
    }

    internal unsafe static std.jz* TokenVectorAllocatorConst(std.ku* self)
    {
        return (std.jz*)self;
    }

    internal unsafe static std.cz* TokenConstIteratorInit(std.cz* self, clara.detail.Token* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal unsafe static std.kw* CopyTokenAllocator(std.kw* self, std.kw* _Al)
    {
        // Returns self; _Al is not read.
        return self;
    }

    internal unsafe static void DeallocateTokens(std.jz* self, clara.detail.Token* _Ptr, ulong _Count)
    {
        // Tokens are 40 bytes, so 5 Tokens release 200 bytes. The count must match the
        // AllocateTokens call.
        Deallocate(_Ptr, _Count, 40uL);
    }

    internal unsafe static clara.detail.Token* AllocateTokens(std.jz* self, ulong _Count)
    {
        // Asks Allocate for _Count elements of 40 bytes; 3 Tokens need 120 bytes.
        return (clara.detail.Token*)Allocate(_Count, 40uL, true);
    }

    internal unsafe static std.kc* TokenPairBaseConst(std.kb* self)
    {
        return (std.kc*)self;
    }

    internal unsafe static void DestroyTokenPair(std.kb* self)
    {
    }

    /// <summary>
    /// floor((2^64 - 1) / 40) = 461168601842738790 for 40-byte Token elements.
    /// </summary>
    internal unsafe static ulong TokenMaxSize(std.gv* self)
    {
        return 461168601842738790L;
    }

    internal unsafe static std.kd* IteratorVectorAllocator(std.kx* self)
    {
        return (std.kd*)self;
    }

    internal unsafe static std.kd* IteratorVectorAllocatorConst(std.kx* self)
    {
        return (std.kd*)self;
    }

    internal unsafe static std.dr* IteratorConstIteratorInit(std.dr* self, clara.TextFlow.Column.iterator* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal unsafe static std.kz* CopyIteratorAllocator(std.kz* self, std.kz* _Al)
    {
        return self;
    }

    internal unsafe static ulong IteratorAllocatorMaxSize(std.kd* self, std._Nil tag)
    {
        // Same 48-byte limit as IteratorMaxSize.
        return 384307168202282325L;
    }

    internal unsafe static void DeallocateIterators(std.kd* self, clara.TextFlow.Column.iterator* _Ptr, ulong _Count)
    {
        // Iterator elements are 48 bytes, so 2 iterators release 96 bytes.
        Deallocate(_Ptr, _Count, 48uL);
    }

    internal unsafe static clara.TextFlow.Column.iterator* AllocateIterators(std.kd* self, ulong _Count)
    {
        // Iterator elements are 48 bytes, so _Count = 5 asks for 240 bytes.
        return (clara.TextFlow.Column.iterator*)Allocate(_Count, 48uL, true);
    }

    internal unsafe static std.la* IteratorPairValue(std.kf* self)
    {
        return (std.la*)self;
    }

    internal unsafe static std.la* IteratorPairValueConst(std.kf* self)
    {
        return (std.la*)self;
    }

    internal unsafe static void DestroyIteratorPair(std.kf* self)
    {
    }

    /// <summary>
    /// Has an empty body; nothing in the range is touched.
    /// </summary>
    internal unsafe static void DestroyIteratorRange(std.gx* self, clara.TextFlow.Column.iterator* _First, clara.TextFlow.Column.iterator* _Last)
    {
    }

    internal unsafe static std.kj* ColumnVectorPair(std.lb* self)
    {
        return (std.kj*)self;
    }

    internal unsafe static std.kg* ColumnVectorAllocator(std.lb* self)
    {
        return (std.kg*)self;
    }

    internal unsafe static std.kg* ColumnVectorAllocatorConst(std.lb* self)
    {
        return (std.kg*)self;
    }

    internal unsafe static void CompatibleColumnIterators(std.ds* self, std.ds* other)
    {
    }

    internal unsafe static std.ld* CopyColumnAllocator(std.ld* self, std.ld* _Al)
    {
        return self;
    }

    internal unsafe static void DeallocateColumns(std.kg* self, clara.TextFlow.Column* _Ptr, ulong _Count)
    {
        Deallocate(_Ptr, _Count, 48uL);
    }

    internal unsafe static clara.TextFlow.Column* AllocateColumns(std.kg* self, ulong _Count)
    {
        // Columns are 48 bytes, so _Count = 4 asks for 192 bytes.
        return (clara.TextFlow.Column*)Allocate(_Count, 48uL, true);
    }

    internal unsafe static std.kj* ColumnPairBaseConst(std.ki* self)
    {
        return (std.kj*)self;
    }

    internal unsafe static void SwapColumnPair(std.ki* self, std.ki* _Right)
    {
    }

    internal unsafe static void DestroyColumnPair(std.ki* self)
    {
    }

    internal unsafe static ulong ColumnMaxSize(std.gy* self)
    {
        return 384307168202282325L;
    }

    internal unsafe static std.kl* StringVectorPair(std.le* self)
    {
        return (std.kl*)self;
    }

    internal unsafe static std.km* StringVectorAllocator(std.le* self)
    {
        return (std.km*)self;
    }

    internal unsafe static void DeallocateStrings(std.km* self, std.fe* _Ptr, ulong _Count)
    {
        // String elements are 32 bytes, so 3 strings release 96 bytes.
        Deallocate(_Ptr, _Count, 32uL);
    }

    internal unsafe static std.kl* StringPairBaseConst(std.kk* self)
    {
        return (std.kl*)self;
    }

    internal unsafe static void DestroyStringPair(std.kk* self)
    {
    }

    /// <summary>
    /// floor((2^64 - 1) / 32) = 576460752303423487 for 32-byte string elements.
    /// </summary>
    internal unsafe static ulong StringMaxSize(std.ha* self)
    {
        return 576460752303423487L;
    }

    internal unsafe static void DeallocateWideChars(std.lj* self, char* _Ptr, ulong _Count)
    {
        // Characters are 2 bytes, so 10 characters release 20 bytes.
        Deallocate(_Ptr, _Count, 2uL);
    }

    internal unsafe static std.lj* WideAllocatorSelect(std.lj* self, std.lj* result, std._Nil tag)
    {
        return result;
    }

    internal unsafe static std.jg._Bxty* WideStringBuffer(std.ja* self)
    {
        // The buffer union sits at offset zero of the wide string.
        return (std.jg._Bxty*)self;
    }

    internal unsafe static std.jg* WideStringValue(std.ja* self)
    {
        // The value part also starts at offset zero, so the buffer, value and allocator views all
        // share self's address.
        return (std.jg*)self;
    }

    internal unsafe static std.jg* WideStringValueConst(std.ja* self)
    {
        return (std.jg*)self;
    }

    internal unsafe static std.lj* WideStringAllocator(std.ja* self)
    {
        return (std.lj*)self;
    }

    internal unsafe static std.lj* WideStringAllocatorConst(std.ja* self)
    {
        return (std.lj*)self;
    }

    internal unsafe static std.gf* StringValue(std.gd* self)
    {
        // The value and allocator views of this string both start at self's address.
        return (std.gf*)self;
    }

    internal unsafe static std.hz* StringAllocatorOf(std.gd* self)
    {
        return (std.hz*)self;
    }

    internal unsafe static std.hz* StringAllocatorOfConst(std.gd* self)
    {
        return (std.hz*)self;
    }

    internal unsafe static sbyte* CharConstIteratorGet(std.dz* self)
    {
        return (sbyte*)*(long*)self;
    }

    internal unsafe static std.dz* CharConstIteratorInit(std.dz* self, sbyte* _Parg, std._Container_base0* _Pstring)
    {
        *(long*)self = (long)_Parg;
        // _Pstring is ignored; only the character address is stored.
        return self;
    }

    internal unsafe static std.ko* RebindByteAllocator(std.ko* self, std.ko* _Al)
    {
        return self;
    }

    internal unsafe static void DeallocateNarrow(std.hz* self, sbyte* _Ptr, ulong _Count)
    {
        // Elements are one byte, so _Count is also the byte count.
        Deallocate(_Ptr, _Count, 1uL);
    }

    internal unsafe static std.gf._Bxty* NarrowStringBuffer(std.gb* self)
    {
        return (std.gf._Bxty*)self;
    }

    internal unsafe static std.gf* NarrowStringValueConst(std.gb* self)
    {
        return (std.gf*)self;
    }

    internal unsafe static ulong ArgAllocatorMaxSize(std.jk* self, std._Nil tag)
    {
        // Same 96-byte limit as ArgMaxSize.
        return 192153584101141162L;
    }

    internal unsafe static clara.detail.Arg* AllocateArgs(std.jk* self, ulong _Count)
    {
        // Args are 96 bytes, so _Count = 2 asks for 192 bytes.
        return (clara.detail.Arg*)Allocate(_Count, 96uL, true);
    }

    internal unsafe static std.jk* ArgAllocatorConst(std.ji* self)
    {
        return (std.jk*)self;
    }

    internal unsafe static void DeallocateArgBlock(std.lq* self, clara.detail.Arg* _Ptr, ulong _Count)
    {
        // Same 96-byte size as DeallocateArgs: a block of 2 Args releases 192 bytes.
        Deallocate(_Ptr, _Count, 96uL);
    }

    internal unsafe static ulong OptAllocatorMaxSize(std.jo* self, std._Nil tag)
    {
        return 153722867280912930L;
    }

    internal unsafe static clara.detail.Opt* AllocateOpts(std.jo* self, ulong _Count)
    {
        // Opts are 120 bytes, so _Count = 2 asks for 240 bytes.
        return (clara.detail.Opt*)Allocate(_Count, 120uL, true);
    }

    internal unsafe static std.jo* OptAllocatorConst(std.jm* self)
    {
        return (std.jo*)self;
    }

    internal unsafe static void DeallocateOptBlock(std.lr* self, clara.detail.Opt* _Ptr, ulong _Count)
    {
        // Same 120-byte size as DeallocateOpts.
        Deallocate(_Ptr, _Count, 120uL);
    }

    internal unsafe static void DeallocateHelpBlock(std.gl* self, clara.detail.HelpColumns* _Ptr, ulong _Count)
    {
        // Same 64-byte size as DeallocateHelp.
        Deallocate(_Ptr, _Count, 64uL);
    }

    internal unsafe static std.kc* TokenVectorPairConst(std.ku* self)
    {
        return (std.kc*)self;
    }

    internal unsafe static ulong TokenAllocatorMaxSize(std.jz* self, std._Nil tag)
    {
        // Same 40-byte limit as TokenMaxSize.
        return 461168601842738790L;
    }

    internal unsafe static clara.detail.Token* AllocateTokenBlock(std.kw* self, ulong _Count)
    {
        // Same 40-byte size as AllocateTokens.
        return (clara.detail.Token*)Allocate(_Count, 40uL, true);
    }

    internal unsafe static void DeallocateTokenBlock(std.kw* self, clara.detail.Token* _Ptr, ulong _Count)
    {
        Deallocate(_Ptr, _Count, 40uL);
    }

    [SpecialName]
    internal unsafe static std.kw* ConstructTokenAllocator(std.kw* self, std.kw* other)
    {
        // Returns self; other is not read.
        return self;
    }

    internal unsafe static std.la* IteratorPairOf(std.kx* self)
    {
        return (std.la*)self;
    }

    internal unsafe static std.la* IteratorPairOfConst(std.kx* self)
    {
        return (std.la*)self;
    }

    internal unsafe static ulong IteratorBlockMaxSize(std.kz* _Al)
    {
        return 384307168202282325L;
    }

    internal unsafe static clara.TextFlow.Column.iterator* AllocateIteratorBlock(std.kz* self, ulong _Count)
    {
        return (clara.TextFlow.Column.iterator*)Allocate(_Count, 48uL, true);
    }

    internal unsafe static void DeallocateIteratorBlock(std.kz* self, clara.TextFlow.Column.iterator* _Ptr, ulong _Count)
    {
        Deallocate(_Ptr, _Count, 48uL);
    }

    [SpecialName]
    internal unsafe static std.kz* ConstructIteratorAllocator(std.kz* self, std.kz* other)
    {
        return self;
    }

    internal unsafe static std.kj* ColumnVectorPairConst(std.lb* self)
    {
        return (std.kj*)self;
    }

    internal unsafe static ulong ColumnAllocatorMaxSize(std.kg* self, std._Nil tag)
    {
        return 384307168202282325L;
    }

    internal unsafe static clara.TextFlow.Column* AllocateColumnBlock(std.ld* self, ulong _Count)
    {
        return (clara.TextFlow.Column*)Allocate(_Count, 48uL, true);
    }

    internal unsafe static void DeallocateColumnBlock(std.ld* self, clara.TextFlow.Column* _Ptr, ulong _Count)
    {
        Deallocate(_Ptr, _Count, 48uL);
    }

    [SpecialName]
    internal unsafe static std.ld* ConstructColumnAllocator(std.ld* self, std.ld* other)
    {
        return self;
    }

    internal unsafe static std.kl* StringVectorPairConst(std.le* self)
    {
        return (std.kl*)self;
    }

    internal unsafe static ulong StringAllocatorMaxSize(std.km* self, std._Nil tag)
    {
        return 576460752303423487L;
    }

    internal unsafe static std.fe* AllocateStrings(std.km* self, ulong _Count)
    {
        // Strings are 32 bytes, so _Count = 4 asks for 128 bytes.
        return (std.fe*)Allocate(_Count, 32uL, true);
    }

    internal unsafe static std.km* StringAllocatorConst(std.kk* self)
    {
        return (std.km*)self;
    }

    internal unsafe static void DeallocateStringBlock(std.ls* self, std.fe* _Ptr, ulong _Count)
    {
        Deallocate(_Ptr, _Count, 32uL);
    }

    internal unsafe static std.jg* WidePairValue(std.jd* self)
    {
        return (std.jg*)self;
    }

    internal unsafe static std.jg* WidePairValueConst(std.jd* self)
    {
        return (std.jg*)self;
    }

    internal unsafe static std.lj* WidePairAllocator(std.jd* self)
    {
        return (std.lj*)self;
    }

    internal unsafe static std.lj* WidePairAllocatorConst(std.jd* self)
    {
        return (std.lj*)self;
    }

    internal unsafe static std.lm* CopyWideAllocator(std.lm* self, std.lm* _Al)
    {
        return self;
    }

    internal unsafe static std.gf* StringValueConst(std.gd* self)
    {
        return (std.gf*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool CharConstIteratorEqual(std.dz* self, std.dz* _Right)
    {
        return (byte)((*(long*)self == *(long*)_Right) ? 1u : 0u) != 0;
    }

    /// <summary>
    /// One less than long.MaxValue.
    /// </summary>
    internal unsafe static ulong StreamSizeMax(std.hg* self)
    {
        return 9223372036854775806uL;
    }

    /// <summary>
    /// One less than ulong.MaxValue, which leaves ulong.MaxValue free as a marker distinct from any
    /// real length.
    /// </summary>
    internal unsafe static ulong StringMaxLength(std.fe* self)
    {
        return 18446744073709551614uL;
    }

    internal unsafe static void DeallocateWideBlock(std.lm* self, char* _Ptr, ulong _Count)
    {
        // Same 2-byte size as DeallocateWideChars.
        Deallocate(_Ptr, _Count, 2uL);
    }

    [SpecialName]
    internal unsafe static std.lm* ConstructWideAllocator(std.lm* self, std.lm* other)
    {
        return self;
    }

    internal unsafe static std.jk* ArgVectorAllocatorConst(std.kr* self)
    {
        return (std.jk*)self;
    }

    internal unsafe static ulong ArgBlockMaxSize(std.lq* _Al)
    {
        return 192153584101141162L;
    }

    internal unsafe static clara.detail.Arg* AllocateArgBlock(std.lq* self, ulong _Count)
    {
        // Same 96-byte size as AllocateArgs.
        return (clara.detail.Arg*)Allocate(_Count, 96uL, true);
    }

    internal unsafe static std.jo* OptVectorAllocatorConst(std.ks* self)
    {
        return (std.jo*)self;
    }

    internal unsafe static ulong OptBlockMaxSize(std.lr* _Al)
    {
        return 153722867280912930L;
    }

    internal unsafe static clara.detail.Opt* AllocateOptBlock(std.lr* self, ulong _Count)
    {
        // Same 120-byte size as AllocateOpts.
        return (clara.detail.Opt*)Allocate(_Count, 120uL, true);
    }

    internal unsafe static ulong TokenBlockMaxSize(std.kw* _Al)
    {
        return 461168601842738790L;
    }

    internal unsafe static ulong IteratorBlockLimit(std.kz* self)
    {
        return 384307168202282325L;
    }

    internal unsafe static ulong ColumnBlockMaxSize(std.ld* _Al)
    {
        return 384307168202282325L;
    }

    internal unsafe static std.km* StringVectorAllocatorConst(std.le* self)
    {
        return (std.km*)self;
    }

    internal unsafe static ulong StringBlockMaxSize(std.ls* _Al)
    {
        return 576460752303423487L;
    }

    internal unsafe static std.fe* AllocateStringBlock(std.ls* self, ulong _Count)
    {
        // Same 32-byte size as AllocateStrings.
        return (std.fe*)Allocate(_Count, 32uL, true);
    }

    /// <summary>
    /// floor((2^64 - 1) / 2) = 9223372036854775807 for 2-byte characters. The narrow allocator uses
    /// the full ulong.MaxValue because its elements are one byte.
    /// </summary>
    internal unsafe static ulong WideAllocatorMaxSize(std.lj* self, std._Nil tag)
    {
        return 9223372036854775807L;
    }

    internal unsafe static char* AllocateWideChars(std.lj* self, ulong _Count)
    {
        // Characters are 2 bytes, so _Count = 6 asks for 12 bytes.
        return (char*)Allocate(_Count, 2uL, true);
    }

    internal unsafe static void CompatibleCharIterators(std.dz* self, std.dz* other)
    {
    }

    internal unsafe static ulong NarrowAllocatorMaxSize(std.hz* self, std._Nil tag)
    {
        // With one-byte elements, a count up to ulong.MaxValue never makes the byte size overflow.
        return ulong.MaxValue;
    }

    internal unsafe static sbyte* AllocateNarrow(std.hz* self, ulong _Count)
    {
        // One byte per element, so _Count is also the byte count.
        return (sbyte*)Allocate(_Count, 1uL, true);
    }

    internal unsafe static ulong ArgBlockLimit(std.lq* self)
    {
        return 192153584101141162L;
    }

    internal unsafe static ulong OptBlockLimit(std.lr* self)
    {
        return 153722867280912930L;
    }

    internal unsafe static ulong TokenBlockLimit(std.kw* self)
    {
        return 461168601842738790L;
    }

    internal unsafe static ulong ColumnBlockLimit(std.ld* self)
    {
        return 384307168202282325L;
    }

    internal unsafe static ulong StringBlockLimit(std.ls* self)
    {
        return 576460752303423487L;
    }

    internal unsafe static ulong WideBlockMaxSize(std.lm* _Al)
    {
        return 9223372036854775807L;
    }

    internal unsafe static ulong ByteBlockMaxSize(std.ko* _Al)
    {
        return ulong.MaxValue;
    }

    internal unsafe static char* AllocateWideBlock(std.lm* self, ulong _Count)
    {
        // Same 2-byte size as AllocateWideChars: _Count = 8 asks for 16 bytes.
        return (char*)Allocate(_Count, 2uL, true);
    }

    internal unsafe static ulong WideBlockLimit(std.lm* self)
    {
        return 9223372036854775807L;
    }

    internal unsafe static ulong ByteBlockLimit(std.ko* self)
    {
        return ulong.MaxValue;
    }

    /// <summary>
    /// Copies the raw tick count; no unit conversion takes place.
    /// </summary>
    internal unsafe static std.chrono.hr* InitTimePoint(std.chrono.hr* self, long* _Val)
    {
        *(long*)self = *(long*)_Val;
        return self;
    }

    internal unsafe static std.iv* ReadLine(std.iv* _Istr, std.fe* _Str, sbyte _Delim)
    {
        // Passes the delimiter on to GetLine and returns whatever stream pointer it returns.
        return GetLine(_Istr, _Str, _Delim);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool StringNotEqual(std.fe* _Left, sbyte* _Right)
    {
        // True for any nonzero Compare result, whichever string sorts first.
        return (byte)((Compare(_Left, _Right) != 0) ? 1u : 0u) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IteratorVectorsNotEqual(std.gx* _Left, std.gx* _Right)
    {
        // Defined as the negation of IteratorVectorsEqual, so the two can never disagree.
        return (byte)(!IteratorVectorsEqual(_Left, _Right) ? 1u : 0u) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool StringEquals(std.fe* _Left, sbyte* _Right)
    {
        // Only a Compare result of 0 counts as equal.
        return (byte)((Compare(_Left, _Right) == 0) ? 1u : 0u) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool StringEquals(std.fe* _Left, std.fe* _Right)
    {
        return (byte)((Compare(_Left, _Right) == 0) ? 1u : 0u) != 0;
    }

    /// <summary>
    /// On a tie the left pointer is returned.
    /// </summary>
    internal unsafe static ulong* MaxOf(ulong* _Left, ulong* _Right)
    {
        // For example, MaxOf(5, 9) returns _Right, and MaxOf(7, 7) returns _Left.
        return ((*_Left >= *_Right) ? _Left : _Right);
    }

    /// <summary>
    /// On a tie the left pointer is also returned, so MinOf and MaxOf on equal values give the same
    /// object.
    /// </summary>
    internal unsafe static ulong* MinOf(ulong* _Left, ulong* _Right)
    {
        // For example, MinOf(5, 9) returns _Left, and MinOf(9, 5) returns _Right.
        return ((*_Right < *_Left) ? _Right : _Left);
    }

    /// <summary>
    /// Returns the same stream so calls can be chained.
    /// </summary>
    internal unsafe static std.fq* FlushStream(std.fq* _Ostr)
    {
        Flush(_Ostr);
        return _Ostr;
    }

    internal unsafe static clara.detail.Arg* ArgAddressOf(clara.detail.Arg* _Val)
    {
        return _Val;
    }

    internal unsafe static clara.detail.Arg* ArgUnfancy(clara.detail.Arg* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static clara.detail.Opt* OptAddressOf(clara.detail.Opt* _Val)
    {
        return _Val;
    }

    internal unsafe static clara.detail.Opt* OptUnfancy(clara.detail.Opt* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static std.js* ForwardHelpAllocator(std.js* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.fx* ForwardHelpVector(std.fx* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void DestroyTokenRange(clara.detail.Token* _First, ulong _Count, std.jz* _Al)
    {
        // The tag carries no data; its type picks the DestroyRange overload.
        std.eb _Ph = default(std.eb);
        DestroyRange(_First, _Count, _Al, _Ph);
    }

    internal unsafe static clara.detail.Token* TokenAddressOf(clara.detail.Token* _Val)
    {
        return _Val;
    }

    internal unsafe static clara.detail.Token* TokenUnfancy(clara.detail.Token* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static clara.detail.Token* ForwardToken(clara.detail.Token* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// A null target is skipped without constructing. The caller must not treat that slot as
    /// holding a Token.
    /// </summary>
    internal unsafe static void ConstructToken(std.jz* self, clara.detail.Token* _Ptr, clara.detail.Token* source)
    {
        if (_Ptr != null)
        {
            glj(_Ptr, source);
        }
    }

    internal unsafe static clara.detail.Token* CopyTokens(std.gv* self, std.cz _First, std.cz _Last, clara.detail.Token* _Ptr)
    {
        // self is reinterpreted as its allocator, which sits at offset zero of the vector.
        return UninitializedCopy(_First, _Last, _Ptr, (std.jz*)self);
    }

    internal unsafe static clara.TextFlow.Column.iterator* IteratorAddressOf(clara.TextFlow.Column.iterator* _Val)
    {
        return _Val;
    }

    internal unsafe static clara.TextFlow.Column.iterator* IteratorUnfancy(clara.TextFlow.Column.iterator* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static clara.TextFlow.Column.iterator* ForwardIterator(clara.TextFlow.Column.iterator* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.kd* ForwardIteratorAllocator(std.kd* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.TextFlow.Column.iterator* CopyIterators(std.gx* self, std.dr _First, std.dr _Last, clara.TextFlow.Column.iterator* _Ptr)
    {
        // Copies the range between the two iterators into storage at _Ptr, with self viewed as its
        // iterator allocator.
        return UninitializedCopy(_First, _Last, _Ptr, (std.kd*)self);
    }

    internal unsafe static clara.TextFlow.Column* ColumnAddressOf(clara.TextFlow.Column* _Val)
    {
        return _Val;
    }

    internal unsafe static clara.TextFlow.Column* ColumnUnfancy(clara.TextFlow.Column* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static std.kg* ForwardColumnAllocator(std.kg* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.gy* ForwardColumnVector(std.gy* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.TextFlow.Column* CopyColumns(std.gy* self, std.ds _First, std.ds _Last, clara.TextFlow.Column* _Ptr)
    {
        return UninitializedCopy(_First, _Last, _Ptr, (std.kg*)self);
    }

    internal unsafe static std.fe* StringAddressOf(std.fe* _Val)
    {
        return _Val;
    }

    internal unsafe static std.fe* StringUnfancy(std.fe* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static void ConstructStringCopy(std.km* self, std.fe* _Ptr, std.fe* source)
    {
        // self is reinterpreted as std.ls and passed to fiv together with both pointers.
        fiv((std.ls*)self, _Ptr, source);
    }

    internal unsafe static void ConstructStringMove(std.km* self, std.fe* _Ptr, std.fe* source)
    {
        fiw((std.ls*)self, _Ptr, source);
    }

    internal unsafe static std.fe* ForwardStringValue(std.fe* _Val)
    {
        return _Val;
    }

    internal unsafe static std.fe* ForwardStringArg(std.fe* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// This allocator type holds no state, so two instances never differ and memory from one can be
    /// released through another.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AllocatorsDiffer(std.hz* _Left, std.hz* _Right)
    {
        return false;
    }

    internal unsafe static std.hz* ForwardCharAllocator(std.hz* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.jz* ConvertTokenAllocator(std.jz* self, std.kw* _Right)
    {
        // Returns self; _Right is not read.
        return self;
    }

    internal unsafe static std.kd* ConvertIteratorAllocator(std.kd* self, std.kz* _Right)
    {
        return self;
    }

    internal unsafe static clara.TextFlow.Column.iterator* MoveIterators(std.gx* self, clara.TextFlow.Column.iterator* _First, clara.TextFlow.Column.iterator* _Last, clara.TextFlow.Column.iterator* _Ptr)
    {
        // Moves into storage at _Ptr that holds no objects yet, with self also serving as the
        // allocator.
        return UninitializedMove(_First, _Last, _Ptr, (std.kd*)self);
    }

    internal unsafe static std.kg* ConvertColumnAllocator(std.kg* self, std.ld* _Right)
    {
        return self;
    }

    internal unsafe static sbyte* CharUnfancy(sbyte* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static std.hz* ConvertCharAllocator(std.hz* self, std.ko* _Right)
    {
        return self;
    }

    internal unsafe static void PropagateOnCopy(std.hz* _Left, std.hz* _Right)
    {
    }

    internal unsafe static void PropagateOnMove(std.hz* _Left, std.hz* _Right)
    {
    }

    internal unsafe static char** WidePointerAddress(char** _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Has an empty body; a pointer needs no teardown.
    /// </summary>
    internal unsafe static void DestroyWidePointer(std.lj* self, char** _Ptr)
    {
    }

    internal unsafe static char* WideUnfancy(char* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static sbyte** NarrowPointerAddress(sbyte** _Val)
    {
        return _Val;
    }

    internal unsafe static void DestroyNarrowPointer(std.hz* self, sbyte** _Ptr)
    {
    }

    /// <summary>
    /// A null destination is skipped. Otherwise one pointer-sized word is copied from source.
    /// </summary>
    internal unsafe static void ConstructNarrowPointer(std.hz* self, sbyte** _Ptr, sbyte** source)
    {
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)source;
        }
    }

    internal unsafe static sbyte* NarrowAddressOf(sbyte* _Val)
    {
        return _Val;
    }

    internal unsafe static clara.detail.Arg* MoveArgs(std.gg* self, clara.detail.Arg* _First, clara.detail.Arg* _Last, clara.detail.Arg* _Ptr)
    {
        return UninitializedMove(_First, _Last, _Ptr, (std.jk*)self);
    }

    internal unsafe static clara.detail.Opt* MoveOpts(std.gi* self, clara.detail.Opt* _First, clara.detail.Opt* _Last, clara.detail.Opt* _Ptr)
    {
        return UninitializedMove(_First, _Last, _Ptr, (std.jo*)self);
    }

    internal unsafe static clara.detail.Token* MoveTokens(std.gv* self, clara.detail.Token* _First, clara.detail.Token* _Last, clara.detail.Token* _Ptr)
    {
        return UninitializedMove(_First, _Last, _Ptr, (std.jz*)self);
    }

    internal unsafe static void DestroyIteratorsRange(clara.TextFlow.Column.iterator* _First, clara.TextFlow.Column.iterator* _Last, std.kd* _Al)
    {
    }

    internal unsafe static clara.TextFlow.Column* MoveColumns(std.gy* self, clara.TextFlow.Column* _First, clara.TextFlow.Column* _Last, clara.TextFlow.Column* _Ptr)
    {
        return UninitializedMove(_First, _Last, _Ptr, (std.kg*)self);
    }

    internal unsafe static std.fe* MoveStrings(std.ha* self, std.fe* _First, std.fe* _Last, std.fe* _Ptr)
    {
        return UninitializedMove(_First, _Last, _Ptr, (std.km*)self);
    }

    internal unsafe static std.lj* ConvertWideAllocator(std.lj* self, std.lm* _Right)
    {
        return self;
    }

    internal unsafe static void ConstructWidePointer(std.lj* self, char** _Ptr, char** source)
    {
        // Same null check as ConstructNarrowPointer: nothing is written to a null destination.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)source;
        }
    }

    internal unsafe static std.lj* ForwardWideAllocator(std.lj* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.js* CopyHelpAllocatorValue(std.js* self)
    {
        return self;
    }

    internal unsafe static std.jz* CopyTokenAllocatorValue(std.jz* self)
    {
        return self;
    }

    internal unsafe static std.kd* CopyIteratorAllocatorValue(std.kd* self)
    {
        return self;
    }

    internal unsafe static std.kg* CopyColumnAllocatorValue(std.kg* self)
    {
        return self;
    }

    internal unsafe static std.km* CopyStringAllocatorValue(std.km* self)
    {
        return self;
    }

    internal unsafe static long TimePointTicks(std.chrono.hr* self)
    {
        // Reads the raw 64-bit tick count.
        return *(long*)self;
    }

    internal unsafe static std.hz* CopyCharAllocator(std.hz* self)
    {
        return self;
    }

    internal unsafe static std.jk* ArgAllocatorSelect(std.jk* self, std.jk* result, std._Nil tag)
    {
        // Returns result untouched.
        return result;
    }

    internal unsafe static std.jo* OptAllocatorSelect(std.jo* self, std.jo* result, std._Nil tag)
    {
        return result;
    }

    /// <summary>
    /// Steps by whole 64-byte elements. A negative _Off moves back: -2 subtracts 128 bytes.
    /// </summary>
    internal unsafe static std.dh* HelpIteratorAdvance(std.dh* self, long _Off)
    {
        *(long*)self += _Off * 64;
        return self;
    }

    internal unsafe static std.kw* ConstructTokenAllocator(std.kw* self)
    {
        return self;
    }

    internal unsafe static std.kz* ConstructIteratorAllocator(std.kz* self)
    {
        return self;
    }

    internal unsafe static std.ld* ConstructColumnAllocator(std.ld* self)
    {
        return self;
    }

    internal unsafe static std.ls* ConstructStringAllocator(std.ls* self)
    {
        return self;
    }

    internal unsafe static std.jg._Bxty* WideBufferSelf(std.jg._Bxty* self)
    {
        return self;
    }

    internal unsafe static std.gf._Bxty* NarrowBufferSelf(std.gf._Bxty* self)
    {
        return self;
    }

    /// <summary>
    /// Characters are one byte, so the raw address difference is already the element count.
    /// </summary>
    internal unsafe static long CharIteratorDistance(std.dz* self, std.dz* _Right)
    {
        return *(long*)self - *(long*)_Right;
    }

    internal unsafe static long CharIteratorDifference(std.db* self, std.dz* _Right)
    {
        // Subtracts raw addresses as CharIteratorDistance does, so a mutable and a const iterator
        // are compared the same way.
        return *(long*)self - *(long*)_Right;
    }

    internal unsafe static std.lq* ConvertArgAllocator(std.lq* self, std.lq* _Al)
    {
        return self;
    }

    internal unsafe static std.lr* ConvertOptAllocator(std.lr* self, std.lr* _Al)
    {
        return self;
    }

    /// <summary>
    /// The const form steps the same 64 bytes per element.
    /// </summary>
    internal unsafe static std.di* HelpConstIteratorAdvance(std.di* self, long _Off)
    {
        *(long*)self += _Off * 64;
        return self;
    }

    [SpecialName]
    internal unsafe static std.lq* ConstructArgAllocator(std.lq* self, std.lq* other)
    {
        return self;
    }

    [SpecialName]
    internal unsafe static std.lr* ConstructOptAllocator(std.lr* self, std.lr* other)
    {
        return self;
    }

    internal unsafe static std.iv* ForwardIstream(std.iv* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies the 32-bit count as stored.
    /// </summary>
    internal unsafe static std.chrono.hq* InitDuration(std.chrono.hq* self, int* _Val)
    {
        *(int*)self = *(int*)_Val;
        return self;
    }

    internal unsafe static std.fe* ForwardStringRef(std.fe* _Arg)
    {
        return _Arg;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EqualRanges(std.dr _First1, std.dr _Last1, std.dr _First2)
    {
        std.ef _Ph = default(std.ef);
        // The default tag's type selects the Equal overload; its value is unused.
        return Equal(_First1, _Last1, _First2, _Ph);
    }

    internal unsafe static a.cx* ForwardCx(a.cx* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.fe* ForwardStringMoved(std.fe* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.gn* ForwardGn(std.gn* _Arg)
    {
        return _Arg;
    }

    internal unsafe static bool* ForwardBool(bool* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.gk* ForwardGk(std.gk* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.detail.Arg* ForwardArg(clara.detail.Arg* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.detail.Arg* ForwardArgMoved(clara.detail.Arg* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.detail.Opt* ForwardOpt(clara.detail.Opt* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.detail.Opt* ForwardOptMoved(clara.detail.Opt* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.gl* ForwardHelpAllocatorRef(std.gl* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.js* ForwardHelpAllocatorArg(std.js* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void ConstructTokenWith(std.kw* _Al, clara.detail.Token* _Ptr, clara.detail.Token* source)
    {
        if (_Ptr != null)
        {
            // Same null skip as ConstructToken.
            glj(_Ptr, source);
        }
    }

    internal unsafe static std.jz* ForwardTokenAllocator(std.jz* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.kd* ForwardIteratorAllocatorRef(std.kd* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.TextFlow.Column* ForwardColumn(clara.TextFlow.Column* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.TextFlow.Column* ForwardColumnMoved(clara.TextFlow.Column* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.kg* ForwardColumnAllocatorRef(std.kg* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void ConstructStringCopyWith(std.ls* _Al, std.fe* _Ptr, std.fe* source)
    {
        // Forwards all three pointers to fiv unchanged.
        fiv(_Al, _Ptr, source);
    }

    internal unsafe static std.fe* ForwardStringSource(std.fe* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void ConstructStringMoveWith(std.ls* _Al, std.fe* _Ptr, std.fe* source)
    {
        // Forwards all three pointers to fiw unchanged.
        fiw(_Al, _Ptr, source);
    }

    /// <summary>
    /// The companion to AllocatorsDiffer: always equal, for the same reason.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AllocatorsEqual(std.hz* _Left, std.hz* _Right)
    {
        return true;
    }

    internal unsafe static std.hz* ForwardCharAllocatorRef(std.hz* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.kw* ForwardTokenAllocatorBlock(std.kw* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.kz* ForwardIteratorBlock(std.kz* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.ld* ForwardColumnBlock(std.ld* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.ko* ForwardByteAllocator(std.ko* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void PropagateOnCopy(std.hz* _Left, std.hz* _Right, std.dq _Reftype)
    {
    }

    internal unsafe static void PropagateOnMove(std.hz* _Left, std.hz* _Right, std.eb _Reftype)
    {
    }

    internal unsafe static void DestroyWidePointerWith(std.lm* _Al, char** _Ptr)
    {
    }

    internal unsafe static std.lj* ForwardWideAllocatorRef(std.lj* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void DestroyNarrowPointerWith(std.ko* _Al, sbyte** _Ptr)
    {
    }

    internal unsafe static sbyte** ForwardNarrowPointer(sbyte** _Arg)
    {
        return _Arg;
    }

    internal unsafe static void ConstructNarrowPointerWith(std.ko* _Al, sbyte** _Ptr, sbyte** source)
    {
        // Same null skip as ConstructNarrowPointer.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)source;
        }
    }

    internal unsafe static std.ko* ForwardByteAllocatorRef(std.ko* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void DestroyIteratorsTagged(clara.TextFlow.Column.iterator* first, clara.TextFlow.Column.iterator* last, std.kd* allocator, std.dq tag)
    {
    }

    internal unsafe static std.lm* ForwardWideBlock(std.lm* _Arg)
    {
        return _Arg;
    }

    internal unsafe static char** ForwardWidePointer(char** _Arg)
    {
        return _Arg;
    }

    internal unsafe static void ConstructWidePointerWith(std.lm* _Al, char** _Ptr, char** source)
    {
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)source;
        }
    }

    internal unsafe static clara.detail.Arg* CopyArgs(std.gg* self, std.dg _First, std.dg _Last, clara.detail.Arg* _Ptr)
    {
        // Copies Args into storage at _Ptr, with self viewed as its allocator at offset zero.
        return UninitializedCopy(_First, _Last, _Ptr, (std.jk*)self);
    }

    internal unsafe static clara.detail.Opt* CopyOpts(std.gi* self, std.df _First, std.df _Last, clara.detail.Opt* _Ptr)
    {
        // The same copy for Opts, with the vector viewed as its Opt allocator.
        return UninitializedCopy(_First, _Last, _Ptr, (std.jo*)self);
    }

    internal unsafe static std.gq* ForwardGq(std.gq* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.jk* ConvertArgBlock(std.jk* self, std.lq* _Right)
    {
        // Returns self; _Right is not read.
        return self;
    }

    internal unsafe static std.jo* ConvertOptBlock(std.jo* self, std.lr* _Right)
    {
        return self;
    }

    internal unsafe static void DestroySentry(std.iv.sentry* _Sentry)
    {
        // The sentry is viewed as its base at offset zero, and the base's teardown is the sentry's
        // teardown.
        DestroySentryBase((std.iv._Sentry_base*)_Sentry);
    }

    internal unsafe static std.jk* CopyArgAllocatorValue(std.jk* self)
    {
        return self;
    }

    internal unsafe static std.jo* CopyOptAllocatorValue(std.jo* self)
    {
        return self;
    }

    internal unsafe static clara.detail.HelpColumns* AllocateHelp(std.js* self, ulong _Count)
    {
        // Help elements are 64 bytes, so _Count = 3 asks for 192 bytes.
        return (clara.detail.HelpColumns*)Allocate(_Count, 64uL, true);
    }

    internal unsafe static std.js* CopyHelpAllocatorValue(std.js* self, std.js* _Right)
    {
        return self;
    }

    internal unsafe static void OrphanHelpRange(std.fx* self, clara.detail.HelpColumns* first, clara.detail.HelpColumns* last)
    {
    }

    /// <summary>
    /// floor((2^64 - 1) / 64) = 288230376151711743 for 64-byte help elements.
    /// </summary>
    internal unsafe static ulong HelpMaxSize(std.fx* self)
    {
        return 288230376151711743L;
    }

    internal unsafe static std.jz* CopyTokenAllocatorValue(std.jz* self, std.jz* _Right)
    {
        return self;
    }

    internal unsafe static std.kd* CopyIteratorAllocatorValue(std.kd* self, std.kd* _Right)
    {
        return self;
    }

    internal unsafe static std.kg* CopyColumnAllocatorValue(std.kg* self, std.kg* _Right)
    {
        return self;
    }

    internal unsafe static std.lj* CopyWideAllocatorValue(std.lj* self, std.lj* _Right)
    {
        return self;
    }

    internal unsafe static std.hz* CopyCharAllocatorValue(std.hz* self, std.hz* _Right)
    {
        return self;
    }

    internal unsafe static std.hz* MoveCharAllocatorValue(std.hz* self, std.hz* _Right)
    {
        return self;
    }

    internal unsafe static void DestroyGo(clara.detail.go* self)
    {
    }

    internal unsafe static void DestroyBoundValueRefBase(clara.detail.BoundValueRefBase* self)
    {
    }

    internal unsafe static std.lq* ConstructArgAllocator(std.lq* self)
    {
        return self;
    }

    internal unsafe static std.lr* ConstructOptAllocator(std.lr* self)
    {
        return self;
    }

    internal unsafe static ulong HelpAllocatorMaxSize(std.js* self, std._Nil tag)
    {
        return 288230376151711743L;
    }

    internal unsafe static clara.detail.HelpColumns** HelpFirstConst(std.jq* self)
    {
        return (clara.detail.HelpColumns**)self;
    }

    internal unsafe static std.js* HelpAllocatorConst(std.jq* self)
    {
        return (std.js*)self;
    }

    /// <summary>
    /// Same 64-byte size as AllocateHelp.
    /// </summary>
    internal unsafe static clara.detail.HelpColumns* AllocateHelpBlock(std.gl* self, ulong _Count)
    {
        return (clara.detail.HelpColumns*)Allocate(_Count, 64uL, true);
    }

    [SpecialName]
    internal unsafe static std.gl* CopyHelpAllocator(std.gl* self, std.gl* other)
    {
        return self;
    }

    internal unsafe static std.js* HelpVectorAllocatorConst(std.kt* self)
    {
        return (std.js*)self;
    }

    internal unsafe static ulong HelpBlockMaxSize(std.gl* _Al)
    {
        return 288230376151711743L;
    }

    internal unsafe static std.jr* HelpPairBaseConst(std.jq* self)
    {
        return (std.jr*)self;
    }

    internal unsafe static std.jr* HelpVectorPairConst(std.kt* self)
    {
        return (std.jr*)self;
    }

    internal unsafe static ulong HelpBlockLimit(std.gl* self)
    {
        return 288230376151711743L;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ByteAllocatorsEqual(std.ko* left, std.ko* right)
    {
        // Byte allocators compare equal in every case, like AllocatorsEqual.
        return true;
    }

    internal unsafe static sbyte* NarrowSource(sbyte* _Src)
    {
        return _Src;
    }

    internal static void CheckIteratorTag(std.dq tag)
    {
    }

    internal unsafe static clara.detail.HelpColumns* MoveHelp(std.fx* self, clara.detail.HelpColumns* _First, clara.detail.HelpColumns* _Last, clara.detail.HelpColumns* _Ptr)
    {
        // Moves help elements into storage at _Ptr, with self viewed as its allocator.
        return UninitializedMove(_First, _Last, _Ptr, (std.js*)self);
    }

    internal unsafe static clara.detail.HelpColumns* CopyHelp(std.fx* self, std.dh _First, std.dh _Last, clara.detail.HelpColumns* _Ptr)
    {
        return UninitializedCopy(_First, _Last, _Ptr, (std.js*)self);
    }

    internal unsafe static std.js* ConvertHelpAllocator(std.js* self, std.gl* _Right)
    {
        return self;
    }

    internal unsafe static clara.detail.HelpColumns* MoveHelpBackward(std.fx* self, clara.detail.HelpColumns* _First, clara.detail.HelpColumns* _Last, clara.detail.HelpColumns* _Ptr)
    {
        return MoveBackward(_First, _Last, _Ptr, (std.js*)self);
    }

    internal unsafe static clara.detail.Token* ForwardTokenValue(clara.detail.Token* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void DestroyToken(std.jz* self, clara.detail.Token* _Ptr)
    {
        fnq((std.kw*)self, _Ptr);
    }

    internal unsafe static void ConstructTokenBlock(std.kw* self, clara.detail.Token* _Ptr, clara.detail.Token* source)
    {
        if (_Ptr != null)
        {
            // Same null skip as ConstructToken.
            glj(_Ptr, source);
        }
    }

    internal unsafe static clara.detail.Token* TokenSource(clara.detail.Token* _Src)
    {
        return _Src;
    }

    /// <summary>
    /// Writes the address itself into *_Dest and returns _Dest.
    /// </summary>
    internal unsafe static clara.detail.Token** StoreToken(clara.detail.Token** _Dest, clara.detail.Token* _Src)
    {
        *(long*)_Dest = (long)_Src;
        return _Dest;
    }

    internal unsafe static clara.TextFlow.Column.iterator* IteratorSource(clara.TextFlow.Column.iterator* _Src)
    {
        return _Src;
    }

    /// <summary>
    /// Writes the iterator's address into *_Dest.
    /// </summary>
    internal unsafe static clara.TextFlow.Column.iterator** StoreIterator(clara.TextFlow.Column.iterator** _Dest, clara.TextFlow.Column.iterator* _Src)
    {
        *(long*)_Dest = (long)_Src;
        return _Dest;
    }

    internal unsafe static clara.TextFlow.Column* ColumnSource(clara.TextFlow.Column* _Src)
    {
        return _Src;
    }

    internal unsafe static clara.TextFlow.Column** StoreColumn(clara.TextFlow.Column** _Dest, clara.TextFlow.Column* _Src)
    {
        *(long*)_Dest = (long)_Src;
        return _Dest;
    }

    internal unsafe static void DestroyWidePointerIn(std.lm* self, char** _Ptr)
    {
    }

    internal unsafe static void DestroyNarrowPointerIn(std.ko* self, sbyte** _Ptr)
    {
    }

    internal unsafe static void ConstructNarrowPointerIn(std.ko* self, sbyte** _Ptr, sbyte** source)
    {
        // Same null skip as ConstructNarrowPointer.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)source;
        }
    }

    internal unsafe static std.hz* RebindCharAllocator(std.hz* self, std.ko* _Right)
    {
        return self;
    }

    internal unsafe static clara.detail.Arg* ArgSource(clara.detail.Arg* _Src)
    {
        return _Src;
    }

    internal unsafe static clara.detail.Arg** StoreArg(clara.detail.Arg** _Dest, clara.detail.Arg* _Src)
    {
        *(long*)_Dest = (long)_Src;
        return _Dest;
    }

    internal unsafe static clara.detail.Opt* OptSource(clara.detail.Opt* _Src)
    {
        return _Src;
    }

    internal unsafe static clara.detail.Opt** StoreOpt(clara.detail.Opt** _Dest, clara.detail.Opt* _Src)
    {
        *(long*)_Dest = (long)_Src;
        return _Dest;
    }

    internal unsafe static clara.detail.HelpColumns* HelpUnfancy(clara.detail.HelpColumns* _Ptr)
    {
        return _Ptr;
    }

    internal unsafe static void DestroyHelp(std.js* self, clara.detail.HelpColumns* _Ptr)
    {
        DeleteHelpColumns(_Ptr, 0u);
    }

    internal unsafe static void DestroyColumnIn(std.kg* self, clara.TextFlow.Column* _Ptr)
    {
        // A column held in a vector is torn down by tidying its leading string vector, the same
        // step DestroyColumn uses.
        TidyStringVector((std.ha*)_Ptr);
    }

    internal unsafe static std.fe* StringSource(std.fe* _Src)
    {
        return _Src;
    }

    internal unsafe static std.fe** StoreString(std.fe** _Dest, std.fe* _Src)
    {
        *(long*)_Dest = (long)_Src;
        return _Dest;
    }

    internal unsafe static void ConstructWidePointerIn(std.lm* self, char** _Ptr, char** source)
    {
        // Same null skip as ConstructWidePointer.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)source;
        }
    }

    internal unsafe static std.jk* ForwardArgAllocator(std.jk* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.jo* ForwardOptAllocator(std.jo* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.lq* ForwardArgBlock(std.lq* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.lr* ForwardOptBlock(std.lr* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.jz* ForwardTokenAllocatorValue(std.jz* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.jk* CopyArgAllocatorValue(std.jk* self, std.jk* _Right)
    {
        return self;
    }

    internal unsafe static std.jo* CopyOptAllocatorValue(std.jo* self, std.jo* _Right)
    {
        return self;
    }

    internal unsafe static clara.detail.Token* TokenConstIteratorGet(std.cz* self)
    {
        // Const Token iterators read the same single word as TokenIteratorGet.
        return (clara.detail.Token*)*(long*)self;
    }

    internal unsafe static clara.TextFlow.Column.iterator* IteratorConstIteratorGet(std.dr* self)
    {
        return (clara.TextFlow.Column.iterator*)*(long*)self;
    }

    internal unsafe static clara.TextFlow.Column* ColumnConstIteratorGet(std.ds* self)
    {
        return (clara.TextFlow.Column*)*(long*)self;
    }

    internal unsafe static std.km* StringAllocatorSelect(std.km* self, std.km* result, std._Nil tag)
    {
        return result;
    }

    internal unsafe static std.ls* ConvertStringBlock(std.ls* self, std.ls* _Al)
    {
        return self;
    }

    [SpecialName]
    internal unsafe static std.ls* ConstructStringAllocator(std.ls* self, std.ls* other)
    {
        return self;
    }

    internal unsafe static clara.detail.HelpColumns* HelpSource(clara.detail.HelpColumns* _Src)
    {
        return _Src;
    }

    internal unsafe static clara.detail.HelpColumns** StoreHelp(clara.detail.HelpColumns** _Dest, clara.detail.HelpColumns* _Src)
    {
        *(long*)_Dest = (long)_Src;
        return _Dest;
    }

    internal unsafe static uint* ForwardUInt(uint* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.na* ForwardNa(std.na* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void DestroyTokenWith(std.kw* _Al, clara.detail.Token* _Ptr)
    {
        fnq(_Al, _Ptr);
    }

    internal unsafe static std._Any_tag* MakeAnyTag(std._Any_tag* self, std.dq* tag)
    {
        return self;
    }

    internal unsafe static void DestroyHelpWith(std.gl* _Al, clara.detail.HelpColumns* _Ptr)
    {
        DeleteHelpColumns(_Ptr, 0u);
    }

    internal unsafe static void DestroyColumnWith(std.ld* _Al, clara.TextFlow.Column* _Ptr)
    {
        // Same teardown as DestroyColumnIn.
        TidyStringVector((std.ha*)_Ptr);
    }

    internal unsafe static std.jk* ForwardArgAllocatorRef(std.jk* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.jo* ForwardOptAllocatorRef(std.jo* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.fe* CopyStrings(std.ha* self, std.cy _First, std.cy _Last, std.fe* _Ptr)
    {
        // Copies the strings between the two iterators into storage at _Ptr.
        return UninitializedCopy(_First, _Last, _Ptr, (std.km*)self);
    }

    internal unsafe static std.km* ConvertStringAllocator(std.km* self, std.ls* _Right)
    {
        return self;
    }

    internal unsafe static clara.detail.Arg* ArgConstIteratorGet(std.dg* self)
    {
        return (clara.detail.Arg*)*(long*)self;
    }

    internal unsafe static clara.detail.Opt* OptConstIteratorGet(std.df* self)
    {
        return (clara.detail.Opt*)*(long*)self;
    }

    /// <summary>
    /// The byte difference is divided by 64 with a shift: 192 bytes gives 3 elements. A negative
    /// difference stays negative because the shift is arithmetic on long.
    /// </summary>
    internal unsafe static long HelpIteratorDistance(std.dh* self, std.di* _Right)
    {
        return (*(long*)self - *(long*)_Right) >> 6;
    }

    internal unsafe static void DestroyNb(clara.detail.nb* self)
    {
    }

    internal unsafe static long HelpConstIteratorDistance(std.di* self, std.di* _Right)
    {
        // Same shift as HelpIteratorDistance: a difference of -128 bytes gives -2.
        return (*(long*)self - *(long*)_Right) >> 6;
    }

    internal unsafe static clara.TextFlow.Column.iterator* ForwardIteratorValue(clara.TextFlow.Column.iterator* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.detail.Arg* ForwardArgValue(clara.detail.Arg* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.detail.Opt* ForwardOptValue(clara.detail.Opt* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.TextFlow.Column* ForwardColumnValue(clara.TextFlow.Column* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.detail.HelpColumns* HelpSourceMoved(clara.detail.HelpColumns* _Src)
    {
        return _Src;
    }

    /// <summary>
    /// Builds a Token in caller-owned storage. If the copy throws, the finally block runs before
    /// the exception leaves.
    /// </summary>
    internal unsafe static void ConstructTokenGuarded(std.jz* self, clara.detail.Token* _Ptr, clara.detail.Token* source)
    {
        // The flag becomes true only once construction finished or was skipped for null. Only a
        // throw leaves it false.
        bool flag = false;
        try
        {
            if (_Ptr == null)
            {
                flag = true;
                return;
            }
            dzr(_Ptr, source);
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                // This is the placement delete, which does nothing. The storage stays with the
                // caller, who must release it after the exception.
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal unsafe static void DestroyHelpIn(std.gl* self, clara.detail.HelpColumns* _Ptr)
    {
        DeleteHelpColumns(_Ptr, 0u);
    }

    internal unsafe static void DestroyColumnAt(std.ld* self, clara.TextFlow.Column* _Ptr)
    {
        TidyStringVector((std.ha*)_Ptr);
    }

    internal unsafe static std.km* ForwardStringAllocator(std.km* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.ls* ForwardStringBlock(std.ls* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Always destroys the column's contents. Bit 0 of flags also frees its 48 bytes.
    /// </summary>
    internal unsafe static void* DeleteColumn(clara.TextFlow.Column* self, uint flags)
    {
        // The contents are torn down first, whatever the flag.
        TidyStringVector((std.ha*)self);
        if ((flags & 1) != 0)
        {
            delete(self, 48uL);
        }
        // Self is returned even after it has been freed; the result must not be dereferenced when
        // bit 0 was set.
        return self;
    }

    internal unsafe static clara.detail.HelpColumns* HelpIteratorDeref(std.dh* self)
    {
        return (clara.detail.HelpColumns*)*(long*)self;
    }

    internal unsafe static std.km* CopyStringAllocatorValue(std.km* self, std.km* _Right)
    {
        return self;
    }

    internal unsafe static clara.detail.Token* ForwardTokenMoved(clara.detail.Token* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void ConstructTokenGuardedWith(std.kw* _Al, clara.detail.Token* _Ptr, clara.detail.Token* source)
    {
        // Same guard as ConstructTokenGuarded, with the allocator typed as std.kw.
        bool flag = false;
        try
        {
            if (_Ptr == null)
            {
                flag = true;
                return;
            }
            // Skipped for a null target. If it throws, flag is still false when the finally block
            // runs.
            dzr(_Ptr, source);
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                // This is the placement delete again, so the storage is not released.
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal unsafe static clara.TextFlow.Column.iterator* ForwardIteratorMoved(clara.TextFlow.Column.iterator* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.detail.Arg* ForwardArgMovedValue(clara.detail.Arg* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.detail.Opt* ForwardOptMovedValue(clara.detail.Opt* _Arg)
    {
        return _Arg;
    }

    internal unsafe static clara.TextFlow.Column* ForwardColumnMovedValue(clara.TextFlow.Column* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.km* ForwardStringAllocatorRef(std.km* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.fe* StringConstIteratorGet(std.cy* self)
    {
        return (std.fe*)*(long*)self;
    }

    internal unsafe static clara.detail.HelpColumns* ForwardHelp(clara.detail.HelpColumns* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// A null target is skipped, as in ConstructToken.
    /// </summary>
    internal unsafe static void ConstructHelpCopy(std.js* self, clara.detail.HelpColumns* _Ptr, clara.detail.HelpColumns* source)
    {
        if (_Ptr != null)
        {
            // gor receives the target and source unchanged; nothing runs for a null target.
            gor(_Ptr, source);
        }
    }

    /// <summary>
    /// Same guard pattern as ConstructTokenGuarded, applied to help columns. A throw from fql
    /// leaves the storage with the caller.
    /// </summary>
    internal unsafe static void ConstructHelpGuarded(std.js* self, clara.detail.HelpColumns* _Ptr, clara.detail.HelpColumns* source)
    {
        bool flag = false;
        try
        {
            if (_Ptr == null)
            {
                flag = true;
                return;
            }
            fql(_Ptr, source);
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal unsafe static void AssignHelp(clara.detail.HelpColumns* _Left, clara.detail.HelpColumns* _Right)
    {
        // Assignment is done entirely by AssignHelpColumns.
        AssignHelpColumns(_Left, _Right);
    }

    internal unsafe static void ConstructHelpGuardedMoved(std.js* self, clara.detail.HelpColumns* _Ptr, clara.detail.HelpColumns* source)
    {
        // Same guarded construction as ConstructHelpGuarded, for the moved-from source.
        bool flag = false;
        try
        {
            if (_Ptr == null)
            {
                flag = true;
                return;
            }
            fql(_Ptr, source);
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal unsafe static void ConstructTokenGuardedBlock(std.kw* self, clara.detail.Token* _Ptr, clara.detail.Token* source)
    {
        // Same guard as ConstructTokenGuarded, with the allocator typed as std.kw.
        bool flag = false;
        try
        {
            if (_Ptr == null)
            {
                flag = true;
                return;
            }
            dzr(_Ptr, source);
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal unsafe static void SwapStringPair(std.kk* self, std.kk* _Right)
    {
    }

    internal unsafe static clara.detail.HelpColumns* ForwardHelpValue(clara.detail.HelpColumns* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void ConstructHelpCopyWith(std.gl* _Al, clara.detail.HelpColumns* _Ptr, clara.detail.HelpColumns* source)
    {
        if (_Ptr != null)
        {
            // Same null skip as ConstructHelpCopy.
            gor(_Ptr, source);
        }
    }

    internal unsafe static clara.detail.HelpColumns* ForwardHelpMoved(clara.detail.HelpColumns* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void ConstructHelpGuardedWith(std.gl* _Al, clara.detail.HelpColumns* _Ptr, clara.detail.HelpColumns* source)
    {
        // Same guarded construction as ConstructHelpGuarded, with the allocator typed as std.gl.
        bool flag = false;
        try
        {
            if (_Ptr == null)
            {
                flag = true;
                return;
            }
            fql(_Ptr, source);
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal unsafe static clara.detail.HelpColumns* ForwardHelpMovedValue(clara.detail.HelpColumns* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void ConstructHelpGuardedMovedWith(std.gl* _Al, clara.detail.HelpColumns* _Ptr, clara.detail.HelpColumns* source)
    {
        // Same guard again; a throw from fql leaves the storage with the caller.
        bool flag = false;
        try
        {
            if (_Ptr == null)
            {
                flag = true;
                return;
            }
            fql(_Ptr, source);
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal unsafe static std.gm* ForwardGm(std.gm* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.ha* ForwardStringVector(std.ha* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void ConstructHelpCopyIn(std.gl* self, clara.detail.HelpColumns* _Ptr, clara.detail.HelpColumns* source)
    {
        if (_Ptr != null)
        {
            // Same null skip as ConstructHelpCopy.
            gor(_Ptr, source);
        }
    }

    internal unsafe static void ConstructHelpGuardedIn(std.gl* self, clara.detail.HelpColumns* _Ptr, clara.detail.HelpColumns* source)
    {
        // Same guarded construction, with self typed as std.gl.
        bool flag = false;
        try
        {
            if (_Ptr == null)
            {
                flag = true;
                return;
            }
            fql(_Ptr, source);
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal unsafe static void ConstructHelpGuardedMovedIn(std.gl* self, clara.detail.HelpColumns* _Ptr, clara.detail.HelpColumns* source)
    {
        // Same guard as ConstructHelpGuardedIn, for the moved-from source.
        bool flag = false;
        try
        {
            if (_Ptr == null)
            {
                flag = true;
                return;
            }
            fql(_Ptr, source);
            flag = true;
        }
        finally
        {
            if (!flag)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    /// <summary>
    /// The fixed text marks that a second failure happened during cleanup. Both exceptions are
    /// carried along.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// The text is passed through unchanged; callers supply the final message.
    /// </summary>
    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// The handler is added to the shared uninitializer list. It is not invoked here.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reports whether managed code may run for the current native reason code. Reason values 0 and
    /// 1 report false; any larger value reports true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // For example, reason 1 gives false and reason 2 gives true.
        byte result = ((__scrt_native_dllmain_reason <= 1) ? ((byte)0) : ((byte)1));
        return result != 0;
    }

    [SecuritySafeCritical]
    internal unsafe static int DefaultDomainCallback(void* cookie)
    {
        GC.KeepAlive(2147483647);
        // Returns 0 whatever the cookie is.
        return 0;
    }

    /// <summary>
    /// Decides whether initialization has to run. It returns true when HasPerProcess() holds and
    /// initializedPerProcess is false, or when HasNative() holds, initializedNative is false and
    /// native startup is still uninitialized. UninitializeDomainCallback restores exactly these
    /// flags, which is what allows a second pass.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldInitialize()
    {
        // For example, if HasPerProcess is true and initializedPerProcess is false, the result is
        // true before the native half is looked at, because || stops at the first true operand.
        byte result = (((HasPerProcess() && !initializedPerProcess) || (HasNative() && !initializedNative && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized)) ? ((byte)1) : ((byte)0));
        return result != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool QueryDomainFlag()
    {
        return dfk;
    }

    internal static void ResetDomainInitialized()
    {
        // With this at 0, a later OnDomainUnload skips its whole body.
        isDomainInitialized = 0;
    }

    internal static void ResetUninitialized()
    {
        // Clearing this re-arms OnDomainUnload's Interlocked.Exchange, so its body can run once
        // more.
        uninitializedFlag = 0;
    }

    internal static void ResetProcessInitialized()
    {
        // Clears the per-process flag only; loadCount is not touched.
        isProcessInitialized = false;
    }

    internal static void ResetVtableProgress()
    {
        // Assigning default clears every field of the Progress value.
        vtableInitProgress = default(CrtImplementationDetails.Progress);
    }

    internal static void ResetNativeProgress()
    {
        nativeInitProgress = default(CrtImplementationDetails.Progress);
    }

    internal static void ResetPerAppDomainProgress()
    {
        perAppDomainInitProgress = default(CrtImplementationDetails.Progress);
    }

    internal static void ResetPerProcessProgress()
    {
        perProcessInitProgress = default(CrtImplementationDetails.Progress);
    }

    /// <summary>
    /// The message is stored before DefaultDomainInitialize runs, so a failure in the
    /// default-domain step is reported with this text.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static void InitializeDefaultDomain(CrtImplementationDetails.LanguageSupport* self)
    {
        SetHandleString((gcroot*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        DefaultDomainInitialize();
    }

    /// <summary>
    /// The message is set first so that a failed registration names itself. OnDomainUnload is the
    /// handler added here.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void RegisterUninitialization(CrtImplementationDetails.LanguageSupport* self)
    {
        SetHandleString((gcroot*)self, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(OnDomainUnload);
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        // Has no guard of its own; OnDomainUnload and CleanupAfterFailure decide when it runs.
        _app_exit_callback();
    }

    /// <summary>
    /// Tears down per-domain state. It clears initializedPerProcess and initializedNative so that
    /// ShouldInitialize can return true again for a later domain.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int UninitializeDomainCallback(void* cookie)
    {
        // Exit callbacks run before any flag is cleared, so they still see the module as
        // initialized.
        _exit_callback();
        initializedPerProcess = false;
        // Native teardown happens only if initializedNativeFromCctor was set. The native startup
        // state is reset after _cexit so that a later startup can run native initialization again.
        if (initializedNativeFromCctor)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            initializedNativeFromCctor = false;
        }
        // initializedNative is cleared whether or not native teardown ran.
        initializedNative = false;
        // Returns 0 in every case.
        return 0;
    }

    /// <summary>
    /// Handler registered for domain unload. It has a reliability contract and is prepared ahead of
    /// time, so it can run during unload without JIT work.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void OnDomainUnload(object sender, EventArgs e)
    {
        // Interlocked.Exchange returns the old value, so only the first caller sees 0. The body
        // runs at most once even if unload is raised more than once or on several threads. The
        // body is skipped entirely when isDomainInitialized is 0.
        if (isDomainInitialized != 0 && Interlocked.Exchange(ref uninitializedFlag, 1) == 0)
        {
            // The decision is taken before the callbacks, as in CleanupAfterFailure. The two paths
            // must stay in step, or loadCount can reach zero twice or never.
            bool flag = Interlocked.Decrement(ref loadCount) == 0;
            // This runs for every unload that passes the guard, not only for the one that takes
            // loadCount to zero.
            RunAppExitCallback();
            if (flag)
            {
                DefaultDomainUninitialize();
            }
        }
    }

    /// <summary>
    /// Undoes one load after a failed initialization. If the cleanup itself throws, the original
    /// failure is kept as the inner exception and the cleanup failure as the nested one, so neither
    /// is lost.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal unsafe static void CleanupAfterFailure(CrtImplementationDetails.LanguageSupport* self, Exception innerException)
    {
        try
        {
            // The count is decided before the exit callbacks run. Only the caller that takes
            // loadCount to zero goes on to DefaultDomainUninitialize.
            bool flag = Interlocked.Decrement(ref loadCount) == 0;
            // Exit callbacks run even when other loads remain; only the zero case goes further.
            RunAppExitCallback();
            if (flag)
            {
                DefaultDomainUninitialize();
            }
        }
        catch (Exception exception)
        {
            // The original exception, not the cleanup exception, becomes the primary cause.
            ThrowNestedModuleLoadException(innerException, exception);
        }
        catch
        {
            // A cleanup throw that is not System.Exception has no object to attach, so null is
            // passed as the nested exception.
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Each construction allocates one GCHandle. Pair it with DestroyLanguageSupport, or the handle
    /// stays alive for the life of the process.
    /// </summary>
    [SecurityCritical]
    internal unsafe static CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
    {
        AllocateHandle((gcroot*)self);
        return self;
    }

    [SecurityCritical]
    internal unsafe static void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
    {
        // FreeHandle also zeroes the handle slot in self.
        FreeHandle((gcroot*)self);
    }

    /// <summary>
    /// Loads language support for this module. Every failure, managed or not, ends in a module-load
    /// exception. The message in that exception comes from the string last stored in self's handle,
    /// so each stage stores its own message before it runs.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal unsafe static void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
    {
        bool exchangeOccurred = false;
        // Prepares the handlers of this try in advance, so the catch blocks can run without JIT
        // work.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // This generic message stays in place unless InitializeCore stores a more specific one.
            // Whatever text is there when a throw happens is the text reported.
            SetHandleString((gcroot*)self, "The C++ module failed to load.\n");
            // The increment of loadCount and the setting of exchangeOccurred sit in the finally of
            // an empty try inside a constrained region. A thread abort therefore cannot land
            // between them. The catch blocks use the flag to decide whether the count has to be
            // given back.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // Each successful load adds one to loadCount. CleanupAfterFailure and
                // OnDomainUnload each take one back, and only the caller that brings it to zero
                // calls DefaultDomainUninitialize.
                Interlocked.Increment(ref loadCount);
                exchangeOccurred = true;
            }
            // InitializeCore runs only after the count is taken. If it throws, the catch blocks
            // undo the count before they rethrow.
            InitializeCore(self);
        }
        catch (Exception e)
        {
            // If the increment never happened, no cleanup runs. Decrementing here would push
            // loadCount below the number of live loads.
            if (exchangeOccurred)
            {
                CleanupAfterFailure(self, e);
            }
            // The message is read back from the handle, so it names the last stage that stored
            // one, not always the generic text.
            ThrowModuleLoadException(GetHandleString((gcroot*)self), e);
        }
        catch
        {
            // This catch takes throws that are not System.Exception. The cleanup is the same, but
            // no inner exception can be attached.
            if (exchangeOccurred)
            {
                CleanupAfterFailure(self, null);
            }
            ThrowModuleLoadException(GetHandleString((gcroot*)self), (Exception)null);
        }
    }

    /// <summary>
    /// Reads the string target of the GCHandle stored in the first 8 bytes of self. Valid only
    /// between AllocateHandle and FreeHandle, because converting a zero IntPtr to GCHandle throws
    /// InvalidOperationException.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static string GetHandleString(gcroot* self)
    {
        // Rebuilding a GCHandle from the stored value allocates nothing; it refers to the handle
        // AllocateHandle created.
        IntPtr intPtr = new IntPtr(*(long*)self);
        GCHandle gCHandle = (GCHandle)intPtr;
        // The cast throws InvalidCastException if the target is not a string. A null target gives
        // null.
        return (string)gCHandle.Target;
    }

    /// <summary>
    /// Replaces the handle's target. The handle stays the same and only the referenced string
    /// changes, so readers always see the latest message.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static gcroot* SetHandleString(gcroot* self, string t)
    {
        IntPtr intPtr = new IntPtr(*(long*)self);
        GCHandle gCHandle = (GCHandle)intPtr;
        // Only the target changes; the slot in self still holds the same handle value.
        gCHandle.Target = t;
        return self;
    }

    /// <summary>
    /// Frees the handle, then zeroes the slot. A second FreeHandle or a GetHandleString after this
    /// throws instead of touching a freed handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeHandle(gcroot* self)
    {
        IntPtr intPtr = new IntPtr(*(long*)self);
        GCHandle gCHandle = (GCHandle)intPtr;
        // The slot is zeroed after Free rather than before, so the handle value is still there to
        // be freed.
        gCHandle.Free();
        *(long*)self = 0L;
    }

    /// <summary>
    /// Allocates a normal-strength handle with a null target. GetHandleString returns null until
    /// SetHandleString runs.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal unsafe static gcroot* AllocateHandle(gcroot* self)
    {
        // The handle value is stored in the first 8 bytes of self, where GetHandleString,
        // SetHandleString and FreeHandle read it back.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(long*)self = (long)intPtr.ToPointer();
        return self;
    }

    /// <summary>
    /// The int count is widened to ulong. A negative count wraps: -1 becomes 2^64 - 1 elements.
    /// Callers must pass count &gt;= 0.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal unsafe static void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
    {
        // Forwards to the overload that takes a ulong count.
        __ehvec_dtor(ptr, size, (ulong)count, destructor);
    }

    /// <summary>
    /// Returns null when no handle is stored. Otherwise it returns the boxed GCHandle rebuilt from
    /// lockHandle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            // GCHandle.FromIntPtr throws InvalidOperationException for a zero value; the null
            // check above rules that out.
            return (ValueType)GCHandle.FromIntPtr(new IntPtr(lockHandle));
        }
        return null;
    }

    /// <summary>
    /// The raw handle is cleared before StoreLockObject stores the new object, so a stale handle is
    /// never paired with the new lock object.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void SetLockObject(object value)
    {
        lockHandle = null;
        StoreLockObject(value);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockInitialized()
    {
        // The lock counts as present exactly when GetLockObject returns non-null.
        byte result = ((GetLockObject() == null) ? ((byte)0) : ((byte)1));
        return result != 0;
    }

    /// <summary>
    /// Reference-counted creation of the module lock. The first reference creates the object and
    /// resets the count, so after the first call the count is 1, not stale + 1. There is no
    /// synchronization around the count itself.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockReference()
    {
        if (!IsLockInitialized())
        {
            SetLockObject(new object());
            // For example, with no lock the count is set to 0 here and then to 1 below. A second
            // call skips this block and takes it to 2.
            lockRefCount = 0;
        }
        lockRefCount++;
    }

    /// <summary>
    /// Each call must match an earlier AddLockReference. The count reaching exactly zero triggers
    /// DestroyLock; an extra release takes it negative and DestroyLock is never reached again.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLockReference()
    {
        // For example, from 2 it drops to 1 and nothing else happens. From 1 it reaches 0 and
        // DestroyLock runs.
        lockRefCount--;
        if (lockRefCount == 0)
        {
            DestroyLock();
        }
    }

    /// <summary>
    /// Assumes the lock object exists. With no object, Monitor.Enter receives null and throws
    /// ArgumentNullException; TryEnterLock avoids this.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    /// <summary>
    /// Must run on the thread that entered. Monitor.Exit on an object that thread does not hold
    /// throws SynchronizationLockException.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Returns false without locking when no lock object exists. Callers must only call TryExitLock
    /// or ExitLock if this returned true.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool flag = false;
        if (IsLockInitialized())
        {
            // EnterLock blocks until the lock is free, and true is returned only after entering.
            EnterLock();
            flag = true;
        }
        return flag;
    }

    /// <summary>
    /// Exits only when a lock object exists. Callers must have entered it first, or Monitor.Exit
    /// throws.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool flag = false;
        if (IsLockInitialized())
        {
            // Exits once, matching one earlier enter.
            ExitLock();
            flag = true;
        }
        return flag;
    }

    /// <summary>
    /// Adds a reference and then reports whether the lock exists. Each true result needs one
    /// matching UninitializeLock.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeLock()
    {
        AddLockReference();
        // AddLockReference creates the lock when it is missing, so this returns false only if no
        // lock object can be read back afterwards.
        return IsLockInitialized();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void UninitializeLock()
    {
        // One release per earlier InitializeLock; the last one destroys the lock.
        ReleaseLockReference();
    }

    /// <summary>
    /// Sets up an exit list of 256 bytes: 32 entries of 8-byte function pointers. It returns 1 only
    /// when the lock came up. On 0 the list fields keep whatever they held before.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        // InitializeLock adds a lock reference on every call, even when this function then returns
        // 0, so that reference still needs a matching UninitializeLock.
        if (InitializeLock() == flag)
        {
            // Marshal.AllocHGlobal throws OutOfMemoryException rather than returning zero, so the
            // pointer needs no null check here.
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            // The start is stored encoded. It must go through DecodePointer before it can be used
            // as an address.
            __onexitbegin_m = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            // Begin equal to end means the list holds no entries yet.
            __onexitend_m = __onexitbegin_m;
            // The capacity is counted in entries, not bytes: 256 / 8 = 32.
            __exit_list_size = 32uL;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// The same setup for the per-domain exit list. This variant returns 1 whether or not the lock
    /// came up. When the lock is missing, the three list fields are left untouched.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        bool flag = true;
        if (InitializeLock() == flag)
        {
            // 256 bytes gives room for 32 entries of 8 bytes, as in _initatexit_m.
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            // Encoded as in _initatexit_m. Decode it before dereferencing.
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    /// <summary>
    /// Module identity comes from CrtImplementationDetails.ThisModule, so tokens resolve against
    /// this assembly's module and no other.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The incoming value is a metadata token, not an address. It is resolved against this module
    /// and replaced by the real entry point.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        // The cast to int keeps only the low 32 bits, so the token must fit in 32 bits.
        RuntimeMethodHandle runtimeMethodHandle = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken);
        // GetFunctionPointer gives the native entry address of the resolved method.
        IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
        // The address is returned typed as the same kind of function pointer the token arrived in.
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
