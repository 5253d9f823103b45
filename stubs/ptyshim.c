/*
 * Stand-in for the serial lines of a real port: an LD_PRELOAD shim for the modem simulator's
 * pseudo-terminal. Mono's SerialPort.Open sets DTR/RTS with TIOCMGET/TIOCMSET, which a
 * pseudo-terminal refuses with ENOTTY ("Inappropriate ioctl for device"). Those modem-line
 * requests succeed here on such a fd (TIOCMGET reports no lines set); nothing else changes.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
