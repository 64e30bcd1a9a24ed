/* Win32 stand-in: ole32 CoCreateInstance of the K2 system status server (CLSID 39D0005A-...), the
   COM server that drives the machine's status LED through ISysLed. As COM does, it looks the class
   up in the registry (Mono's: HKLM\SOFTWARE\Classes\CLSID\{clsid}) and answers REGDB_E_CLASSNOTREG
   when it is not there. There is no LED: each ISysLed::Set is recorded in $STUBS_STATE_DIR/sysled.log
   as the colour and state set. */
#include <ctype.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "win32.h"

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef int32_t HRESULT;

static const GUID CLSID_StatusServer = { 0x39D0005A, 0xB8DA, 0x4871, { 0x96, 0xE3, 0x2D, 0x76, 0xDF, 0xEF, 0x2E, 0x3C } };
static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_ISysLed = { 0x94959548, 0xCD59, 0x4861, { 0x91, 0x75, 0x19, 0x2D, 0x2B, 0x44, 0xBE, 0x6A } };

typedef struct SysLed SysLed;
typedef struct {
	HRESULT (*QueryInterface)(SysLed *, const GUID *, void **);
	uint32_t (*AddRef)(SysLed *);
	uint32_t (*Release)(SysLed *);
	HRESULT (*Set)(SysLed *, int32_t, int32_t, int32_t *);
} SysLedVtbl;
struct SysLed { const SysLedVtbl *vtbl; int refs; };

static uint32_t sysled_addref(SysLed *self)
{
	return (uint32_t)__sync_add_and_fetch(&self->refs, 1);
}

static uint32_t sysled_release(SysLed *self)
{
	int refs = __sync_sub_and_fetch(&self->refs, 1);
	if (refs == 0)
		free(self);
	return (uint32_t)refs;
}

static HRESULT sysled_query(SysLed *self, const GUID *iid, void **out)
{
	if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_ISysLed, sizeof(GUID))) {
		*out = NULL;
		return (HRESULT)0x80004002; /* E_NOINTERFACE */
	}
	sysled_addref(self);
	*out = self;
	return 0;
}

static const char *name(int32_t value, const char *const *names, int count, char *buf)
{
	if (value >= 0 && value < count && names[value])
		return names[value];
	sprintf(buf, "%d", value);
	return buf;
}

static HRESULT sysled_set(SysLed *self, int32_t clr, int32_t state, int32_t *result)
{
	static const char *const colours[] = { "none", 0, "green", 0, "red", 0, 0, 0, "yellow" };
	static const char *const states[] = { "off", 0, "on", 0, "blink" };
	char c[16], s[16];
	stub_record("sysled.log", "%s %s", name(clr, colours, 9, c), name(state, states, 5, s));
	if (result)
		*result = 0;
	return 0;
}

static const SysLedVtbl sysled_vtbl = { sysled_query, sysled_addref, sysled_release, sysled_set };

HRESULT CoCreateInstance(const GUID *clsid, void *outer, DWORD context, const GUID *iid, void **out)
{
	char key[4096], *p;
	struct stat st;
	const char *reg = getenv("MONO_REGISTRY_PATH");
	SysLed *led;
	HRESULT hr;
	*out = NULL;
	if (reg)
		snprintf(key, sizeof key, "%s", reg);
	else
		snprintf(key, sizeof key, "%s/.mono/registry", getenv("HOME") ? getenv("HOME") : ".");
	p = key + strlen(key);
	snprintf(p, sizeof key - (p - key), "/LocalMachine/software/classes/clsid/{%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x}",
		clsid->d1, clsid->d2, clsid->d3, clsid->d4[0], clsid->d4[1], clsid->d4[2], clsid->d4[3],
		clsid->d4[4], clsid->d4[5], clsid->d4[6], clsid->d4[7]);
	if (memcmp(clsid, &CLSID_StatusServer, sizeof(GUID)) || stat(key, &st) || !S_ISDIR(st.st_mode))
		return (HRESULT)0x80040154; /* REGDB_E_CLASSNOTREG */
	led = calloc(1, sizeof *led);
	led->vtbl = &sysled_vtbl;
	led->refs = 1;
	hr = sysled_query(led, iid, out);
	sysled_release(led);
	return hr;
}
