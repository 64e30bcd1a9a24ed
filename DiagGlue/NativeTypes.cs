/*
 * Declares the native C++ types this module works with as empty structs that carry only a byte
 * size. It also declares the small enums passed to and returned by native calls. Managed code
 * never reads the structs' fields; it holds pointers to them and passes those to the imports in
 * Module1. Each Size must therefore match the native object, since sizeof, pointer arithmetic and
 * stackalloc of these types use it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
public struct PubData { }

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct CComEAccess { }

/// <summary>
/// STATUS_SUCCESS is 0, STATUS_FAIL 1 and PASSED 2; CheckLAN and ReadInfoEEprom_t test only for
/// STATUS_FAIL, so PASSED counts as not failed there.
/// </summary>
public enum status { STATUS_SUCCESS, STATUS_FAIL, PASSED }
public enum testmode { }
/// <summary>
/// Values travel to native code as their integers, Red 0, Green 1, Blue 2, so reordering the
/// members changes what ScbLib_SetFrontPanelColor receives.
/// </summary>
internal enum ScbFpColor { Red, Green, Blue }
internal enum eDevNum { eDevNumCarrier }
/// <summary>
/// checkUSB receives these as integers, Front 0 and Back 1.
/// </summary>
internal enum USBPorts { Front, Back }

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 24)] [NativeCppClass] public struct dq { }
	[StructLayout(LayoutKind.Sequential, Size = 4)] [NativeCppClass] internal struct fe { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct gg { }
	[StructLayout(LayoutKind.Sequential, Size = 24)] [NativeCppClass] internal struct hp { }
	[StructLayout(LayoutKind.Sequential, Size = 24)] [NativeCppClass] internal struct hu { }
	[StructLayout(LayoutKind.Sequential, Size = 24)] [NativeCppClass] internal struct hy
	{
		[StructLayout(LayoutKind.Sequential, Size = 16)] [NativeCppClass] internal struct _Bxty { }
	}
	[StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct hz { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct io { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct _Container_base0 { }
	[StructLayout(LayoutKind.Sequential, Size = 4)] [NativeCppClass] internal struct _Container_base12 { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct _Iterator_base0 { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] [NativeCppClass] internal struct _Iterator_base12 { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] [NativeCppClass] internal struct _Nil { }
}

namespace tinyxml2
{
	/// <summary>
	/// Pointers to these cross into managed code through the tinyxml2 functions declared in
	/// Module1; each Size must match the library's object of that name.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)] [NativeCppClass] internal struct StrPair { }
	[StructLayout(LayoutKind.Sequential, Size = 52)] [NativeCppClass] internal struct XMLNode { }
	[StructLayout(LayoutKind.Sequential, Size = 60)] [NativeCppClass] internal struct XMLElement { }
	[StructLayout(LayoutKind.Sequential, Size = 40)] [NativeCppClass] internal struct XMLAttribute { }
	[StructLayout(LayoutKind.Sequential, Size = 56)] [NativeCppClass] internal struct XMLText { }
	[StructLayout(LayoutKind.Sequential, Size = 52)] [NativeCppClass] internal struct XMLComment { }
	[StructLayout(LayoutKind.Sequential, Size = 52)] [NativeCppClass] internal struct XMLUnknown { }
	[StructLayout(LayoutKind.Sequential, Size = 444)] [NativeCppClass] internal struct XMLDocument { }
	[StructLayout(LayoutKind.Sequential, Size = 240)] [NativeCppClass] internal struct XMLPrinter { }
	[StructLayout(LayoutKind.Sequential, Size = 32)] [NativeCppClass] internal struct bc { }
	[StructLayout(LayoutKind.Sequential, Size = 52)] [NativeCppClass] internal struct bd { }
	[StructLayout(LayoutKind.Sequential, Size = 76)] [NativeCppClass] internal struct be { }
	[StructLayout(LayoutKind.Sequential, Size = 76)] [NativeCppClass] internal struct bf { }
	[StructLayout(LayoutKind.Sequential, Size = 76)] [NativeCppClass] internal struct bg { }
	[StructLayout(LayoutKind.Sequential, Size = 76)] [NativeCppClass] internal struct bh { }
	[StructLayout(LayoutKind.Sequential, Size = 52)] [NativeCppClass] internal struct bi { }
	[StructLayout(LayoutKind.Sequential, Size = 52)] [NativeCppClass] internal struct bj { }
	[StructLayout(LayoutKind.Sequential, Size = 52)] [NativeCppClass] internal struct bk { }
	[StructLayout(LayoutKind.Sequential, Size = 52)] [NativeCppClass] internal struct bl { }
	[StructLayout(LayoutKind.Sequential, Size = 52)] [NativeCppClass] internal struct bm { }
}
