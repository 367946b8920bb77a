/* Stand-in for a real serial line's modem lines, for tests over a socat pty pair.
 * Mono's SerialPort.Open sets DTR/RTS, and a pty has no modem lines, so the ioctl fails with
 * "Inappropriate ioctl for device". Loaded with LD_PRELOAD, this lets TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC succeed on a pty (TIOCMGET reports no lines set); every other ioctl is
 * passed on unchanged. Built by the test command with gcc. */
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
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return result;
}
