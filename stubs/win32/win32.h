/* Shared by the win32 stand-in's files: Windows' types as far as the P/Invoked calls use them,
   and the state folder (STUBS_STATE_DIR) where the stand-in keeps what a Windows machine would. */
#ifndef WIN32STUB_H
#define WIN32STUB_H
#include <stdint.h>
#include <stdio.h>
#include <uchar.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;

/* Path of a file in the state folder; returns buf. */
char *stub_state_path(char *buf, size_t size, const char *name);
/* Appends one line to a record file in the state folder. */
void stub_record(const char *name, const char *fmt, ...);
/* UTF-16 (what Windows' W functions take) to and from UTF-8. */
void stub_from_utf16(const char16_t *src, char *dst, size_t size);
int stub_to_utf16(const char *src, char16_t *dst, size_t count);
#endif
