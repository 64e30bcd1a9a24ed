/* Win32 stand-in: the state folder and text helpers that the other files share. */
#include <stdarg.h>
#include <stdlib.h>
#include <string.h>
#include "win32.h"

char *stub_state_path(char *buf, size_t size, const char *name)
{
	const char *dir = getenv("STUBS_STATE_DIR");
	snprintf(buf, size, "%s/%s", dir ? dir : ".", name);
	return buf;
}

void stub_record(const char *name, const char *fmt, ...)
{
	char path[4096];
	FILE *f = fopen(stub_state_path(path, sizeof path, name), "a");
	va_list ap;
	if (!f)
		return;
	va_start(ap, fmt);
	vfprintf(f, fmt, ap);
	va_end(ap);
	fputc('\n', f);
	fclose(f);
}

void stub_from_utf16(const char16_t *src, char *dst, size_t size)
{
	size_t n = 0;
	for (; src && *src && n + 4 < size; src++) {
		unsigned c = *src;
		if (c < 0x80)
			dst[n++] = (char)c;
		else if (c < 0x800) {
			dst[n++] = (char)(0xC0 | (c >> 6));
			dst[n++] = (char)(0x80 | (c & 0x3F));
		} else {
			dst[n++] = (char)(0xE0 | (c >> 12));
			dst[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
			dst[n++] = (char)(0x80 | (c & 0x3F));
		}
	}
	dst[n] = 0;
}

int stub_to_utf16(const char *src, char16_t *dst, size_t count)
{
	size_t n = 0;
	const unsigned char *s = (const unsigned char *)src;
	while (*s && n + 1 < count) {
		unsigned c = *s++;
		if (c >= 0xE0 && s[0] && s[1]) {
			c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F);
			s += 2;
		} else if (c >= 0xC0 && s[0]) {
			c = ((c & 0x1F) << 6) | (s[0] & 0x3F);
			s++;
		}
		dst[n++] = (char16_t)c;
	}
	dst[n] = 0;
	return (int)n;
}
