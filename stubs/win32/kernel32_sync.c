/* Win32 stand-in: KERNEL32's semaphores (CreateSemaphoreW, WaitForSingleObject, ReleaseSemaphore,
   CloseHandle) within the process, and Sleep. A handle is the semaphore itself; other handles fail. */
#include <errno.h>
#include <pthread.h>
#include <stdlib.h>
#include <time.h>
#include <unistd.h>
#include "win32.h"

#define SEM_TAG 0x53454d31u
#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 258u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu

struct semaphore {
	unsigned tag;
	long count, max;
	pthread_mutex_t lock;
	pthread_cond_t cond;
};

static struct semaphore *semaphore_of(HANDLE h)
{
	struct semaphore *s = h;
	return s && s->tag == SEM_TAG ? s : NULL;
}

HANDLE CreateSemaphoreW(void *attributes, int32_t initial, int32_t max, const char16_t *name)
{
	struct semaphore *s;
	if (max <= 0 || initial < 0 || initial > max || !(s = calloc(1, sizeof *s)))
		return NULL;
	s->tag = SEM_TAG;
	s->count = initial;
	s->max = max;
	pthread_mutex_init(&s->lock, NULL);
	pthread_cond_init(&s->cond, NULL);
	return s;
}

DWORD WaitForSingleObject(HANDLE h, DWORD ms)
{
	struct semaphore *s = semaphore_of(h);
	struct timespec until;
	int rc = 0;
	if (!s)
		return WAIT_FAILED;
	clock_gettime(CLOCK_REALTIME, &until);
	until.tv_sec += ms / 1000;
	until.tv_nsec += (long)(ms % 1000) * 1000000;
	if (until.tv_nsec >= 1000000000) {
		until.tv_sec++;
		until.tv_nsec -= 1000000000;
	}
	pthread_mutex_lock(&s->lock);
	while (s->count == 0 && rc != ETIMEDOUT)
		rc = ms == INFINITE ? pthread_cond_wait(&s->cond, &s->lock) : pthread_cond_timedwait(&s->cond, &s->lock, &until);
	if (s->count > 0) {
		s->count--;
		rc = 0;
	}
	pthread_mutex_unlock(&s->lock);
	return rc ? WAIT_TIMEOUT : WAIT_OBJECT_0;
}

BOOL ReleaseSemaphore(HANDLE h, int32_t release, int32_t *previous)
{
	struct semaphore *s = semaphore_of(h);
	BOOL ok;
	if (!s || release <= 0)
		return 0;
	pthread_mutex_lock(&s->lock);
	ok = s->count + release <= s->max;
	if (previous)
		*previous = (int32_t)s->count;
	if (ok) {
		s->count += release;
		pthread_cond_broadcast(&s->cond);
	}
	pthread_mutex_unlock(&s->lock);
	return ok;
}

BOOL CloseHandle(HANDLE h)
{
	struct semaphore *s = semaphore_of(h);
	if (!s)
		return 0;
	s->tag = 0;
	pthread_cond_destroy(&s->cond);
	pthread_mutex_destroy(&s->lock);
	free(s);
	return 1;
}

void Sleep(DWORD ms)
{
	usleep((useconds_t)ms * 1000);
}
