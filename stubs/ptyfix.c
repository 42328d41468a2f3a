/*
 * Stand-in for the serial hardware's modem lines (LD_PRELOAD library). Mono's SerialPort sets the
 * modem lines when it opens a port, which a pseudo-terminal refuses with ENOTTY. This ioctl calls
 * the real one and turns exactly that failure into success, TIOCMGET reporting no lines set, so
 * that the unchanged SerialPort code can open one end of a socat pty pair.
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
	va_start(args, request);
	void *arg = va_arg(args, void *);
	va_end(args);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	int result = real_ioctl(fd, request, arg);
	if (result == -1 && errno == ENOTTY &&
		(request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
	{
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}
