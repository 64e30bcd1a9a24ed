/* Win32 stand-in: winmm mciSendString. There is no drive to move: each command string is recorded
   in $STUBS_STATE_DIR/winmm.log and answered with success and an empty return string. */
#include "win32.h"

int64_t mciSendString(const char *command, char *returnString, int returnLength, HANDLE callback)
{
	stub_record("winmm.log", "%s", command ? command : "");
	if (returnString && returnLength > 0)
		returnString[0] = 0;
	return 0;
}
