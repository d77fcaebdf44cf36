/*
 * Stand-in for the nine user32.dll and kernel32.dll functions that KeyboardHook imports, for
 * Mono on X11 (see README). It is no Windows: the low-level keyboard hook sees only the Print
 * key, which it grabs on the root window of $DISPLAY. src/App.config maps both DLL names here.
 *
 * SetWindowsHookEx keeps the callback and grabs Print. GetMessage is the hook thread's pump: it
 * hands each Print press and release to the callback as WM_KEYDOWN / WM_KEYUP with a
 * KBDLLHOOKSTRUCT (virtual key 0x2C at offset 0, flags at offset 8, 0x20 with Alt held), and
 * returns 0 once PostThreadMessage(WM_QUIT) reaches its thread. A key the callback passes on
 * through CallNextHookEx is replayed to the focused window; one it swallows is not.
 */
#define _GNU_SOURCE
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <dlfcn.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#define WM_QUIT 0x0012
#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101
#define VK_SNAPSHOT 0x2C
#define LLKHF_ALTDOWN 0x20
#define LLKHF_UP 0x80

typedef intptr_t (*HOOKPROC)(int code, intptr_t wParam, intptr_t lParam);

typedef struct { void *hwnd; uint32_t message; intptr_t wParam; intptr_t lParam; uint32_t time; int32_t x, y; } MSG;
typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef struct { uint32_t message; intptr_t wParam, lParam; } POSTED;

/* One message queue a thread that installed a hook; the hook lives in its thread's queue. */
typedef struct { uint32_t thread; int pipe[2]; Display *display; HOOKPROC proc; int keycode; } QUEUE;

static QUEUE queues[16];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

uint32_t GetCurrentThreadId(void) { return (uint32_t)syscall(SYS_gettid); }

/* Only the program's own module, asked for by a null name, is loaded under a handle here. */
void *GetModuleHandle(const uint16_t *name) { return name ? NULL : dlopen(NULL, RTLD_LAZY); }

static QUEUE *queue_of(uint32_t thread, int create)
{
    QUEUE *found = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < 16 && !found; i++)
        if (queues[i].thread == thread) found = &queues[i];
    for (int i = 0; i < 16 && !found && create; i++)
        if (queues[i].thread == 0 && pipe(queues[i].pipe) == 0) { found = &queues[i]; found->thread = thread; }
    pthread_mutex_unlock(&lock);
    return found;
}

static int grab_failed;
static int on_grab_error(Display *d, XErrorEvent *e) { (void)d; (void)e; grab_failed = 1; return 0; }

void *SetWindowsHookEx(int id, HOOKPROC proc, void *module, uint32_t thread)
{
    (void)id; (void)module; (void)thread;
    QUEUE *q = queue_of(GetCurrentThreadId(), 1);
    Display *display = q ? XOpenDisplay(NULL) : NULL;
    if (!display) return NULL;
    int keycode = XKeysymToKeycode(display, XK_Print);
    grab_failed = 0;
    XErrorHandler old = XSetErrorHandler(on_grab_error);
    XGrabKey(display, keycode, AnyModifier, DefaultRootWindow(display), False, GrabModeAsync, GrabModeSync);
    XSync(display, False);
    XSetErrorHandler(old);
    if (grab_failed) { XCloseDisplay(display); return NULL; }
    q->display = display;
    q->proc = proc;
    q->keycode = keycode;
    return q;
}

int UnhookWindowsHookEx(void *hook)
{
    QUEUE *q = hook;
    if (!q || !q->display) return 0;
    XUngrabKey(q->display, q->keycode, AnyModifier, DefaultRootWindow(q->display));
    XCloseDisplay(q->display);
    q->display = NULL;
    q->proc = NULL;
    return 1;
}

/* There is no hook after this one, so passing a key on means letting it through. */
intptr_t CallNextHookEx(void *hook, int code, intptr_t wParam, intptr_t lParam)
{
    (void)hook; (void)code; (void)wParam; (void)lParam;
    return 0;
}

static void key_event(QUEUE *q, XKeyEvent *key)
{
    int up = key->type == KeyRelease;
    KBDLLHOOKSTRUCT info = { VK_SNAPSHOT, 0x37, (up ? LLKHF_UP : 0) | ((key->state & Mod1Mask) ? LLKHF_ALTDOWN : 0), (uint32_t)key->time, 0 };
    intptr_t swallowed = q->proc(0, up ? WM_KEYUP : WM_KEYDOWN, (intptr_t)&info);
    XAllowEvents(q->display, swallowed ? AsyncKeyboard : ReplayKeyboard, key->time);
    XFlush(q->display);
}

int GetMessage(MSG *msg, void *hwnd, uint32_t min, uint32_t max)
{
    (void)hwnd; (void)min; (void)max;
    QUEUE *q = queue_of(GetCurrentThreadId(), 1);
    if (!q) return -1;
    for (;;)
    {
        while (q->display && XPending(q->display))
        {
            XEvent event;
            XNextEvent(q->display, &event);
            if ((event.type == KeyPress || event.type == KeyRelease) && q->proc) key_event(q, &event.xkey);
        }

        struct pollfd fds[2] = { { q->pipe[0], POLLIN, 0 }, { q->display ? ConnectionNumber(q->display) : -1, POLLIN, 0 } };
        if (poll(fds, 2, -1) < 0) continue;
        if (!(fds[0].revents & POLLIN)) continue;
        POSTED posted;
        if (read(q->pipe[0], &posted, sizeof posted) != sizeof posted) return -1;
        memset(msg, 0, sizeof *msg);
        msg->message = posted.message;
        msg->wParam = posted.wParam;
        msg->lParam = posted.lParam;
        msg->time = (uint32_t)time(NULL);
        if (posted.message == WM_QUIT) return 0;
        return 1;
    }
}

int TranslateMessage(const MSG *msg) { (void)msg; return 0; }

intptr_t DispatchMessage(const MSG *msg) { (void)msg; return 0; }

int PostThreadMessage(uint32_t thread, uint32_t message, intptr_t wParam, intptr_t lParam)
{
    QUEUE *q = queue_of(thread, 0);
    POSTED posted = { message, wParam, lParam };
    return q && write(q->pipe[1], &posted, sizeof posted) == sizeof posted;
}
