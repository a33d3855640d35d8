/*
 * Stand-in for the Windows DLLs that Paint calls (user32, kernel32, setupapi, hid, wininet), for
 * Mono on X11. Paint.exe.config maps each DLL name to this library.
 *
 * - PostMessage sends an X11 ClientMessage that Mono's WinForms delivers to the WndProc of the
 *   control whose Handle is hwnd, in any process on the display.
 * - SendMessage(WM_COPYDATA) copies the COPYDATASTRUCT and its bytes into a file mapped at the
 *   same address in every process that loads this library, and posts that address as lParam.
 * - The touch frame is the HID interface that stubs/TouchFrame announces in FRAME_FILE (its pid
 *   and pty); CreateFile opens that pty through Mono's own File.Open so that FileStream takes it.
 * - There is no touch digitizer: touch window registration succeeds, no touch input comes.
 */
#define _GNU_SOURCE
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <unistd.h>

#define WM_COPYDATA 0x4A
#define SHM_BASE ((char *)0x7e000000)
#define SHM_SLOT 4096
#define SHM_SLOTS 16
#define FRAME_FILE "/tmp/touchframe.dev"

typedef struct { uintptr_t dwData; uint32_t cbData; void *lpData; } COPYDATASTRUCT;
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { uint32_t cbSize; GUID InterfaceClassGuid; uint32_t Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { uint32_t cbSize; char DevicePath[256]; } SP_DEVICE_INTERFACE_DETAIL_DATA;
typedef struct {
    uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength;
    uint16_t Reserved[17];
    uint16_t NumberLinkCollectionNodes, NumberInputButtonCaps, NumberInputValueCaps, NumberInputDataIndices;
    uint16_t NumberOutputButtonCaps, NumberOutputValueCaps, NumberOutputDataIndices;
    uint16_t NumberFeatureButtonCaps, NumberFeatureValueCaps, NumberFeatureDataIndices;
} HIDP_CAPS;
typedef struct {
    uint16_t UsagePage; uint8_t ReportID, IsAlias; uint16_t BitField, LinkCollection, LinkUsage, LinkUsagePage;
    uint8_t IsRange, IsStringRange, IsDesignatorRange, IsAbsolute, HasNull, Reserved;
    uint16_t BitSize, ReportCount, Reserved2[5];
    uint32_t UnitsExp, Units; int32_t LogicalMin, LogicalMax, PhysicalMin, PhysicalMax;
    uint16_t Range[8];
} HIDP_VALUE_CAPS;

static const GUID HID_GUID = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

/* ---- user32: messages through X11 ---- */

static Display *dpy;
static Atom post_atom;
static pthread_mutex_t xlock = PTHREAD_MUTEX_INITIALIZER;

__attribute__((constructor)) static void map_shared(void)
{
    int fd = open("/tmp/.win32stub-copydata", O_RDWR | O_CREAT, 0666);
    if (fd < 0)
        return;
    if (ftruncate(fd, SHM_SLOT * SHM_SLOTS) == 0)
        mmap(SHM_BASE, SHM_SLOT * SHM_SLOTS, PROT_READ | PROT_WRITE, MAP_SHARED | MAP_FIXED_NOREPLACE, fd, 0);
    close(fd);
}

static int ignore_error(Display *d, XErrorEvent *e)
{
    (void)d; (void)e;
    return 0;
}

static Display *display(void)
{
    if (!dpy && (dpy = XOpenDisplay(NULL)))
        post_atom = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
    return dpy;
}

static int post(uintptr_t hwnd, long msg, long wParam, long lParam)
{
    int ok = 0;
    pthread_mutex_lock(&xlock);
    if (display() && hwnd) {
        XEvent ev;
        memset(&ev, 0, sizeof ev);
        ev.xclient.type = ClientMessage;
        ev.xclient.window = hwnd;
        ev.xclient.message_type = post_atom;
        ev.xclient.format = 32;
        ev.xclient.data.l[0] = (long)hwnd;
        ev.xclient.data.l[1] = msg;
        ev.xclient.data.l[2] = wParam;
        ev.xclient.data.l[3] = lParam;
        int (*old)(Display *, XErrorEvent *) = XSetErrorHandler(ignore_error);
        ok = XSendEvent(dpy, hwnd, False, 0, &ev) != 0;
        XSync(dpy, False);
        XSetErrorHandler(old);
    }
    pthread_mutex_unlock(&xlock);
    return ok;
}

int PostMessage(void *hwnd, int msg, int wParam, int lParam)
{
    return post((uintptr_t)hwnd, msg, wParam, lParam);
}

long SendMessage(void *hwnd, int msg, long wParam, long lParam)
{
    if (msg == WM_COPYDATA && lParam) {
        COPYDATASTRUCT *cds = (COPYDATASTRUCT *)lParam;
        static int next;
        char *slot = SHM_BASE + SHM_SLOT * (1 + __sync_fetch_and_add(&next, 1) % (SHM_SLOTS - 1));
        COPYDATASTRUCT *copy = (COPYDATASTRUCT *)slot;
        uint32_t size = cds->cbData < SHM_SLOT - 32 ? cds->cbData : SHM_SLOT - 32;
        memcpy(slot + 32, cds->lpData, size);
        copy->dwData = cds->dwData;
        copy->cbData = size;
        copy->lpData = slot + 32;
        lParam = (long)(uintptr_t)slot;
    }
    return post((uintptr_t)hwnd, msg, wParam, lParam);
}

static Window find_title(Display *d, Window w, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int n = 0;
    char *name = NULL;
    if (XFetchName(d, w, &name) && name) {
        if (strcmp(name, title) == 0)
            found = w;
        XFree(name);
    }
    if (!found && XQueryTree(d, w, &root, &parent, &children, &n))
        for (unsigned int i = 0; i < n && !found; i++)
            found = find_title(d, children[i], title);
    if (children)
        XFree(children);
    return found;
}

/* The form's Handle is the client window inside the titled top-level window. */
void *FindWindow(const char *className, const char *title)
{
    Window root, parent, *children = NULL, found = 0;
    unsigned int n = 0;
    (void)className;
    pthread_mutex_lock(&xlock);
    if (display() && title) {
        found = find_title(dpy, DefaultRootWindow(dpy), title);
        if (found && XQueryTree(dpy, found, &root, &parent, &children, &n) && n > 0)
            found = children[0];
        if (children)
            XFree(children);
    }
    pthread_mutex_unlock(&xlock);
    return (void *)(uintptr_t)found;
}

int RegisterTouchWindow(void *hwnd, unsigned int flags) { (void)hwnd; (void)flags; return 1; }
int UnregisterTouchWindow(void *hwnd) { (void)hwnd; return 1; }
int IsTouchWindow(void *hwnd, unsigned int *flags) { (void)hwnd; *flags = 0; return 1; }
int GetTouchInputInfo(void *input, int count, void *inputs, int size) { (void)input; (void)count; (void)inputs; (void)size; return 0; }
void CloseTouchInputHandle(void *input) { (void)input; }
void *RegisterDeviceNotification(void *hwnd, void *filter, int flags) { (void)filter; (void)flags; return hwnd; }

/* ---- wininet ---- */

int InternetGetConnectedState(int description, int reserved)
{
    struct ifaddrs *list, *a;
    int up = 0;
    (void)description; (void)reserved;
    if (getifaddrs(&list) != 0)
        return 0;
    for (a = list; a; a = a->ifa_next)
        if ((a->ifa_flags & IFF_UP) && !(a->ifa_flags & IFF_LOOPBACK))
            up = 1;
    freeifaddrs(list);
    return up;
}

/* ---- setupapi and hid: the frame announced by stubs/TouchFrame ---- */

typedef struct { int count; char path[256]; } DeviceInfoSet;

void HidD_GetHidGuid(GUID *guid)
{
    *guid = HID_GUID;
}

void *SetupDiGetClassDevs(const GUID *cls, const char *enumerator, void *parent, unsigned int flags)
{
    DeviceInfoSet *set = calloc(1, sizeof *set);
    char pty[200];
    int pid;
    FILE *f = fopen(FRAME_FILE, "r");
    (void)cls; (void)enumerator; (void)parent; (void)flags;
    if (f) {
        if (fscanf(f, "%d %199s", &pid, pty) == 2 && kill(pid, 0) == 0) {
            snprintf(set->path, sizeof set->path, "\\\\?\\hid#vid_23ff&pid_1601#%d#%s", pid, pty);
            set->count = 1;
        }
        fclose(f);
    }
    return set;
}

int SetupDiEnumDeviceInterfaces(DeviceInfoSet *set, unsigned int info, const GUID *cls, unsigned int index, SP_DEVICE_INTERFACE_DATA *data)
{
    (void)info;
    if ((int)index >= set->count)
        return 0;
    data->InterfaceClassGuid = *cls;
    data->Flags = 1;
    data->Reserved = index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(DeviceInfoSet *set, SP_DEVICE_INTERFACE_DATA *data, SP_DEVICE_INTERFACE_DETAIL_DATA *detail,
                                    unsigned int size, unsigned int *required, void *info)
{
    unsigned int need = 4 + strlen(set->path) + 1;
    (void)info;
    if (required)
        *required = need;
    if (!detail || size < need || (int)data->Reserved >= set->count)
        return 0;
    strcpy(detail->DevicePath, set->path);
    return 1;
}

int SetupDiDestroyDeviceInfoList(DeviceInfoSet *set)
{
    free(set);
    return 1;
}

int HidD_GetPreparsedData(void *file, void **data)
{
    (void)file;
    *data = malloc(1);
    return 1;
}

int HidD_FreePreparsedData(void **data)
{
    free(*data);
    *data = NULL;
    return 1;
}

#define HIDP_STATUS_SUCCESS 0x00110000

int HidP_GetCaps(void *data, HIDP_CAPS *caps)
{
    (void)data;
    memset(caps, 0, sizeof *caps);
    caps->UsagePage = 0xFF00;
    caps->InputReportByteLength = 64;
    caps->OutputReportByteLength = 64;
    caps->NumberInputValueCaps = 1;
    return HIDP_STATUS_SUCCESS;
}

int HidP_GetValueCaps(int type, HIDP_VALUE_CAPS *caps, uint16_t *length, void *data)
{
    (void)data;
    if (type != 0 || *length < 1) {
        *length = 0;
        return 0;
    }
    memset(caps, 0, sizeof *caps);
    caps->UsagePage = 0xFF00;
    caps->ReportID = 0xFF;
    caps->BitSize = 8;
    caps->ReportCount = 63;
    *length = 1;
    return HIDP_STATUS_SUCCESS;
}

/* ---- kernel32: the frame's pty, opened by Mono's own file layer ---- */

static struct { intptr_t handle; uint32_t gchandle; } files[16];

static void *mono(const char *name)
{
    return dlsym(RTLD_DEFAULT, name);
}

/* Runs a corlib method: a static one when self is NULL. NULL when it throws. */
static void *invoke(const char *ns, const char *cls, const char *method, int argc, void *self, void **args)
{
    void *(*corlib)(void) = mono("mono_get_corlib");
    void *(*class_from_name)(void *, const char *, const char *) = mono("mono_class_from_name");
    void *(*get_method)(void *, const char *, int) = mono("mono_class_get_method_from_name");
    void *(*run)(void *, void *, void **, void **) = mono("mono_runtime_invoke");
    void *m = corlib ? get_method(class_from_name(corlib(), ns, cls), method, argc) : NULL, *exc = NULL, *result;
    if (!m)
        return NULL;
    result = run(m, self, args, &exc);
    return exc ? NULL : result;
}

void *CreateFile(const char *name, unsigned int access, unsigned int share, void *security, unsigned int creation,
                 unsigned int attributes, void *tmpl)
{
    const char *path = strstr(name, "vid_23ff") ? strrchr(name, '#') + 1 : name;
    int mode = 3, fileAccess = 3, i;
    void *args[3], *stream, *safe, *boxed;
    (void)access; (void)share; (void)security; (void)creation; (void)attributes; (void)tmpl;
    void *(*string_new)(void *, const char *) = mono("mono_string_new");
    void *(*domain)(void) = mono("mono_domain_get");
    if (!string_new)
        return (void *)-1;
    args[0] = string_new(domain(), path);
    args[1] = &mode;
    args[2] = &fileAccess;
    stream = invoke("System.IO", "File", "Open", 3, NULL, args);
    if (!stream)
        return (void *)-1;
    safe = invoke("System.IO", "FileStream", "get_SafeFileHandle", 0, stream, NULL);
    boxed = safe ? invoke("System.Runtime.InteropServices", "SafeHandle", "DangerousGetHandle", 0, safe, NULL) : NULL;
    if (!boxed)
        return (void *)-1;
    intptr_t handle = *(intptr_t *)((void *(*)(void *))mono("mono_object_unbox"))(boxed);
    for (i = 0; i < 16; i++)
        if (!files[i].gchandle) {
            files[i].handle = handle;
            files[i].gchandle = ((uint32_t (*)(void *, int))mono("mono_gchandle_new"))(stream, 0);
            break;
        }
    return (void *)handle;
}

int CloseHandle(void *handle)
{
    for (int i = 0; i < 16; i++)
        if (files[i].gchandle && files[i].handle == (intptr_t)handle) {
            void *stream = ((void *(*)(uint32_t))mono("mono_gchandle_get_target"))(files[i].gchandle);
            invoke("System.IO", "Stream", "Close", 0, stream, NULL);
            ((void (*)(uint32_t))mono("mono_gchandle_free"))(files[i].gchandle);
            files[i].gchandle = 0;
            return 1;
        }
    return 0;
}
