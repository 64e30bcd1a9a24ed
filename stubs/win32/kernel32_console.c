/* Win32 stand-in: kernel32's console calls (GetStdHandle, SetConsoleTextAttribute, PeekConsoleInput,
   SetConsoleCtrlHandler) over this process's standard descriptors and signals. A standard handle is
   its descriptor plus one. Only a terminal is a console: text attributes become ANSI colours there,
   and a terminal on standard input peeks with no pending events. Ctrl-C (SIGINT) reaches the
   registered handlers, last first, on a thread of their own as Windows calls them; when none
   returns TRUE the process ends as Ctrl-C ends it here. */
#include <fcntl.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <unistd.h>
#include "win32.h"

#define STD_INPUT_HANDLE ((DWORD)-10)
#define CTRL_C_EVENT 0
#define MAX_HANDLERS 64

typedef BOOL (*PHANDLER_ROUTINE)(DWORD);

static PHANDLER_ROUTINE handlers[MAX_HANDLERS];
static int handler_count;
static int signal_pipe[2] = { -1, -1 };
static pthread_mutex_t handler_lock = PTHREAD_MUTEX_INITIALIZER;

static int handle_fd(HANDLE h)
{
	intptr_t fd = (intptr_t)h - 1;
	return fd >= 0 && fd <= 2 ? (int)fd : -1;
}

HANDLE GetStdHandle(DWORD n)
{
	DWORD fd = STD_INPUT_HANDLE - n;
	if (fd > 2)
		return (HANDLE)(intptr_t)-1;
	return fcntl((int)fd, F_GETFD) == -1 ? NULL : (HANDLE)(intptr_t)(fd + 1);
}

BOOL SetConsoleTextAttribute(HANDLE h, DWORD attributes)
{
	/* Windows' colour bits (blue 1, green 2, red 4) as ANSI colour numbers. */
	static const int ansi[8] = { 0, 4, 2, 6, 1, 5, 3, 7 };
	char seq[32];
	int fd = handle_fd(h), n;
	if (fd < 1 || !isatty(fd))
		return 0;
	n = snprintf(seq, sizeof seq, "\033[0;%d", (attributes & 8 ? 90 : 30) + ansi[attributes & 7]);
	if (attributes & 0xF0)
		n += snprintf(seq + n, sizeof seq - n, ";%d", (attributes & 0x80 ? 100 : 40) + ansi[(attributes >> 4) & 7]);
	seq[n++] = 'm';
	return write(fd, seq, n) == n;
}

BOOL PeekConsoleInput(HANDLE h, void *buffer, DWORD length, DWORD *count)
{
	(void)buffer;
	(void)length;
	*count = 0;
	return handle_fd(h) == 0 && isatty(0);
}

static void on_sigint(int sig)
{
	char c = (char)sig;
	(void)!write(signal_pipe[1], &c, 1);
}

static void *dispatch_ctrl_events(void *unused)
{
	char sig;
	(void)unused;
	while (read(signal_pipe[0], &sig, 1) == 1) {
		PHANDLER_ROUTINE calls[MAX_HANDLERS];
		int i, n;
		BOOL handled = 0;
		pthread_mutex_lock(&handler_lock);
		n = handler_count;
		for (i = 0; i < n; i++)
			calls[i] = handlers[i];
		pthread_mutex_unlock(&handler_lock);
		for (i = n - 1; i >= 0 && !handled; i--)
			handled = calls[i](CTRL_C_EVENT);
		if (!handled) {
			signal(SIGINT, SIG_DFL);
			kill(getpid(), SIGINT);
		}
	}
	return NULL;
}

BOOL SetConsoleCtrlHandler(PHANDLER_ROUTINE routine, BOOL add)
{
	BOOL ok = 0;
	int i;
	pthread_mutex_lock(&handler_lock);
	if (signal_pipe[0] < 0 && pipe(signal_pipe) == 0) {
		pthread_t thread;
		struct sigaction sa = { 0 };
		sa.sa_handler = on_sigint;
		sa.sa_flags = SA_RESTART;
		sigaction(SIGINT, &sa, NULL);
		pthread_create(&thread, NULL, dispatch_ctrl_events, NULL);
		pthread_detach(thread);
	}
	if (add && handler_count < MAX_HANDLERS) {
		handlers[handler_count++] = routine;
		ok = 1;
	}
	for (i = handler_count - 1; !add && i >= 0 && !ok; i--) {
		if (handlers[i] == routine) {
			for (handler_count--; i < handler_count; i++)
				handlers[i] = handlers[i + 1];
			ok = 1;
		}
	}
	pthread_mutex_unlock(&handler_lock);
	return ok;
}
