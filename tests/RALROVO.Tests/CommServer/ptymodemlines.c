/* Test harness for serial lines made of socat pseudo-terminals. Mono's SerialPort reads and sets the
   modem lines (TIOCMGET/TIOCMSET) when it opens a port, and fails on a pty, which has none.
   Preloaded (LD_PRELOAD) into mono, this answers "no line set" for them on a pty. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r == -1 && errno == ENOTTY && (req == TIOCMGET || req == TIOCMSET)) {
        if (req == TIOCMGET)
            *(int *)arg = 0;
        r = 0;
    }
    return r;
}
