/*
 * Native stand-in for the Windows DLLs that syneRia calls through DllImport (user32).
 * Mono has no user32: the dllmap in stubs/native/dllmap.config sends those calls here.
 * This file: the window long values (GetWindowLong/SetWindowLong), kept per window and index.
 */
#include <stdint.h>
#include <pthread.h>

#define MAX_LONGS 256

static struct { intptr_t hwnd; int index; int32_t value; } longs[MAX_LONGS];
static int long_count;
static pthread_mutex_t longs_lock = PTHREAD_MUTEX_INITIALIZER;

static int find_long(intptr_t hwnd, int index)
{
	for (int i = 0; i < long_count; i++)
		if (longs[i].hwnd == hwnd && longs[i].index == index)
			return i;
	return -1;
}

int32_t GetWindowLong(intptr_t hwnd, int index)
{
	pthread_mutex_lock(&longs_lock);
	int i = find_long(hwnd, index);
	int32_t value = i < 0 ? 0 : longs[i].value;
	pthread_mutex_unlock(&longs_lock);
	return value;
}

/* Returns the previous value, as Windows does. */
int32_t SetWindowLong(intptr_t hwnd, int index, int32_t value)
{
	pthread_mutex_lock(&longs_lock);
	int i = find_long(hwnd, index);
	if (i < 0 && long_count < MAX_LONGS) {
		i = long_count++;
		longs[i].hwnd = hwnd;
		longs[i].index = index;
		longs[i].value = 0;
	}
	int32_t old = 0;
	if (i >= 0) {
		old = longs[i].value;
		longs[i].value = value;
	}
	pthread_mutex_unlock(&longs_lock);
	return old;
}
