/*
 * Stand-in help for runs on Linux, not part of the program: Mono's SerialPort sets the modem
 * lines (DTR, RTS) with the ioctls TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC, which a
 * pseudo-terminal refuses with ENOTTY, so it cannot open the pty that socat puts in front of
 * the sensor-string stand-in. Preloaded (LD_PRELOAD), this library turns exactly that refusal
 * into success, with no modem line set; every other call is left as it is.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int rc;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return rc;
}
