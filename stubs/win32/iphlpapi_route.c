/* Win32 stand-in: IpHlpApi CreateIpForwardEntry. This machine's routes are left alone: the route table
   is the lines "<destination> <mask> <next hop> <interface index> <type> <protocol>" of
   $STUBS_STATE_DIR/routes.txt, and a new route is appended there. A route with the same destination,
   mask and next hop is refused as on Windows. */
#include <arpa/inet.h>
#include <string.h>
#include "win32.h"

typedef struct {
	uint32_t dest, mask, policy, nextHop;
	DWORD ifIndex, type, proto, age, nextHopAS;
	int32_t metric1, metric2, metric3, metric4, metric5;
} MIB_IPFORWARDROW;

DWORD CreateIpForwardEntry(const MIB_IPFORWARDROW *row)
{
	char path[4096], line[256], dest[INET_ADDRSTRLEN], mask[INET_ADDRSTRLEN], hop[INET_ADDRSTRLEN], route[64];
	FILE *f = fopen(stub_state_path(path, sizeof path, "routes.txt"), "r");
	inet_ntop(AF_INET, &row->dest, dest, sizeof dest);
	inet_ntop(AF_INET, &row->mask, mask, sizeof mask);
	inet_ntop(AF_INET, &row->nextHop, hop, sizeof hop);
	snprintf(route, sizeof route, "%s %s %s ", dest, mask, hop);
	while (f && fgets(line, sizeof line, f)) {
		if (!strncmp(line, route, strlen(route))) {
			fclose(f);
			return 5010; /* ERROR_OBJECT_ALREADY_EXISTS */
		}
	}
	if (f)
		fclose(f);
	stub_record("routes.txt", "%s%u %u %u", route, row->ifIndex, row->type, row->proto);
	return 0;
}
