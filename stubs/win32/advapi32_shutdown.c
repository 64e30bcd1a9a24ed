/* Win32 stand-in: advapi32 InitiateSystemShutdown and the privilege calls before it
   (LookupPrivilegeValue, AdjustTokenPrivileges). Nothing is shut down: each request and privilege
   change is recorded in $STUBS_STATE_DIR/advapi32.log. Every process holds the privileges below. */
#include <errno.h>
#include <string.h>
#include "win32.h"

typedef struct {
	DWORD low;
	int32_t high;
	DWORD attributes;
} LUID_AND_ATTRIBUTES;

typedef struct {
	DWORD count;
	LUID_AND_ATTRIBUTES privileges[1];
} TOKEN_PRIVILEGES;

static const struct {
	const char *name;
	DWORD luid;
} privileges[] = {
	{ "SeShutdownPrivilege", 19 },
	{ "SeRemoteShutdownPrivilege", 24 },
};

BOOL InitiateSystemShutdown(const char *machine, const char *message, DWORD timeout, int force, int reboot)
{
	stub_record("advapi32.log", "InitiateSystemShutdown machine=\"%s\" timeout=%u force=%d reboot=%d message=\"%s\"",
		machine ? machine : "", (unsigned)timeout, force, reboot, message ? message : "");
	errno = 0;
	return 1;
}

BOOL LookupPrivilegeValue(const char16_t *system, const char16_t *name, LUID_AND_ATTRIBUTES *luid)
{
	char text[256];
	stub_from_utf16(name, text, sizeof text);
	for (size_t i = 0; i < sizeof privileges / sizeof privileges[0]; i++) {
		if (!strcmp(privileges[i].name, text)) {
			luid->low = privileges[i].luid;
			luid->high = 0;
			errno = 0;
			return 1;
		}
	}
	errno = 1313; /* ERROR_NO_SUCH_PRIVILEGE */
	return 0;
}

BOOL AdjustTokenPrivileges(HANDLE token, BOOL disableAll, const TOKEN_PRIVILEGES *state, DWORD length, void *previous, DWORD *returnLength)
{
	for (DWORD i = 0; state && i < state->count; i++) {
		const char *name = "?";
		for (size_t j = 0; j < sizeof privileges / sizeof privileges[0]; j++)
			if (privileges[j].luid == state->privileges[i].low)
				name = privileges[j].name;
		stub_record("advapi32.log", "AdjustTokenPrivileges %s %s", name,
			!disableAll && (state->privileges[i].attributes & 2) ? "enabled" : "disabled");
	}
	errno = 0;
	return 1;
}
