/*
 * Native stand-in for user32 RegisterHotKey / UnregisterHotKey (Windows' global hotkeys), used by
 * the HotKey module. The X display stands in for Windows' keyboard hook: a registered combination
 * is grabbed on the root window through an own X connection, and a worker thread turns a press
 * into the WM_HOTKEY message Windows would post, sent as the ClientMessage that Mono's X11 message
 * loop treats as a posted message (_SWF_PostMessageAtom) to the registering window.
 */
#include <stdint.h>
#include <pthread.h>
#include <poll.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define MAX_HOTKEYS 256
#define WM_HOTKEY 0x0312
#define MOD_ALT 0x1
#define MOD_CONTROL 0x2
#define MOD_SHIFT 0x4
#define MOD_WIN 0x8

static struct { intptr_t hwnd; int id; unsigned int modifiers, vk, state; KeyCode keycode; } hotkeys[MAX_HOTKEYS];
static int hotkey_count;
/* Guards the table and every Xlib call on dpy. */
static pthread_mutex_t hotkey_lock = PTHREAD_MUTEX_INITIALIZER;
static Display *dpy;
static Atom post_atom;
static int wake_pipe[2];
static int grab_failed;
static XErrorHandler previous_handler;
/* Caps Lock and Num Lock must not stop a combination, so each grab is made with these too. */
static const unsigned int lock_variants[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };

static int error_handler(Display *display, XErrorEvent *error)
{
	if (display == dpy) {
		grab_failed = 1;
		return 0;
	}
	return previous_handler ? previous_handler(display, error) : 0;
}

static void *worker(void *arg)
{
	(void) arg;
	struct pollfd fds[2] = { { ConnectionNumber(dpy), POLLIN, 0 }, { wake_pipe[0], POLLIN, 0 } };
	char buffer[16];
	for (;;) {
		poll(fds, 2, -1);
		if (fds[1].revents & POLLIN)
			if (read(wake_pipe[0], buffer, sizeof buffer) < 0)
				continue;
		pthread_mutex_lock(&hotkey_lock);
		while (XPending(dpy)) {
			XEvent event;
			XNextEvent(dpy, &event);
			if (event.type != KeyPress)
				continue;
			unsigned int state = event.xkey.state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask);
			for (int i = 0; i < hotkey_count; i++) {
				if (hotkeys[i].keycode != event.xkey.keycode || hotkeys[i].state != state)
					continue;
				XEvent message = { 0 };
				message.xclient.type = ClientMessage;
				message.xclient.window = (Window) hotkeys[i].hwnd;
				message.xclient.message_type = post_atom;
				message.xclient.format = 32;
				message.xclient.data.l[0] = (long) hotkeys[i].hwnd;
				message.xclient.data.l[1] = WM_HOTKEY;
				message.xclient.data.l[2] = hotkeys[i].id;
				message.xclient.data.l[3] = (long) ((hotkeys[i].vk << 16) | hotkeys[i].modifiers);
				XSendEvent(dpy, (Window) hotkeys[i].hwnd, False, 0, &message);
				XFlush(dpy);
			}
		}
		pthread_mutex_unlock(&hotkey_lock);
	}
	return NULL;
}

/* Opens the connection and starts the worker on first use; called with the lock held. */
static int open_display(void)
{
	if (dpy)
		return 1;
	dpy = XOpenDisplay(NULL);
	if (!dpy || pipe(wake_pipe) != 0)
		return 0;
	post_atom = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
	previous_handler = XSetErrorHandler(error_handler);
	pthread_t thread;
	pthread_create(&thread, NULL, worker, NULL);
	pthread_detach(thread);
	return 1;
}

/* Lets the worker read events that Xlib queued while another call held the connection. */
static void wake_worker(void)
{
	if (write(wake_pipe[1], "", 1) < 0)
		return;
}

static void grab(int i, int on)
{
	for (int v = 0; v < 4; v++) {
		if (on)
			XGrabKey(dpy, hotkeys[i].keycode, hotkeys[i].state | lock_variants[v], DefaultRootWindow(dpy), True, GrabModeAsync, GrabModeAsync);
		else
			XUngrabKey(dpy, hotkeys[i].keycode, hotkeys[i].state | lock_variants[v], DefaultRootWindow(dpy));
	}
}

/* The index of the hotkey registered under hwnd and id, or else holding keycode and state. */
static int find_hotkey(intptr_t hwnd, int id, KeyCode keycode, unsigned int state)
{
	for (int i = 0; i < hotkey_count; i++)
		if ((hotkeys[i].hwnd == hwnd && hotkeys[i].id == id) || (hotkeys[i].keycode == keycode && hotkeys[i].state == state))
			return i;
	return -1;
}

/* Returns 0 when the id or the combination is already registered, here or by another client. */
int RegisterHotKey(intptr_t hwnd, int id, unsigned int modifiers, unsigned int vk)
{
	int result = 0;
	pthread_mutex_lock(&hotkey_lock);
	if (open_display() && hotkey_count < MAX_HOTKEYS && vk >= 'A' && vk <= 'Z') {
		KeyCode keycode = XKeysymToKeycode(dpy, XK_a + (vk - 'A'));
		unsigned int state = (modifiers & MOD_ALT ? Mod1Mask : 0) | (modifiers & MOD_CONTROL ? ControlMask : 0)
			| (modifiers & MOD_SHIFT ? ShiftMask : 0) | (modifiers & MOD_WIN ? Mod4Mask : 0);
		if (find_hotkey(hwnd, id, keycode, state) >= 0)
			goto done;
		int i = hotkey_count;
		hotkeys[i].hwnd = hwnd;
		hotkeys[i].id = id;
		hotkeys[i].modifiers = modifiers;
		hotkeys[i].vk = vk;
		hotkeys[i].keycode = keycode;
		hotkeys[i].state = state;
		grab_failed = 0;
		grab(i, 1);
		XSync(dpy, False);
		if (grab_failed) {
			grab(i, 0);
			XSync(dpy, False);
		} else {
			hotkey_count++;
			result = 1;
		}
		wake_worker();
	}
done:
	pthread_mutex_unlock(&hotkey_lock);
	return result;
}

int UnregisterHotKey(intptr_t hwnd, int id)
{
	pthread_mutex_lock(&hotkey_lock);
	int i = find_hotkey(hwnd, id, 0, ~0u);
	if (i >= 0) {
		grab(i, 0);
		XSync(dpy, False);
		hotkeys[i] = hotkeys[--hotkey_count];
		wake_worker();
	}
	pthread_mutex_unlock(&hotkey_lock);
	return i >= 0;
}
