/*
 * Stand-in for the core program that starts Paint and drives it with window messages.
 *
 *   core <Paint.exe> [mono options...]
 *
 * It makes a window, starts Paint as "<word>|<window>", finds Paint's form by its title, then
 * reads commands from standard input, one a line:
 *   <message> [wParam] [lParam]   a message by number (0x219, 1625) or by name (see NAMES)
 *   copy <N|value>                a WM_COPYDATA setting, bytes as Paint reads them
 * and prints every message that Paint posts to its window as "<message - WM_USER> <wParam>".
 * It ends when Paint ends.
 */
#include <X11/Xlib.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

#define WM_USER 0x400
#define WM_COPYDATA 0x4A

/* Declared by stubs/win32 as user32 declares them. */
int PostMessage(void *hwnd, int msg, int wParam, int lParam);
long SendMessage(void *hwnd, int msg, long wParam, long lParam);
void *FindWindow(const char *className, const char *title);

typedef struct { unsigned long dwData; unsigned int cbData; void *lpData; } COPYDATASTRUCT;

static const struct { const char *name; int msg; } NAMES[] = {
    { "hide", WM_USER + 600 }, { "show", WM_USER + 601 }, { "close", WM_USER + 609 },
    { "angle", WM_USER + 610 }, { "eraser", WM_USER + 611 }, { "switch", WM_USER + 612 },
    { "saveall", WM_USER + 613 }, { "buttontype", WM_USER + 615 }, { "language", WM_USER + 616 },
    { "upload", WM_USER + 617 }, { "mode", WM_USER + 618 }, { "buttonsize", WM_USER + 620 },
    { "btnclear", WM_USER + 621 }, { "btnsave", WM_USER + 622 }, { "btnswitch", WM_USER + 623 },
    { "btnpre", WM_USER + 624 }, { "btnnext", WM_USER + 625 }, { "btnred", WM_USER + 626 },
    { "btnblue", WM_USER + 627 }, { "btnblack", WM_USER + 628 }, { "btnfunc", WM_USER + 629 },
    { "devicechange", 0x219 },
};

static pid_t paint;

static void stop(int sig)
{
    if (paint > 0)
        kill(paint, SIGTERM);
    _exit(128 + sig);
}

static void command(void *hwnd, char *line)
{
    char name[64];
    long wParam = 0, lParam = 0;
    line[strcspn(line, "\r\n")] = 0;
    if (strncmp(line, "copy ", 5) == 0) {
        size_t n = strlen(line + 5);
        char *bytes = calloc(2, n + 1);
        COPYDATASTRUCT cds = { 0, (unsigned int)(2 * n), bytes };
        memcpy(bytes, line + 5, n);
        SendMessage(hwnd, WM_COPYDATA, 0, (long)&cds);
        free(bytes);
        return;
    }
    if (sscanf(line, "%63s %li %li", name, &wParam, &lParam) < 1)
        return;
    int msg = (int)strtol(name, NULL, 0);
    for (size_t i = 0; i < sizeof NAMES / sizeof NAMES[0]; i++)
        if (strcmp(name, NAMES[i].name) == 0)
            msg = NAMES[i].msg;
    if (msg == 0)
        fprintf(stderr, "core: unknown message %s\n", name);
    else
        PostMessage(hwnd, msg, (int)wParam, (int)lParam);
}

int main(int argc, char **argv)
{
    if (argc < 2) {
        fprintf(stderr, "usage: core <Paint.exe> [mono options...]\n");
        return 2;
    }
    Display *d = XOpenDisplay(NULL);
    if (!d) {
        fprintf(stderr, "core: no X display\n");
        return 1;
    }
    Window self = XCreateSimpleWindow(d, DefaultRootWindow(d), 0, 0, 1, 1, 0, 0, 0);
    XStoreName(d, self, "Core");
    Atom post = XInternAtom(d, "_SWF_PostMessageAtom", False);
    XFlush(d);

    char start[64];
    snprintf(start, sizeof start, "Uiworks|%lu", self);
    signal(SIGTERM, stop);
    signal(SIGINT, stop);
    paint = fork();
    if (paint == 0) {
        char **args = calloc(argc + 3, sizeof *args);
        int n = 0;
        args[n++] = "mono";
        for (int i = 2; i < argc; i++)
            args[n++] = argv[i];
        args[n++] = argv[1];
        args[n++] = start;
        execvp("mono", args);
        _exit(127);
    }

    void *hwnd = NULL;
    int status, stdin_open = 1;
    setvbuf(stdout, NULL, _IOLBF, 0);
    setvbuf(stdin, NULL, _IONBF, 0);
    for (;;) {
        if (waitpid(paint, &status, WNOHANG) == paint)
            return WIFEXITED(status) ? WEXITSTATUS(status) : 1;
        if (!hwnd && (hwnd = FindWindow(NULL, "UIPaint")))
            printf("ready %lu\n", (unsigned long)hwnd);
        while (XPending(d)) {
            XEvent ev;
            XNextEvent(d, &ev);
            if (ev.type == ClientMessage && ev.xclient.message_type == post)
                printf("%ld %ld\n", ev.xclient.data.l[1] - WM_USER, ev.xclient.data.l[2]);
        }
        struct pollfd fds[2] = { { ConnectionNumber(d), POLLIN, 0 }, { 0, POLLIN, 0 } };
        if (poll(fds, hwnd && stdin_open ? 2 : 1, 100) > 0 && (fds[1].revents & (POLLIN | POLLHUP))) {
            char line[4096];
            if (fgets(line, sizeof line, stdin))
                command(hwnd, line);
            else
                stdin_open = 0;
        }
    }
}
