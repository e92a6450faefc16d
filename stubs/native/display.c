/*
 * Native stand-in for user32 EnumDisplayDevicesW / EnumDisplaySettingsA / ChangeDisplaySettingsExA
 * (Windows' display devices and their settings), used by the DisplayUtil module. One device per
 * monitor of the X display (its Xinerama screens, as Mono's Screen.AllScreens counts them), named
 * as Mono names those screens (Display 0, Display 1, ...), as Windows names a screen after its
 * device. The devices' state lives in a small text file, so that a person or a test can read what
 * was changed: $SYNERIA_DISPLAYS, else /tmp/syneRia-displays<DISPLAY>, one line per device, in the
 * order the devices are listed: "x y width height bitsPerPixel frequency primary name". Without the file
 * the state is read from the X display. A device 0 wide and 0 high is not attached to the desktop
 * (Windows detaches a device given a mode of that size).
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
#define CDS_NORESET 0x10000000
#define DISPLAY_DEVICE_ATTACHED_TO_DESKTOP 0x1
#define DISPLAY_DEVICE_PRIMARY_DEVICE 0x4
#define DISP_CHANGE_BADPARAM -5

/* Windows' DEVMODEA, with the display part of the union after dmFields. */
typedef struct {
	char dmDeviceName[32];
	unsigned short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
	unsigned int dmFields;
	int dmPositionX, dmPositionY;
	unsigned int dmDisplayOrientation, dmDisplayFixedOutput;
	short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
	char dmFormName[32];
	unsigned short dmLogPixels;
	unsigned int dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency, dmICMMethod, dmICMIntent;
	unsigned int dmMediaType, dmDitherType, dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
} DEVMODEA;
_Static_assert(sizeof(DEVMODEA) == 156, "DEVMODEA");

/* Windows' DISPLAY_DEVICEW (WCHAR is two bytes). */
typedef struct {
	unsigned int cb;
	unsigned short DeviceName[32], DeviceString[128];
	unsigned int StateFlags;
	unsigned short DeviceID[128], DeviceKey[128];
} DISPLAY_DEVICEW;
_Static_assert(sizeof(DISPLAY_DEVICEW) == 840, "DISPLAY_DEVICEW");

typedef struct { char name[32]; int x, y, width, height, bpp, frequency, primary; } Device;
typedef struct { int screen_number; short x_org, y_org, width, height; } XineramaScreenInfo;

static Device devices[MAX_DEVICES];
/* The registry's settings: changes made with CDS_NORESET wait here (staged is set) until a call
 * with no device and no mode makes them the devices' settings. */
static Device registry[MAX_DEVICES];
static int device_count, staged;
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
	snprintf(device->name, sizeof device->name, "Display %d", device_count);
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
		while (device_count < MAX_DEVICES && fscanf(file, "%d %d %d %d %d %d %d %31[^\n]", &d->x, &d->y,
				&d->width, &d->height, &d->bpp, &d->frequency, &d->primary, d->name) == 8)
			d = &devices[++device_count];
		fclose(file);
	}
	if (device_count == 0)
		read_x_display();
	if (!staged)
		memcpy(registry, devices, sizeof registry);
}

static void save(void)
{
	FILE *file = fopen(state_file(), "w");
	if (!file)
		return;
	for (int i = 0; i < device_count; i++)
		fprintf(file, "%d %d %d %d %d %d %d %s\n", devices[i].x, devices[i].y, devices[i].width,
			devices[i].height, devices[i].bpp, devices[i].frequency, devices[i].primary, devices[i].name);
	fclose(file);
}

static Device *find_device(Device *list, const char *name)
{
	for (int i = 0; name && i < device_count; i++)
		if (strcmp(list[i].name, name) == 0)
			return &list[i];
	return NULL;
}

/* Fills DeviceName and StateFlags of the adapter at index; only adapters are listed (device NULL). */
int EnumDisplayDevicesW(const unsigned short *device, int index, DISPLAY_DEVICEW *displayDevice, int flags)
{
	(void) flags;
	pthread_mutex_lock(&display_lock);
	load();
	int found = device == NULL && index >= 0 && index < device_count;
	if (found) {
		memset(displayDevice->DeviceName, 0, sizeof displayDevice->DeviceName);
		for (int i = 0; i < 31 && devices[index].name[i]; i++)
			displayDevice->DeviceName[i] = (unsigned char) devices[index].name[i];
		displayDevice->StateFlags = (devices[index].width > 0 && devices[index].height > 0 ? DISPLAY_DEVICE_ATTACHED_TO_DESKTOP : 0)
			| (devices[index].primary ? DISPLAY_DEVICE_PRIMARY_DEVICE : 0);
	}
	pthread_mutex_unlock(&display_lock);
	return found;
}

/* Each device has one mode: modeNum -1 (current), -2 (registry) or 0 (the current one). */
int EnumDisplaySettingsA(const char *deviceName, int modeNum, DEVMODEA *devMode)
{
	pthread_mutex_lock(&display_lock);
	load();
	Device *device = find_device(modeNum == -2 ? registry : devices, deviceName);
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
 * position the mode gives (DM_POSITION). With CDS_NORESET the change goes to the registry only;
 * no device and no mode make the registry's settings those of the devices. */
int ChangeDisplaySettingsExA(const char *deviceName, DEVMODEA *devMode, void *hwnd, int flags, void *lParam)
{
	(void) hwnd;
	(void) lParam;
	pthread_mutex_lock(&display_lock);
	load();
	Device *list = flags & CDS_NORESET ? registry : devices;
	Device *device = find_device(list, deviceName);
	if (device) {
		if (flags & CDS_SET_PRIMARY) {
			for (int i = 0; i < device_count; i++)
				list[i].primary = 0;
			device->primary = 1;
			device->x = 0;
			device->y = 0;
		} else if (devMode && (devMode->dmFields & DM_POSITION)) {
			device->x = devMode->dmPositionX;
			device->y = devMode->dmPositionY;
		}
		staged |= list == registry;
		if (list == devices)
			save();
	} else if (deviceName == NULL && devMode == NULL) {
		memcpy(devices, registry, sizeof devices);
		staged = 0;
		save();
	}
	pthread_mutex_unlock(&display_lock);
	return device || (deviceName == NULL && devMode == NULL) ? 0 : DISP_CHANGE_BADPARAM;
}
