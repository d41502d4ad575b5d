/* Part of the device stand-in: an LD_PRELOAD shim that lets Mono's SerialPort open a pseudo-terminal.
   A pty refuses the modem-line ioctls with ENOTTY; only then they are answered from a remembered value. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int modem_lines;

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	va_start(ap, request);
	int *arg = va_arg(ap, int *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	int result = real_ioctl(fd, request, arg);
	if (result != -1 || errno != ENOTTY)
		return result;
	switch (request) {
	case TIOCMGET: *arg = modem_lines; return 0;
	case TIOCMSET: modem_lines = *arg; return 0;
	case TIOCMBIS: modem_lines |= *arg; return 0;
	case TIOCMBIC: modem_lines &= ~*arg; return 0;
	}
	return result;
}
