/* Win32 stand-in: IpHlpApi SendARP. The hosts that answer ARP are the lines
   "<IPv4 address> <MAC address>" of $STUBS_STATE_DIR/arp.txt (MAC bytes in hex, separated by '-' or
   ':'); any other address times out as on a quiet network. */
#include <arpa/inet.h>
#include <string.h>
#include "win32.h"

DWORD SendARP(uint32_t destIP, uint32_t srcIP, unsigned char *mac, DWORD *length)
{
	char path[4096], line[256], ip[64], hw[64], dest[INET_ADDRSTRLEN];
	FILE *f = fopen(stub_state_path(path, sizeof path, "arp.txt"), "r");
	inet_ntop(AF_INET, &destIP, dest, sizeof dest);
	while (f && fgets(line, sizeof line, f)) {
		unsigned b[6];
		if (sscanf(line, "%63s %63s", ip, hw) != 2 || strcmp(ip, dest))
			continue;
		if (sscanf(hw, "%x%*1[-:]%x%*1[-:]%x%*1[-:]%x%*1[-:]%x%*1[-:]%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != 6)
			continue;
		fclose(f);
		if (*length < 6)
			return 111; /* ERROR_BUFFER_OVERFLOW */
		for (int i = 0; i < 6; i++)
			mac[i] = (unsigned char)b[i];
		*length = 6;
		return 0;
	}
	if (f)
		fclose(f);
	return 67; /* ERROR_BAD_NET_NAME: no answer */
}
