/*
 * Stand-in for the USB touch frame (HID vid_23ff&pid_1601): a pty whose other end Paint opens as
 * the device, announced in /tmp/touchframe.dev ("<pid> <pty>") for stubs/win32's SetupAPI.
 *
 *   touchframe <board type> <description> [strokes file]
 *   e.g. touchframe BR01 IB_D55_L120,68_P10_V4.9.B_E10_ATBDT5788 stroke.txt
 *
 * Reports are 64 bytes, zero padded, report id 0xFF first. It answers FF CB 00 with FF CB and the
 * board type, FF FE with FF FA and the description in chunks (a chunk that goes on ends with '_',
 * the next one starts with '_'), and prints every report Paint sends. Touch reports are FF E8 with
 * ten bytes a point from byte 2 (status, id, x, y, width, height; little-endian words, the frame's
 * raw units) and the count in byte 62. A line "status id x y w h[; status id x y w h ...]" is one
 * report: the strokes file is played a second after the description was sent, and lines typed on
 * standard input are sent at once. Reports are 30 ms apart.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define FRAME_FILE "/tmp/touchframe.dev"
#define REPORT 64

static int master;

static void cleanup(int sig)
{
    unlink(FRAME_FILE);
    _exit(sig ? 128 + sig : 0);
}

static void report(unsigned char *r)
{
    if (write(master, r, REPORT) != REPORT)
        perror("touchframe: write");
    usleep(30000);
}

static void points(char *line)
{
    unsigned char r[REPORT] = { 0xFF, 0xE8 };
    int n = 0, s, id, x, y, w, h;
    for (char *p = strtok(line, ";"); p && n < 6; p = strtok(NULL, ";"))
        if (sscanf(p, "%d %d %d %d %d %d", &s, &id, &x, &y, &w, &h) == 6) {
            unsigned char *q = r + 2 + 10 * n++;
            int v[4] = { x, y, w, h };
            q[0] = s;
            q[1] = id;
            for (int i = 0; i < 4; i++) {
                q[2 + 2 * i] = v[i] & 0xFF;
                q[3 + 2 * i] = (v[i] >> 8) & 0xFF;
            }
        }
    r[62] = n;
    if (n > 0)
        report(r);
}

static void describe(const char *text)
{
    size_t len = strlen(text), start = 0;
    while (start < len) {
        unsigned char r[REPORT] = { 0xFF, 0xFA };
        size_t n = len - start;
        if (n > REPORT - 3) {
            n = REPORT - 3;
            while (n > 1 && text[start + n - 1] != '_')
                n--;
        }
        memcpy(r + 2, text + start, n);
        report(r);
        start += n;
        if (start < len)
            start--;
    }
}

int main(int argc, char **argv)
{
    if (argc < 3) {
        fprintf(stderr, "usage: touchframe <board type> <description> [strokes file]\n");
        return 2;
    }
    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) || unlockpt(master)) {
        perror("touchframe: pty");
        return 1;
    }
    struct termios t;
    int slave = open(ptsname(master), O_RDWR | O_NOCTTY);
    tcgetattr(slave, &t);
    cfmakeraw(&t);
    tcsetattr(slave, TCSANOW, &t);
    FILE *f = fopen(FRAME_FILE, "w");
    fprintf(f, "%d %s\n", getpid(), ptsname(master));
    fclose(f);
    signal(SIGTERM, cleanup);
    signal(SIGINT, cleanup);
    setvbuf(stdout, NULL, _IOLBF, 0);
    setvbuf(stdin, NULL, _IONBF, 0);
    printf("frame %s\n", ptsname(master));

    FILE *strokes = argc > 3 ? fopen(argv[3], "r") : NULL;
    time_t play = 0;
    unsigned char in[REPORT];
    size_t have = 0;
    int input = 0;
    for (;;) {
        struct pollfd fds[2] = { { master, POLLIN, 0 }, { input, POLLIN, 0 } };
        poll(fds, 2, 100);
        if (fds[0].revents & POLLIN) {
            ssize_t n = read(master, in + have, REPORT - have);
            if (n > 0 && (have += n) == REPORT) {
                have = 0;
                int last = REPORT - 1;
                while (last > 2 && in[last] == 0)
                    last--;
                for (int i = 0; i <= last; i++)
                    printf("%02X%s", in[i], i < last ? " " : "\n");
                if (in[1] == 0xCB) {
                    unsigned char r[REPORT] = { 0xFF, 0xCB };
                    strncpy((char *)r + 2, argv[1], REPORT - 3);
                    report(r);
                } else if (in[1] == 0xFE) {
                    describe(argv[2]);
                    if (strokes && !play)
                        play = time(NULL) + 1;
                }
            }
        }
        if ((fds[1].revents & (POLLIN | POLLHUP))) {
            char line[512];
            if (fgets(line, sizeof line, stdin))
                points(line);
            else
                input = -1;
        }
        if (strokes && play && time(NULL) > play) {
            char line[512];
            while (fgets(line, sizeof line, strokes))
                points(line);
            fclose(strokes);
            strokes = NULL;
        }
    }
}
