/*
 * Provides low-level helpers for an XML document model held in raw memory, where elements,
 * attributes, pools, growable arrays and a printer are reached through fixed byte offsets, plus
 * routines for a small-buffer string type and its allocator. The XML code walks singly linked
 * lists of attributes and child nodes through offset fields, allocates new nodes from per-type
 * pools inside the document, and prints either to a file handle or to an in-memory character
 * buffer. A second group runs board diagnostics: it cycles the front panel colour, reads and
 * writes I2C devices, writes 32-byte records into an EEPROM, checks fans, USB ports and network
 * adapters, and runs shell commands through cmd.exe. Pointers are stored and read back as 32-bit
 * words throughout.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

internal partial class Module1
{
	/// <summary>
	/// Returns the attribute of the element whose name matches, or appends a new one with that name
	/// at the tail of the list so that attribute order is kept. The list head is the word at
	/// element+56, each attribute's next link is at +32 and its name StrPair starts at +4.
	/// </summary>
	internal static unsafe tinyxml2.XMLAttribute* tinyxml2_XMLElement__FindOrCreateAttribute_(tinyxml2.XMLElement* element, sbyte* name)
	{
		tinyxml2.XMLAttribute* last = null;
		tinyxml2.XMLAttribute* attribute = (tinyxml2.XMLAttribute*)(nint)(*(int*)((nint)element + 56));
		while (attribute != null)
		{
			sbyte* attributeName = tinyxml2_StrPair__GetStr_((tinyxml2.StrPair*)((nint)attribute + 4));
			// The pointer check lets a caller that passes the stored name string skip the byte
			// compare; strncmp with the largest int length compares the same way as a plain
			// strcmp.
			if (attributeName == name || strncmp(attributeName, name, 2147483647u) == 0)
			{
				return attribute;
			}

			last = attribute;
			attribute = (tinyxml2.XMLAttribute*)(nint)(*(int*)((nint)attribute + 32));
		}

		attribute = tinyxml2_XMLElement__CreateAttribute_(element);
		// An empty list has no tail, so the new attribute becomes the head instead.
		if (last != null)
		{
			*(int*)((nint)last + 32) = (int)(nint)attribute;
		}
		else
		{
			*(int*)((nint)element + 56) = (int)(nint)attribute;
		}

		// The name is set only after the attribute is linked, and only on the create path, so
		// found attributes keep their existing name storage.
		tinyxml2_StrPair__SetStr_((tinyxml2.StrPair*)((nint)attribute + 4), name, 0);
		return attribute;
	}

	/// <summary>
	/// Unlinks the first attribute whose name matches and frees it; a name that is not present
	/// leaves the list unchanged.
	/// </summary>
	internal static unsafe void tinyxml2_XMLElement__DeleteAttribute_(tinyxml2.XMLElement* element, sbyte* name)
	{
		tinyxml2.XMLAttribute* previous = null;
		tinyxml2.XMLAttribute* attribute = (tinyxml2.XMLAttribute*)(nint)(*(int*)((nint)element + 56));
		while (attribute != null)
		{
			sbyte* attributeName = tinyxml2_StrPair__GetStr_((tinyxml2.StrPair*)((nint)attribute + 4));
			if (name == attributeName || strncmp(name, attributeName, 2147483647u) == 0)
			{
				// The removed node's next link is copied into either the previous node or the list
				// head, so the chain stays intact before the node is freed.
				if (previous != null)
				{
					*(int*)((nint)previous + 32) = *(int*)((nint)attribute + 32);
				}
				else
				{
					*(int*)((nint)element + 56) = *(int*)((nint)attribute + 32);
				}

				// The single-argument overload releases the node itself; it runs only after
				// unlinking so no list word still points at freed memory.
				tinyxml2_XMLElement__DeleteAttribute_(attribute);
				return;
			}

			previous = attribute;
			attribute = (tinyxml2.XMLAttribute*)(nint)(*(int*)((nint)attribute + 32));
		}
	}

	/// <summary>
	/// Parses an element starting at its tag name: it skips leading whitespace, records a leading
	/// '/' as a closing tag, reads the name and attributes, and recurses into child content only
	/// for a still-open element. A null result marks a parse failure.
	/// </summary>
	internal static unsafe sbyte* tinyxml2_XMLElement__ParseDeep_(tinyxml2.XMLElement* element, sbyte* p, tinyxml2.StrPair* parentEndTag, int* curLineNumPtr)
	{
		sbyte* cursor = p;
		while (tinyxml2_XMLUtil__IsWhiteSpace_(*cursor))
		{
			// Line counting is optional; a null curLineNumPtr skips it, and only '\n' advances the
			// count, so "\r\n" counts once.
			if (curLineNumPtr != null && *cursor == '\n')
			{
				*curLineNumPtr = *curLineNumPtr + 1;
			}

			cursor = cursor + 1;
		}

		sbyte* position = cursor;
		if (*cursor == '/')
		{
			*(int*)((nint)element + 52) = 2;
			position = cursor + 1;
		}

		tinyxml2.StrPair* value = (tinyxml2.StrPair*)((nint)element + 12);
		position = tinyxml2_StrPair__ParseName_(value, position);
		// The name StrPair keeps start and end pointers at +4 and +8; equal pointers mean no name
		// was read, for example "< >", which fails the parse.
		if (*(int*)((nint)value + 4) == *(int*)((nint)value + 8))
		{
			return null;
		}

		position = tinyxml2_XMLElement__ParseAttributes_(element, position, curLineNumPtr);
		// Children are parsed only when attributes parsed, input remains and the closing-type word
		// is still zero, so a closing tag returns straight after its name and attributes.
		if (position != null && *position != 0 && *(int*)((nint)element + 52) == 0)
		{
			return tinyxml2_XMLNode__ParseDeep_((tinyxml2.XMLNode*)element, position, parentEndTag, curLineNumPtr);
		}

		return position;
	}

	/// <summary>
	/// Copies a document into target by clearing target and deep-cloning each top-level node in
	/// order; copying a document onto itself does nothing, which keeps Clear from wiping the
	/// source.
	/// </summary>
	internal static unsafe void tinyxml2_XMLDocument__DeepCopy_(tinyxml2.XMLDocument* document, tinyxml2.XMLDocument* target)
	{
		if (target != document)
		{
			tinyxml2_XMLDocument__Clear_(target);
			// Top-level nodes start at the document's first-child word at +28 and are followed
			// through each node's next-sibling word at +40.
			tinyxml2.XMLNode* node = (tinyxml2.XMLNode*)(nint)(*(int*)((nint)document + 28));
			while (node != null)
			{
				tinyxml2_XMLNode__InsertEndChild_((tinyxml2.XMLNode*)target, tinyxml2_XMLNode__DeepClone_(node, target));
				node = (tinyxml2.XMLNode*)(nint)(*(int*)((nint)node + 40));
			}
		}
	}

	internal static unsafe tinyxml2.XMLElement* tinyxml2_XMLDocument__NewElement_(tinyxml2.XMLDocument* document, sbyte* name)
	{
		// Elements come from the pool at document+140, which hands out 60-byte items; the node is
		// created unlinked, so the caller must insert it into the tree.
		tinyxml2.XMLElement* element = tinyxml2_XMLDocument__CreateUnlinkedNode_TXMLElement4__(document, (tinyxml2.bh*)((nint)document + 140));
		tinyxml2_XMLNode__SetValue_((tinyxml2.XMLNode*)element, name, false);
		return element;
	}

	internal static unsafe tinyxml2.XMLComment* tinyxml2_XMLDocument__NewComment_(tinyxml2.XMLDocument* document, sbyte* comment)
	{
		// Comments and unknown nodes share the 52-byte pool at document+368.
		tinyxml2.XMLComment* node = tinyxml2_XMLDocument__CreateUnlinkedNode_TXMLCommenta__(document, (tinyxml2.be*)((nint)document + 368));
		tinyxml2_XMLNode__SetValue_((tinyxml2.XMLNode*)node, comment, false);
		return node;
	}

	internal static unsafe tinyxml2.XMLText* tinyxml2_XMLDocument__NewText_(tinyxml2.XMLDocument* document, sbyte* text)
	{
		// Text nodes use the 56-byte pool at document+292.
		tinyxml2.XMLText* node = tinyxml2_XMLDocument__CreateUnlinkedNode_TXMLTextc__(document, (tinyxml2.bf*)((nint)document + 292));
		tinyxml2_XMLNode__SetValue_((tinyxml2.XMLNode*)node, text, false);
		return node;
	}

	internal static unsafe tinyxml2.XMLUnknown* tinyxml2_XMLDocument__NewUnknown_(tinyxml2.XMLDocument* document, sbyte* text)
	{
		tinyxml2.XMLUnknown* node = tinyxml2_XMLDocument__CreateUnlinkedNode_TXMLUnknowne__(document, (tinyxml2.be*)((nint)document + 368));
		tinyxml2_XMLNode__SetValue_((tinyxml2.XMLNode*)node, text, false);
		return node;
	}

	/// <summary>
	/// Writes one character either to the file handle at printer+64, when it is nonzero, or to the
	/// growable buffer at printer+208.
	/// </summary>
	internal static unsafe void tinyxml2_XMLPrinter__Putc_(tinyxml2.XMLPrinter* printer, sbyte ch)
	{
		uint file = (uint)(*(int*)((nint)printer + 64));
		if (file != 0u)
		{
			fputc(ch, file);
		}
		else
		{
			tinyxml2.bc* buffer = (tinyxml2.bc*)((nint)printer + 208);
			// The buffer size at +28 counts a trailing NUL, so the new character overwrites the
			// old terminator and a fresh NUL follows it. With "ab" stored as size 3, 'c' goes to
			// index 2, NUL to index 3 and the size becomes 4.
			tinyxml2_DynArray_char__EnsureCapacity_(buffer, *(int*)((nint)buffer + 28) + 1);
			int size = *(int*)((nint)buffer + 28);
			sbyte* end = (sbyte*)(nint)(*(int*)buffer + size);
			*(int*)((nint)buffer + 28) = size + 1;
			end[-1] = ch;
			end[0] = 0;
		}
	}

	/// <summary>
	/// Finishes a pending start tag: when the open-tag flag at printer+4 is set it is cleared and
	/// '&gt;' is written, and later calls write nothing until the flag is set again.
	/// </summary>
	internal static unsafe void tinyxml2_XMLPrinter__CloseElement_(tinyxml2.XMLPrinter* printer)
	{
		if (*(byte*)((nint)printer + 4) != 0)
		{
			*(sbyte*)((nint)printer + 4) = 0;
			tinyxml2_XMLPrinter__Putc_(printer, (sbyte)'>');
		}
	}

	/// <summary>
	/// True for every byte value with the high bit set, so 0x80 through 0xFF all count, while ASCII
	/// values below 0x80 do not.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool tinyxml2_XMLUtil__IsUTF8Continuation_(uint value)
	{
		return (value & 0x80) != 0;
	}

	/// <summary>
	/// Grows the array to hold count more bytes, advances the size by count and returns the address
	/// of the first new slot. With size 5 and count 3 it returns data+5 and leaves the size at 8;
	/// the new bytes are not initialised.
	/// </summary>
	internal static unsafe sbyte* tinyxml2_DynArray_int__PointerType___Push_space_(tinyxml2.bc* array, int count)
	{
		tinyxml2_DynArray_char__EnsureCapacity_(array, count + *(int*)((nint)array + 28));
		int size = *(int*)((nint)array + 28);
		int start = size + *(int*)array;
		*(int*)((nint)array + 28) = size + count;
		return (sbyte*)(nint)start;
	}

	/// <summary>
	/// Frees the data block only once it has moved off the inline storage that starts at array+4,
	/// since the inline storage lives inside the object itself.
	/// </summary>
	internal static unsafe void tinyxml2_DynArray_int__PointerType__0___dtor_0_0_(tinyxml2.bc* array)
	{
		uint data = (uint)(*(int*)array);
		if ((int)data != (nint)array + 4)
		{
			FreeBuffer(data);
		}
	}

	/// <summary>
	/// Starts with the data pointer aimed at the inline storage at +4, a capacity of 20 at +24 and
	/// a size of 0 at +28, so no heap allocation happens until the array grows past 20.
	/// </summary>
	internal static unsafe tinyxml2.bc* tinyxml2_DynArray_int__PointerType_0__DynArray_(tinyxml2.bc* array)
	{
		*(int*)array = (int)((nint)array + 4);
		*(int*)((nint)array + 24) = 20;
		*(int*)((nint)array + 28) = 0;
		return array;
	}

	internal static unsafe void tinyxml2_MemPoolT_48___dtor_0_(tinyxml2.bd* array)
	{
		uint data = (uint)(*(int*)array);
		if ((int)data != (nint)array + 4)
		{
			FreeBuffer(data);
		}
	}

	/// <summary>
	/// Same inline layout with the capacity at +44 set to 10 and the size at +48 set to 0.
	/// </summary>
	internal static unsafe tinyxml2.bd* tinyxml2_MemPoolT_48__MemPoolT_(tinyxml2.bd* array)
	{
		*(int*)array = (int)((nint)array + 4);
		*(int*)((nint)array + 44) = 10;
		*(int*)((nint)array + 48) = 0;
		return array;
	}

	/// <summary>
	/// Only lowers the live-object count at pool+72; the memory is not released here.
	/// </summary>
	internal static unsafe void tinyxml2_MemPoolT_52___FreeObject_(tinyxml2.be* pool)
	{
		*(int*)((nint)pool + 72) = *(int*)((nint)pool + 72) + -1;
	}

	/// <summary>
	/// Pushes mem onto the pool's free list, whose head is at pool+56, by storing the old head in
	/// mem's first word, and lowers the count at +60; a null mem changes nothing.
	/// </summary>
	internal static unsafe void tinyxml2_MemPoolT_52___SetTracked_(tinyxml2.be* pool, void* mem)
	{
		if (mem != null)
		{
			*(int*)((nint)pool + 60) = *(int*)((nint)pool + 60) + -1;
			*(int*)mem = *(int*)((nint)pool + 56);
			*(int*)((nint)pool + 56) = (int)(nint)mem;
		}
	}

	/// <summary>
	/// The fixed item size that this pool type hands out; the 56, 40 and 60 pools below follow the
	/// same pattern.
	/// </summary>
	internal static unsafe int tinyxml2_MemPoolT_52___ItemSize_(tinyxml2.be* pool)
	{
		return 52;
	}

	internal static unsafe void tinyxml2_MemPoolT_56___FreeObject_(tinyxml2.bf* pool)
	{
		*(int*)((nint)pool + 72) = *(int*)((nint)pool + 72) + -1;
	}

	internal static unsafe void tinyxml2_MemPoolT_56___SetTracked_(tinyxml2.bf* pool, void* mem)
	{
		if (mem != null)
		{
			*(int*)((nint)pool + 60) = *(int*)((nint)pool + 60) + -1;
			*(int*)mem = *(int*)((nint)pool + 56);
			*(int*)((nint)pool + 56) = (int)(nint)mem;
		}
	}

	internal static unsafe int tinyxml2_MemPoolT_56___ItemSize_(tinyxml2.bf* pool)
	{
		return 56;
	}

	internal static unsafe void tinyxml2_MemPoolT_40___FreeObject_(tinyxml2.bg* pool)
	{
		*(int*)((nint)pool + 72) = *(int*)((nint)pool + 72) + -1;
	}

	internal static unsafe void tinyxml2_MemPoolT_40___SetTracked_(tinyxml2.bg* pool, void* mem)
	{
		if (mem != null)
		{
			*(int*)((nint)pool + 60) = *(int*)((nint)pool + 60) + -1;
			*(int*)mem = *(int*)((nint)pool + 56);
			*(int*)((nint)pool + 56) = (int)(nint)mem;
		}
	}

	internal static unsafe int tinyxml2_MemPoolT_40___ItemSize_(tinyxml2.bg* pool)
	{
		return 40;
	}

	internal static unsafe void tinyxml2_MemPoolT_60___FreeObject_(tinyxml2.bh* pool)
	{
		*(int*)((nint)pool + 72) = *(int*)((nint)pool + 72) + -1;
	}

	internal static unsafe void tinyxml2_MemPoolT_60___SetTracked_(tinyxml2.bh* pool, void* mem)
	{
		if (mem != null)
		{
			*(int*)((nint)pool + 60) = *(int*)((nint)pool + 60) + -1;
			*(int*)mem = *(int*)((nint)pool + 56);
			*(int*)((nint)pool + 56) = (int)(nint)mem;
		}
	}

	internal static unsafe int tinyxml2_MemPoolT_60___ItemSize_(tinyxml2.bh* pool)
	{
		return 60;
	}

	/// <summary>
	/// The element count is kept at array+48.
	/// </summary>
	internal static unsafe int tinyxml2_DynArray_XMLNode__PointerType_0___Size_(tinyxml2.bi* array)
	{
		return *(int*)((nint)array + 48);
	}

	/// <summary>
	/// Elements are 4-byte node pointers, so slot i lives at data + i*4; the index is not
	/// range-checked.
	/// </summary>
	internal static unsafe tinyxml2.XMLNode** tinyxml2_DynArray_XMLNode__PointerType_0___Ptr_(tinyxml2.bi* array, int i)
	{
		return (tinyxml2.XMLNode**)(nint)(i * 4 + *(int*)array);
	}

	/// <summary>
	/// Frees only a data block that has left the inline storage at +4, as with the other arrays in
	/// this file.
	/// </summary>
	internal static unsafe void tinyxml2_DynArray_XMLNode__PointerType__0___dtor_0_0_(tinyxml2.bi* array)
	{
		uint data = (uint)(*(int*)array);
		if ((int)data != (nint)array + 4)
		{
			FreeBuffer(data);
		}
	}

	/// <summary>
	/// Starts empty on the inline storage with a capacity of 10.
	/// </summary>
	internal static unsafe tinyxml2.bi* tinyxml2_DynArray_XMLNode__PointerType_0__DynArray_XMLNode__PointerType__0___(tinyxml2.bi* array)
	{
		*(int*)array = (int)((nint)array + 4);
		*(int*)((nint)array + 44) = 10;
		*(int*)((nint)array + 48) = 0;
		return array;
	}

	/// <summary>
	/// True when the word at +48 is zero; this holds right after construction, because the
	/// constructor below clears that word.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool tinyxml2_MemPoolT_64___NoTracking_(tinyxml2.bj* array)
	{
		return *(int*)((nint)array + 48) == 0;
	}

	internal static unsafe void tinyxml2_MemPoolT_64___dtor_0_(tinyxml2.bj* array)
	{
		uint data = (uint)(*(int*)array);
		if ((int)data != (nint)array + 4)
		{
			FreeBuffer(data);
		}
	}

	/// <summary>
	/// The 64, 68, 72 and 76 variants below all use the same layout: data pointer at +0, inline
	/// storage at +4, capacity 10 at +44 and count 0 at +48.
	/// </summary>
	internal static unsafe tinyxml2.bj* tinyxml2_MemPoolT_64__MemPoolT_64__(tinyxml2.bj* array)
	{
		*(int*)array = (int)((nint)array + 4);
		*(int*)((nint)array + 44) = 10;
		*(int*)((nint)array + 48) = 0;
		return array;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool tinyxml2_MemPoolT_68___NoTracking_(tinyxml2.bk* array)
	{
		return *(int*)((nint)array + 48) == 0;
	}

	internal static unsafe void tinyxml2_MemPoolT_68___dtor_0_(tinyxml2.bk* array)
	{
		uint data = (uint)(*(int*)array);
		if ((int)data != (nint)array + 4)
		{
			FreeBuffer(data);
		}
	}

	internal static unsafe tinyxml2.bk* tinyxml2_MemPoolT_68__MemPoolT_68__(tinyxml2.bk* array)
	{
		*(int*)array = (int)((nint)array + 4);
		*(int*)((nint)array + 44) = 10;
		*(int*)((nint)array + 48) = 0;
		return array;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool tinyxml2_MemPoolT_72___NoTracking_(tinyxml2.bl* array)
	{
		return *(int*)((nint)array + 48) == 0;
	}

	internal static unsafe void tinyxml2_MemPoolT_72___dtor_0_(tinyxml2.bl* array)
	{
		uint data = (uint)(*(int*)array);
		if ((int)data != (nint)array + 4)
		{
			FreeBuffer(data);
		}
	}

	internal static unsafe tinyxml2.bl* tinyxml2_MemPoolT_72__MemPoolT_72__(tinyxml2.bl* array)
	{
		*(int*)array = (int)((nint)array + 4);
		*(int*)((nint)array + 44) = 10;
		*(int*)((nint)array + 48) = 0;
		return array;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool tinyxml2_MemPoolT_76___NoTracking_(tinyxml2.bm* array)
	{
		return *(int*)((nint)array + 48) == 0;
	}

	internal static unsafe void tinyxml2_MemPoolT_76___dtor_0_(tinyxml2.bm* array)
	{
		uint data = (uint)(*(int*)array);
		if ((int)data != (nint)array + 4)
		{
			FreeBuffer(data);
		}
	}

	internal static unsafe tinyxml2.bm* tinyxml2_MemPoolT_76__MemPoolT_76_(tinyxml2.bm* array)
	{
		*(int*)array = (int)((nint)array + 4);
		*(int*)((nint)array + 44) = 10;
		*(int*)((nint)array + 48) = 0;
		return array;
	}

	internal static void module__noop_0_() { }

	internal static unsafe void delete(void* pointer, void* place) { }

	internal static unsafe void* @new(uint size, void* where) { return where; }

	internal static void module__noop_1_() { }

	/// <summary>
	/// Compares count bytes as unsigned values, so 0x80 ranks above 'a'; the first differing byte
	/// decides -1 or 1, and a count of 0 returns 0.
	/// </summary>
	internal static unsafe int std_char_traits_char__compare_(sbyte* first1, sbyte* first2, uint count)
	{
		for (; count != 0u; count--, first1++, first2++)
		{
			byte left = *(byte*)first1;
			byte right = *(byte*)first2;
			if (left < right)
			{
				return -1;
			}

			if (left > right)
			{
				return 1;
			}
		}

		return 0;
	}

	/// <summary>
	/// Counts bytes up to the first NUL; the input must be NUL-terminated.
	/// </summary>
	internal static unsafe uint std_char_traits_char__length_(sbyte* first)
	{
		sbyte* cursor = first;
		while (*cursor != 0)
		{
			cursor = cursor + 1;
		}

		return (uint)(int)((nint)cursor - (nint)first);
	}

	internal static unsafe sbyte* std_char_traits_char__move_(sbyte* first1, sbyte* first2, uint count)
	{
		// A zero count returns before memmove, so the pointers are never used in that case.
		if (count == 0u)
		{
			return first1;
		}

		return (sbyte*)memmove((void*)first1, (void*)first2, count);
	}

	internal static unsafe void std_char_traits_char__assign_(sbyte* left, sbyte* right)
	{
		*left = *right;
	}

	internal static unsafe void std__Iterator_base0___Adopt_(std._Iterator_base0* iterator, void* container) { }

	/// <summary>
	/// The copy gets a cleared first word instead of other's value, so a copied container never
	/// shares the original's iterator link.
	/// </summary>
	internal static unsafe std._Container_base12* std__Container_base12__copy_ctor_(std._Container_base12* self, std._Container_base12* other)
	{
		*(int*)self = 0;
		return self;
	}

	/// <summary>
	/// A null parent leaves the iterator's link word unchanged.
	/// </summary>
	internal static unsafe void std__Iterator_base12___Adopt_(std._Iterator_base12* iterator, std._Container_base12* parent)
	{
		if (parent != null)
		{
			*(int*)iterator = *(int*)parent;
		}
	}

	/// <summary>
	/// Allocates count*size bytes. Blocks of 4096 bytes or more, when aligned allocation is
	/// requested, are over-allocated and aligned to 32 bytes, with the raw pointer stored just
	/// below the returned address so deallocation can recover it. A count of zero returns null.
	/// </summary>
	internal static unsafe void* std__Allocate_0___Align_0_(uint count, uint size, [MarshalAs(UnmanagedType.U1)] bool tryAlignedAllocation)
	{
		if (count == 0u)
		{
			return null;
		}

		// Rejects products that would overflow 32 bits before the multiply happens.
		if (uint.MaxValue / size < count)
		{
			std___Xbad_alloc();
		}

		void* result;
		uint bytes = count * size;
		if (tryAlignedAllocation && 4096u <= bytes)
		{
			// 35 extra bytes cover up to 31 bytes of alignment padding plus the 4-byte word that
			// holds the raw pointer; the next check catches this sum wrapping.
			uint blockSize = bytes + 35u;
			if (blockSize <= bytes)
			{
				std___Xbad_alloc();
			}

			uint raw = (uint)@new(blockSize);
			if (raw == 0u)
			{
				_invalid_parameter_noinfo_noreturn();
			}

			// Rounding raw+35 down to a multiple of 32 leaves an offset between 4 and 35. With raw
			// 0x1000 the result is 0x1020, offset 32; with raw 0x101C it is also 0x1020, offset 4,
			// which still leaves room for the stored word.
			result = (void*)(nint)((raw + 35u) & ~31u);
			*(int*)((nint)result - 4) = (int)raw;
		}
		else
		{
			result = @new(bytes);
			if (result == null)
			{
				_invalid_parameter_noinfo_noreturn();
			}
		}

		return result;
	}

	/// <summary>
	/// Reverses the big-block case of the allocator: blocks of 4096 bytes or more must be 32-byte
	/// aligned and carry a raw pointer 4 to 35 bytes below them, and the raw pointer is what gets
	/// freed.
	/// </summary>
	internal static unsafe void std__Deallocate_0___Align_0_(void* pointer, uint count, uint size)
	{
		if (count > uint.MaxValue / size)
		{
			_invalid_parameter_noinfo_noreturn();
		}

		// The size test here does not look at whether aligned allocation was requested, so the two
		// routines agree only when every allocation of 4096 bytes or more took the aligned path.
		if (4096u <= count * size)
		{
			if (((nint)pointer & 31) != 0)
			{
				_invalid_parameter_noinfo_noreturn();
			}

			uint raw = (uint)(*(int*)((nint)pointer - 4));
			if (!(raw < (nuint)(nint)pointer))
			{
				_invalid_parameter_noinfo_noreturn();
			}

			uint offset = (uint)(int)((nint)pointer - (int)raw);
			if (4u > offset)
			{
				_invalid_parameter_noinfo_noreturn();
			}

			if (offset > 35u)
			{
				_invalid_parameter_noinfo_noreturn();
			}

			pointer = (void*)(nint)raw;
		}

		delete(pointer);
	}

	internal static unsafe std.gg* std_gg__copy_ctor_(std.gg* self, std.gg* other)
	{
		return self;
	}

	/// <summary>
	/// Reads the value stored in the word at access+8.
	/// </summary>
	internal static unsafe uint CComEAccess__GetValue_(CComEAccess* access)
	{
		return (uint)(*(int*)((nint)access + 8));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool SemAccessPCI([MarshalAs(UnmanagedType.U1)] bool enable)
	{
		return true;
	}

	/// <summary>
	/// Runs one pass through red, green and blue, holding each colour for 600 ms, and leaves the
	/// panel blue.
	/// </summary>
	internal static unsafe void BlinkFrontLED_thread()
	{
		ScbLib_SetFrontPanelColor(gpScbLib, ScbFpColor.Red);
		Sleep(600u);
		ScbLib_SetFrontPanelColor(gpScbLib, ScbFpColor.Green);
		Sleep(600u);
		ScbLib_SetFrontPanelColor(gpScbLib, ScbFpColor.Blue);
		Sleep(600u);
	}

	/// <summary>
	/// Runs FanTest on the carrier device with fixed parameters and returns its status unchanged.
	/// </summary>
	internal static status CarrierFanTest_t()
	{
		return FanTest(eDevNum.eDevNumCarrier, 240, 96, 30f, 1, 2000);
	}

	/// <summary>
	/// Maps register codes 1, 2 and 3 to 2.5, 5 and 8; every other code gives 0.
	/// </summary>
	internal static float getLinkSpeed(int regval)
	{
		switch (regval)
		{
			case 1:
				return 2.5f;
			case 2:
				return 5f;
			case 3:
				return 8f;
		}

		return 0f;
	}

	/// <summary>
	/// Reads one byte into portval through ReadI2C with fixed bus, device and register arguments.
	/// </summary>
	internal static unsafe status K2pReadPortExpander(byte* portval)
	{
		return ReadI2C(2u, 74, 0, portval, 1u);
	}

	/// <summary>
	/// Runs cmd.exe with cmdStr as its arguments in a hidden window and returns the output, then
	/// the error text, each prefixed with two spaces and stripped of line breaks, so "a\r\nb\r\n"
	/// becomes "  ab". An empty command returns an error string and starts nothing.
	/// </summary>
	internal static string RunShellCmd(string cmdStr)
	{
		string output = "";
		if (cmdStr == "")
		{
			return "ERROR:  Commandline empty";
		}

		Process process = new Process();
		ProcessStartInfo startInfo = new ProcessStartInfo();
		startInfo.WindowStyle = ProcessWindowStyle.Hidden;
		startInfo.FileName = "cmd.exe";
		startInfo.UseShellExecute = false;
		startInfo.RedirectStandardOutput = true;
		startInfo.RedirectStandardError = true;
		startInfo.Arguments = cmdStr;
		startInfo.CreateNoWindow = true;
		process.StartInfo = startInfo;
		process.Start();
		// Errors are read alongside the output, so a command that fills the error pipe first
		// does not wait on a reader that is still at the output.
		Task<string> errorRead = process.StandardError.ReadToEndAsync();
		// Output is read on this thread while the error text is read asynchronously; both pipes
		// are drained before WaitForExit so the child cannot stall on a full pipe.
		string standardOutput = process.StandardOutput.ReadToEnd();
		string standardError = errorRead.Result;
		process.WaitForExit();
		if (standardOutput != "")
		{
			output = "  " + standardOutput.Replace("\n", "").Replace("\r", "");
		}

		if (standardError != "")
		{
			output = output + "  " + standardError.Replace("\n", "").Replace("\r", "");
		}

		return output;
	}

	/// <summary>
	/// Works the same as RunShellCmd except that CreateNoWindow is false.
	/// </summary>
	internal static string RunShellCmd2(string cmdStr)
	{
		string output = "";
		if (cmdStr == "")
		{
			return "ERROR:  Commandline empty";
		}

		Process process = new Process();
		ProcessStartInfo startInfo = new ProcessStartInfo();
		startInfo.WindowStyle = ProcessWindowStyle.Hidden;
		startInfo.FileName = "cmd.exe";
		startInfo.UseShellExecute = false;
		startInfo.RedirectStandardOutput = true;
		startInfo.RedirectStandardError = true;
		startInfo.Arguments = cmdStr;
		startInfo.CreateNoWindow = false;
		process.StartInfo = startInfo;
		process.Start();
		Task<string> errorRead = process.StandardError.ReadToEndAsync();
		string standardOutput = process.StandardOutput.ReadToEnd();
		string standardError = errorRead.Result;
		process.WaitForExit();
		if (standardOutput != "")
		{
			output = "  " + standardOutput.Replace("\n", "").Replace("\r", "");
		}

		if (standardError != "")
		{
			output = output + "  " + standardError.Replace("\n", "").Replace("\r", "");
		}

		return output;
	}

	/// <summary>
	/// Collects adapters whose name contains PortName or, failing that, whose description contains
	/// DevName once spaces are removed from both; an empty PortName or DevName disables that test.
	/// The result is trimmed to the match count, and the fixed array holds up to 100 matches.
	/// </summary>
	internal static NetworkInterface[] GetLANInfo(string PortName, string DevName)
	{
		NetworkInterface[] matches = new NetworkInterface[100];
		int count = 0;
		foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
		{
			// The name match is tried first, so an adapter matching both tests is added only once.
			if (adapter.Name.Contains(PortName) && PortName != "")
			{
				matches[count] = adapter;
				count = count + 1;
			}
			else if (adapter.Description.Replace(" ", string.Empty).Contains(DevName.Replace(" ", string.Empty)) && DevName != "")
			{
				matches[count] = adapter;
				count = count + 1;
			}
		}

		Array.Resize(ref matches, count);
		return matches;
	}

	/// <summary>
	/// Formats the physical address as uppercase hex pairs joined by colons; bytes {0x0A, 0xFF}
	/// give "0A:FF", and an adapter with no address gives "".
	/// </summary>
	internal static string GetMacAddress(NetworkInterface adapter)
	{
		byte[] bytes = adapter.GetPhysicalAddress().GetAddressBytes();
		string address = "";
		for (int index = 0; index < bytes.Length; index++)
		{
			address = address + bytes[index].ToString("X2");
			if (index != bytes.Length - 1)
			{
				address = address + ":";
			}
		}

		return address;
	}

	/// <summary>
	/// Builds the same colon-separated hex string from the physical address as GetMacAddress.
	/// </summary>
	internal static string GetIfIndex(NetworkInterface adapter)
	{
		byte[] bytes = adapter.GetPhysicalAddress().GetAddressBytes();
		string address = "";
		for (int index = 0; index < bytes.Length; index++)
		{
			address = address + bytes[index].ToString("X2");
			if (index != bytes.Length - 1)
			{
				address = address + ":";
			}
		}

		return address;
	}

	/// <summary>
	/// Takes the first IPv4 unicast address of the adapter; if there is none, IPDat keeps the
	/// caller's value and that value's text is what gets checked.
	/// </summary>
	internal static status GetIPAddress(NetworkInterface adapter, ref IPAddress IPDat, ref string IPString)
	{
		foreach (UnicastIPAddressInformation information in adapter.GetIPProperties().UnicastAddresses)
		{
			if (information.Address.AddressFamily == AddressFamily.InterNetwork)
			{
				IPDat = information.Address;
				break;
			}
		}

		IPString = IPDat.ToString();
		if (IPString != "" && IPString != "0.0.0.0")
		{
			return status.STATUS_SUCCESS;
		}

		return status.STATUS_FAIL;
	}

	/// <summary>
	/// Checks two adapters, each identified by description and passed an expected speed value; both
	/// checks always run, and the result fails if either one fails.
	/// </summary>
	internal static status CheckLAN_t()
	{
		int failures = 0;
		if (CheckLAN("Intel(R) Ethernet Converged Network Adapter X550-T2", 10000) == status.STATUS_FAIL)
		{
			failures = 1;
		}

		if (CheckLAN("Intel(R) I211 Gigabit Network Connection", 1000) == status.STATUS_FAIL)
		{
			failures = failures + 1;
		}

		return failures == 0 ? status.STATUS_SUCCESS : status.STATUS_FAIL;
	}

	/// <summary>
	/// Writes each BoardInfo string into its own 32-byte record at record*32 on a fixed I2C device,
	/// one byte per call with a 10 ms pause before each write. After the terminating NUL the rest
	/// of the record is filled with zeros, and a string longer than 31 characters is cut to 32
	/// bytes with no NUL. Returns true only if every write succeeded.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ProgramInfoEEprom_t(string[] BoardInfo, int listsize)
	{
		int failures = 0;
		for (int record = 0; record < listsize; record++)
		{
			IntPtr buffer = Marshal.StringToHGlobalAnsi(BoardInfo[record]);
			sbyte* text = (sbyte*)buffer.ToPointer();
			bool terminated = false;
			int address = record * 32;
			for (int index = 0; index < 32; index++, address++)
			{
				Sleep(10u);
				sbyte value = 0;
				if (!terminated)
				{
					value = text[index];
					// Once the NUL is seen, the source string is not read again, so bytes past its
					// end are never touched.
					terminated = value == 0;
				}

				if (WriteI2C(2u, 162, (byte)address, (byte)value, 1u) == status.STATUS_FAIL)
				{
					failures = failures + 1;
				}
			}

			/// <summary>
			/// Each unmanaged copy is freed after its record, even when some writes failed.
			/// </summary>
			Marshal.FreeHGlobal(buffer);
		}

		return failures == 0;
	}

	internal static status CheckUSBDevsFront_t()
	{
		return checkUSB(USBPorts.Front);
	}

	internal static status CheckUSBDevsBack_t()
	{
		return checkUSB(USBPorts.Back);
	}

	internal static unsafe tinyxml2.XMLElement* tinyxml2_XMLNode__FirstChildElement_const_(tinyxml2.XMLNode* node, sbyte* name)
	{
		return tinyxml2_XMLNode__FirstChildElement_(node, name);
	}

	internal static unsafe tinyxml2.XMLElement* tinyxml2_XMLNode__LastChildElement_const_(tinyxml2.XMLNode* node, sbyte* name)
	{
		return tinyxml2_XMLNode__LastChildElement_(node, name);
	}

	internal static unsafe std.dq* std_string__append_(std.dq* self, sbyte* ptr)
	{
		return std_string__append_(self, ptr, std_char_traits_char__length_(ptr));
	}

	/// <summary>
	/// Appends the whole of right: position 0 with the largest count, which the callee is expected
	/// to clamp to right's length.
	/// </summary>
	internal static unsafe std.dq* std_string__append_(std.dq* self, std.dq* right)
	{
		return std_string__append_(self, right, 0u, uint.MaxValue);
	}

	internal static unsafe std.dq* std_string__assign_operator_(std.dq* self, sbyte* ptr)
	{
		return std_string__assign_(self, ptr, std_char_traits_char__length_(ptr));
	}

	/// <summary>
	/// Move-assigns: self's storage is released first, then right's contents or heap pointer are
	/// taken over; self-assignment is skipped so a string is never emptied into itself.
	/// </summary>
	internal static unsafe std.dq* std_string__assign_operator_(std.dq* self, std.dq* right)
	{
		if (self != right)
		{
			std_string__Tidy_(self, true, 0u);
			std_string__Assign_rv_(self, right);
		}

		return self;
	}

	internal static unsafe void std_hp__dtor_(std.hp* self) { }

	internal static unsafe void std_hu__dtor_(std.hu* self) { }

	internal static unsafe void std_hy__dtor_(std.hy* self) { }

	internal static unsafe void std_hy_Bxty__dtor_(std.hy._Bxty* self) { }

	internal static unsafe std.hz* std_hz__Select_on_copy_(std.hz* self, std.hz* result, std._Nil nil)
	{
		return result;
	}

	internal static unsafe uint* std_hp__Mysize_(std.hp* self)
	{
		return (uint*)((nint)self + 16);
	}

	internal static unsafe std.hz* std_hp__Getal_(std.hp* self)
	{
		return (std.hz*)self;
	}

	internal static unsafe std.hz* std_hp__Getal_const_(std.hp* self)
	{
		return (std.hz*)self;
	}

	internal static unsafe void std_hp__Init_(std.hp* self, std.hz* allocator) { }

	/// <summary>
	/// Compares the common prefix first and, if it matches, the shorter string ranks lower. For
	/// "abc" against "ab" the first two bytes match and the larger size returns 1.
	/// </summary>
	internal static unsafe int std_string__Traits_compare_(sbyte* left, uint leftSize, sbyte* right, uint rightSize)
	{
		uint count = leftSize >= rightSize ? rightSize : leftSize;
		if (count != 0u)
		{
			int result = std_char_traits_char__compare_(left, right, count);
			if (result != 0)
			{
				return result;
			}
		}

		if (leftSize < rightSize)
		{
			return -1;
		}

		return leftSize > rightSize ? 1 : 0;
	}

	internal static unsafe uint std_string__size_(std.dq* self)
	{
		return (uint)(*(int*)((nint)self + 16));
	}

	/// <summary>
	/// A capacity at +20 of 16 or more means the text is on the heap and the first word points to
	/// it; otherwise the text sits inline at the start of the object. End is that data pointer plus
	/// the size at +16.
	/// </summary>
	internal static unsafe std.fe* std_string__end_(std.dq* self, std.fe* result)
	{
		sbyte* data = 16u <= (uint)(*(int*)((nint)self + 20)) ? (sbyte*)(nint)(*(int*)self) : (sbyte*)self;
		*(int*)result = (int)((nint)data + *(int*)((nint)self + 16));
		return result;
	}

	internal static unsafe std.fe* std_string__begin_(std.dq* self, std.fe* result)
	{
		sbyte* data = 16u <= (uint)(*(int*)((nint)self + 20)) ? (sbyte*)(nint)(*(int*)self) : (sbyte*)self;
		*(int*)result = (int)(nint)data;
		return result;
	}

	internal static unsafe std.dq* std_string__assign_(std.dq* self, sbyte* ptr)
	{
		return std_string__assign_(self, ptr, std_char_traits_char__length_(ptr));
	}

	internal static unsafe std.dq* std_string__append_operator_(std.dq* self, std.dq* right)
	{
		return std_string__append_(self, right, 0u, uint.MaxValue);
	}

	/// <summary>
	/// Moves right into self. Short strings, with capacity under 16, are copied byte for byte
	/// including the NUL (size+1 bytes); long strings hand over their heap pointer and right's
	/// pointer word is cleared so the buffer has one owner. Size and capacity then follow, and
	/// right is reset to empty.
	/// </summary>
	internal static unsafe void std_string__Assign_rv_(std.dq* self, std.dq* right)
	{
		if ((uint)(*(int*)((nint)right + 20)) < 16u)
		{
			uint length = (uint)(*(int*)((nint)right + 16) + 1);
			if (length != 0u)
			{
				memmove((void*)self, (void*)right, length);
			}
		}
		else
		{
			if (self != null)
			{
				*(int*)self = *(int*)right;
			}

			*(int*)right = 0;
		}

		*(int*)((nint)self + 16) = *(int*)((nint)right + 16);
		*(int*)((nint)self + 20) = *(int*)((nint)right + 20);
		std_string__Tidy_(right, false, 0u);
	}

	internal static unsafe std.hz* std_hu__Get_first_(std.hu* self)
	{
		return (std.hz*)self;
	}

	internal static unsafe std.hz* std_hu__Get_first_const_(std.hu* self)
	{
		return (std.hz*)self;
	}

	internal static unsafe std.fe* std_fe__ctor_(std.fe* self, sbyte* argument, std._Container_base0* owner)
	{
		*(int*)self = (int)(nint)argument;
		return self;
	}

	internal static unsafe std.io* std_io__copy_ctor_(std.io* self, std.io* other)
	{
		return self;
	}

	/// <summary>
	/// Strings allocate in single bytes, so count is both the element count and the byte count
	/// passed to the aligned deallocator.
	/// </summary>
	internal static unsafe void std_hz__deallocate_(std.hz* self, sbyte* ptr, uint count)
	{
		std__Deallocate_0___Align_0_((void*)ptr, count, 1u);
	}

	internal static unsafe sbyte* std_hz__address_(std.hz* self, sbyte* value)
	{
		return value;
	}

	/// <summary>
	/// The reserved capacity lives at +20, next to the size at +16; a value below 16 means the
	/// inline buffer is in use.
	/// </summary>
	internal static unsafe uint* std_hp__Myres_(std.hp* self)
	{
		return (uint*)((nint)self + 20);
	}

	internal static unsafe uint* std_hp__Mysize_const_(std.hp* self)
	{
		return (uint*)((nint)self + 16);
	}

	internal static unsafe std.hy._Bxty* std_hp__Bx_(std.hp* self)
	{
		return (std.hy._Bxty*)self;
	}

	internal static unsafe std.hy* std_hp__Get_second_(std.hp* self)
	{
		return (std.hy*)self;
	}

	internal static unsafe std.hy* std_hp__Get_second_const_(std.hp* self)
	{
		return (std.hy*)self;
	}
}
