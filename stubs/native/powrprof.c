/*
 * Native stand-in for PowrProf.dll (the Windows power-scheme calls of the power management
 * module): EnumPwrSchemes, GetActivePwrScheme, SetActivePwrScheme.
 * It stands in for the machine's power settings: a fixed set of schemes, one of them active.
 * The active index lives in a small state file, so another process can change it too:
 * $SYNERIA_POWRPROF_STATE if set (read on every call), else /tmp/syneRia-powrprof.state.
 * The file holds the index as decimal text; without a readable file the first scheme is active.
 * BOOL is 4 bytes; strings are UTF-16LE (char16_t), NUL-terminated.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>
#include <pthread.h>

typedef int32_t BOOL;
typedef BOOL (*PWRSCHEMESENUMPROC)(uint32_t index, uint32_t nameSize, char16_t *name,
	uint32_t descSize, char16_t *desc, void *powerPolicy, intptr_t lParam);

static const struct { uint32_t index; const char16_t *name; const char16_t *desc; } schemes[] = {
	{ 0, u"Home/Office Desk", u"For computers that stay plugged in." },
	{ 1, u"Portable/Laptop", u"For laptops: turns off the display and disks early on batteries." },
	{ 2, u"Presentation", u"Keeps the display on." },
	{ 3, u"Always On", u"Never turns anything off." },
	{ 4, u"Minimal Power Management", u"Keeps the processor fast; turns off little." },
	{ 5, u"Max Battery", u"Saves as much battery power as possible." },
};
#define SCHEME_COUNT (sizeof(schemes) / sizeof(schemes[0]))

static pthread_mutex_t state_lock = PTHREAD_MUTEX_INITIALIZER;

static const char *state_path(void)
{
	const char *path = getenv("SYNERIA_POWRPROF_STATE");
	return path && *path ? path : "/tmp/syneRia-powrprof.state";
}

static uint32_t u16len(const char16_t *s)
{
	uint32_t n = 0;
	while (s[n])
		n++;
	return n;
}

BOOL EnumPwrSchemes(PWRSCHEMESENUMPROC callback, intptr_t lParam)
{
	if (!callback)
		return 0;
	for (size_t i = 0; i < SCHEME_COUNT; i++) {
		/* POWER_POLICY is 148 bytes on Windows; the block is zeroed and larger to be safe. */
		unsigned char policy[256];
		memset(policy, 0, sizeof(policy));
		if (!callback(schemes[i].index, (u16len(schemes[i].name) + 1) * 2, (char16_t *)schemes[i].name,
				(u16len(schemes[i].desc) + 1) * 2, (char16_t *)schemes[i].desc, policy, lParam))
			break;
	}
	return 1;
}

BOOL GetActivePwrScheme(uint32_t *index)
{
	if (!index)
		return 0;
	unsigned int value = schemes[0].index;
	pthread_mutex_lock(&state_lock);
	FILE *f = fopen(state_path(), "r");
	if (f) {
		if (fscanf(f, "%u", &value) != 1)
			value = schemes[0].index;
		fclose(f);
	}
	pthread_mutex_unlock(&state_lock);
	*index = value;
	return 1;
}

/* The policy pointers may be NULL (activate the scheme as stored); they are not used here. */
BOOL SetActivePwrScheme(uint32_t index, void *globalPowerPolicy, void *powerPolicy)
{
	size_t i = 0;
	while (i < SCHEME_COUNT && schemes[i].index != index)
		i++;
	if (i == SCHEME_COUNT)
		return 0;
	pthread_mutex_lock(&state_lock);
	FILE *f = fopen(state_path(), "w");
	BOOL ok = f != NULL;
	if (f) {
		ok = fprintf(f, "%u\n", index) > 0;
		ok = fclose(f) == 0 && ok;
	}
	pthread_mutex_unlock(&state_lock);
	return ok;
}
