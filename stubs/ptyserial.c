/*
 * Stand-in for a serial port's modem lines, for the board stand-in (board.py).
 * A pseudo-terminal has no modem lines, so Mono's SerialPort.Open() fails on it
 * with "Inappropriate ioctl for device". Loaded with LD_PRELOAD, this library
 * answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC with success (no lines set)
 * when the real ioctl fails with ENOTTY; every other call goes to the real ioctl.
 * Build: gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == -1 && errno == ENOTTY) {
        switch (request) {
        case TIOCMGET:
            *(int *)arg = 0;
            return 0;
        case TIOCMSET:
        case TIOCMBIS:
        case TIOCMBIC:
            return 0;
        }
    }
    return r;
}
