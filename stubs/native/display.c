/*
 * Native stand-in for user32 EnumDisplayDevices / EnumDisplaySettings / ChangeDisplaySettingsEx
 * (Windows' display devices and their settings), used by the DisplayUtil module. One device per
 * monitor of the X display (its Xinerama screens, as Mono's Screen.AllScreens counts them), named
 * \\.\DISPLAY1, \\.\DISPLAY2, ... The devices' state lives in a small text file, so that a person
 * or a test can read what was changed: $SYNERIA_DISPLAYS, else /tmp/syneRia-displays<DISPLAY>,
 * one line per device: "name x y width height bitsPerPixel frequency primary". Without the file
 * the state is read from the X display.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dlfcn.h>
#include <pthread.h>
#include <X11/Xlib.h>

#define MAX_DEVICES 16
#define DM_POSITION 0x20
#define DM_BITSPERPEL 0x40000
#define DM_PELSWIDTH 0x80000
#define DM_PELSHEIGHT 0x100000
#define DM_DISPLAYFREQUENCY 0x400000
#define CDS_SET_PRIMARY 0x10
#define DISPLAY_DEVICE_ATTACHED_TO_DESKTOP 0x1
#define DISPLAY_DEVICE_PRIMARY_DEVICE 0x4
#define DISP_CHANGE_BADPARAM -5

/* DEVMODE as the DisplayUtil module declares it (not Windows' own layout). */
typedef struct {
	char dmDeviceName[32];
	short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
	int dmFields;
	int dmPositionX, dmPositionY;
	short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
	char dmFormName[32];
	short dmLogPixels, dmBitsPerPel;
	int dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency, dmICMMethod, dmICMIntent;
	int dmMediaType, dmDitherType, dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
} DEVMODE;

typedef struct { char name[32]; int x, y, width, height, bpp, frequency, primary; } Device;
typedef struct { int screen_number; short x_org, y_org, width, height; } XineramaScreenInfo;

static Device devices[MAX_DEVICES];
static int device_count;
static pthread_mutex_t display_lock = PTHREAD_MUTEX_INITIALIZER;

static const char *state_file(void)
{
	static char path[256];
	const char *file = getenv("SYNERIA_DISPLAYS");
	if (file)
		return file;
	const char *display = getenv("DISPLAY");
	snprintf(path, sizeof path, "/tmp/syneRia-displays%s", display ? display : "");
	return path;
}

static void add_device(int x, int y, int width, int height, int bpp)
{
	Device *device = &devices[device_count];
	snprintf(device->name, sizeof device->name, "\\\\.\\DISPLAY%d", device_count + 1);
	device->x = x;
	device->y = y;
	device->width = width;
	device->height = height;
	device->bpp = bpp;
	device->frequency = 60; /* Xvfb has no refresh rate */
	device->primary = device_count == 0;
	device_count++;
}

static void read_x_display(void)
{
	Display *dpy = XOpenDisplay(NULL);
	if (!dpy)
		return;
	int depth = DefaultDepth(dpy, DefaultScreen(dpy)), bpp = depth, formats = 0;
	XPixmapFormatValues *format = XListPixmapFormats(dpy, &formats);
	for (int i = 0; i < formats; i++)
		if (format[i].depth == depth)
			bpp = format[i].bits_per_pixel;
	if (format)
		XFree(format);

	void *xinerama = dlopen("libXinerama.so.1", RTLD_LAZY);
	if (xinerama) {
		Bool (*is_active)(Display *) = (Bool (*)(Display *)) dlsym(xinerama, "XineramaIsActive");
		XineramaScreenInfo *(*query)(Display *, int *) = (XineramaScreenInfo *(*)(Display *, int *)) dlsym(xinerama, "XineramaQueryScreens");
		int screens = 0;
		XineramaScreenInfo *screen = is_active && query && is_active(dpy) ? query(dpy, &screens) : NULL;
		for (int i = 0; i < screens && device_count < MAX_DEVICES; i++)
			add_device(screen[i].x_org, screen[i].y_org, screen[i].width, screen[i].height, bpp);
		if (screen)
			XFree(screen);
		dlclose(xinerama);
	}
	if (device_count == 0)
		add_device(0, 0, DisplayWidth(dpy, DefaultScreen(dpy)), DisplayHeight(dpy, DefaultScreen(dpy)), bpp);
	XCloseDisplay(dpy);
}

static void load(void)
{
	device_count = 0;
	FILE *file = fopen(state_file(), "r");
	if (file) {
		Device *d = devices;
		while (device_count < MAX_DEVICES && fscanf(file, "%31s %d %d %d %d %d %d %d", d->name, &d->x, &d->y,
				&d->width, &d->height, &d->bpp, &d->frequency, &d->primary) == 8)
			d = &devices[++device_count];
		fclose(file);
	}
	if (device_count == 0)
		read_x_display();
}

static void save(void)
{
	FILE *file = fopen(state_file(), "w");
	if (!file)
		return;
	for (int i = 0; i < device_count; i++)
		fprintf(file, "%s %d %d %d %d %d %d %d\n", devices[i].name, devices[i].x, devices[i].y,
			devices[i].width, devices[i].height, devices[i].bpp, devices[i].frequency, devices[i].primary);
	fclose(file);
}

static Device *find_device(const char *name)
{
	for (int i = 0; name && i < device_count; i++)
		if (strcmp(devices[i].name, name) == 0)
			return &devices[i];
	return NULL;
}

/* Fills DeviceName (bytes 4-67) and StateFlags (bytes 324-327) of the 840-byte DISPLAY_DEVICE. */
int EnumDisplayDevices(const char *device, int index, unsigned char *displayDevice, int flags)
{
	(void) flags;
	pthread_mutex_lock(&display_lock);
	load();
	int found = device == NULL && index >= 0 && index < device_count;
	if (found) {
		memset(displayDevice + 4, 0, 64);
		strncpy((char *) displayDevice + 4, devices[index].name, 63);
		int state = DISPLAY_DEVICE_ATTACHED_TO_DESKTOP | (devices[index].primary ? DISPLAY_DEVICE_PRIMARY_DEVICE : 0);
		memcpy(displayDevice + 324, &state, sizeof state);
	}
	pthread_mutex_unlock(&display_lock);
	return found;
}

/* Each device has one mode, its current one: modeNum -1 (current), -2 (registry) or 0. */
int EnumDisplaySettings(const char *deviceName, int modeNum, DEVMODE *devMode)
{
	pthread_mutex_lock(&display_lock);
	load();
	Device *device = find_device(deviceName);
	if (device && modeNum <= 0) {
		memset(devMode, 0, sizeof *devMode);
		memcpy(devMode->dmDeviceName, device->name, sizeof devMode->dmDeviceName);
		devMode->dmSize = sizeof *devMode;
		devMode->dmFields = DM_POSITION | DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY;
		devMode->dmPositionX = device->x;
		devMode->dmPositionY = device->y;
		devMode->dmBitsPerPel = device->bpp;
		devMode->dmPelsWidth = device->width;
		devMode->dmPelsHeight = device->height;
		devMode->dmDisplayFrequency = device->frequency;
	}
	pthread_mutex_unlock(&display_lock);
	return device && modeNum <= 0;
}

/* CDS_SET_PRIMARY makes the device the primary one, which sits at 0,0; otherwise it moves to the
 * position the mode gives (DM_POSITION). */
long ChangeDisplaySettingsEx(const char *deviceName, DEVMODE *devMode, void *hwnd, int flags, void *lParam)
{
	(void) hwnd;
	(void) lParam;
	pthread_mutex_lock(&display_lock);
	load();
	Device *device = find_device(deviceName);
	if (device) {
		if (flags & CDS_SET_PRIMARY) {
			for (int i = 0; i < device_count; i++)
				devices[i].primary = 0;
			device->primary = 1;
			device->x = 0;
			device->y = 0;
		} else if (devMode && (devMode->dmFields & DM_POSITION)) {
			device->x = devMode->dmPositionX;
			device->y = devMode->dmPositionY;
		}
		save();
	}
	pthread_mutex_unlock(&display_lock);
	return device ? 0 : DISP_CHANGE_BADPARAM;
}
