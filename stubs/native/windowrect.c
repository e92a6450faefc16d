/*
 * Native stand-in for user32 GetWindowRect (Windows DLL), used by the NotifyPopup module's
 * full-screen check. A handle is taken as an X11 window id on $DISPLAY: a window found in the
 * window tree gets its bounds in root (screen) coordinates; any other handle, zero included,
 * returns 0 as Windows does for a handle that names no window.
 */
#include <stdint.h>
#include <pthread.h>
#include <X11/Xlib.h>

typedef struct { int32_t left, top, right, bottom; } RECT;

static Display *display;
static pthread_mutex_t display_lock = PTHREAD_MUTEX_INITIALIZER;

/* Whether window lies in the tree below parent; only windows found so are asked for, so no X error is raised. */
static int in_tree(Window parent, Window window)
{
	Window root, up, *children;
	unsigned int count;
	int found = 0;
	if (!XQueryTree(display, parent, &root, &up, &children, &count))
		return 0;
	for (unsigned int i = 0; i < count && !found; i++)
		found = children[i] == window || in_tree(children[i], window);
	if (children)
		XFree(children);
	return found;
}

int32_t GetWindowRect(intptr_t hwnd, RECT *rect)
{
	XWindowAttributes a;
	Window child;
	int x, y, ok = 0;
	if (!hwnd)
		return 0;
	pthread_mutex_lock(&display_lock);
	if (!display)
		display = XOpenDisplay(NULL);
	if (display && in_tree(DefaultRootWindow(display), (Window) hwnd)
		&& XGetWindowAttributes(display, (Window) hwnd, &a)
		&& XTranslateCoordinates(display, (Window) hwnd, a.root, 0, 0, &x, &y, &child)) {
		rect->left = x;
		rect->top = y;
		rect->right = x + a.width;
		rect->bottom = y + a.height;
		ok = 1;
	}
	pthread_mutex_unlock(&display_lock);
	return ok;
}
