/* Win32 stand-in: kernel32 GetComputerNameEx / SetComputerNameEx. The DNS host name and domain are
   kept in $STUBS_STATE_DIR/hostname and $STUBS_STATE_DIR/dnsdomain (the host name defaults to this
   machine's, the domain to empty); setting them changes only those files. Mono passes the
   strings of CharSet.Auto as UTF-8 here. */
#include <ctype.h>
#include <errno.h>
#include <string.h>
#include <unistd.h>
#include "win32.h"

enum { NetBIOS, DnsHostname, DnsDomain, DnsFullyQualified };

static void read_name(const char *file, char *buf, size_t size)
{
	char path[4096];
	FILE *f = fopen(stub_state_path(path, sizeof path, file), "r");
	buf[0] = 0;
	if (f) {
		if (!fgets(buf, (int)size, f))
			buf[0] = 0;
		fclose(f);
	} else if (!strcmp(file, "hostname")) {
		gethostname(buf, size);
	}
	buf[strcspn(buf, "\r\n")] = 0;
}

BOOL GetComputerNameEx(int type, char *buffer, DWORD *size)
{
	char host[256], domain[256], name[520];
	read_name("hostname", host, sizeof host);
	read_name("dnsdomain", domain, sizeof domain);
	switch (type % 4) {
	case NetBIOS:
		snprintf(name, sizeof name, "%.15s", host);
		for (char *p = name; *p; p++)
			*p = (char)toupper((unsigned char)*p);
		break;
	case DnsHostname:
		snprintf(name, sizeof name, "%s", host);
		break;
	case DnsDomain:
		snprintf(name, sizeof name, "%s", domain);
		break;
	default:
		snprintf(name, sizeof name, *domain ? "%s.%s" : "%s", host, domain);
	}
	if (strlen(name) + 1 > *size) {
		*size = (DWORD)strlen(name) + 1;
		errno = 234; /* ERROR_MORE_DATA */
		return 0;
	}
	strcpy(buffer, name);
	*size = (DWORD)strlen(name);
	errno = 0;
	return 1;
}

BOOL SetComputerNameEx(int type, const char *name)
{
	char path[4096];
	const char *file = type == 5 ? "hostname" : type == 6 ? "dnsdomain" : NULL;
	FILE *f;
	if (!file || !name) {
		errno = 87; /* ERROR_INVALID_PARAMETER */
		return 0;
	}
	f = fopen(stub_state_path(path, sizeof path, file), "w");
	if (!f) {
		errno = 5; /* ERROR_ACCESS_DENIED */
		return 0;
	}
	fprintf(f, "%s\n", name);
	fclose(f);
	errno = 0;
	return 1;
}
