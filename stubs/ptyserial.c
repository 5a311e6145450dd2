/*
 * Stand-in support, not part of the program: an LD_PRELOAD library that lets Mono 6.8's
 * SerialPort open a pseudo-terminal (the module stand-in, stubs/module.py) as it opens a USB
 * serial adapter. It changes only what a pty refuses and passes all else to the next definition.
 * Built by run.sh: gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <linux/serial.h>

#ifndef BOTHER
#define BOTHER 0010000
#endif

/* The kernel's struct termios2, which TCGETS2/TCSETS2 take. */
struct termios2_
{
	tcflag_t c_iflag, c_oflag, c_cflag, c_lflag;
	cc_t c_line, c_cc[19];
	speed_t c_ispeed, c_ospeed;
};

static int next_ioctl(int fd, unsigned long request, void *arg)
{
	static int (*next)(int, unsigned long, ...);
	if (!next)
		next = dlsym(RTLD_NEXT, "ioctl");
	return next(fd, request, arg);
}

int ioctl(int fd, unsigned long request, ...)
{
	va_list ap;
	va_start(ap, request);
	void *arg = va_arg(ap, void *);
	va_end(ap);
	int result = next_ioctl(fd, request, arg);
	if (result == 0 || errno != ENOTTY)
		return result;
	if (request == TIOCMGET)
	{
		*(int *)arg = 0;
		return 0;
	}
	if (request == TIOCGSERIAL)
	{
		memset(arg, 0, sizeof(struct serial_struct));
		((struct serial_struct *)arg)->baud_base = 921600;
		return 0;
	}
	if (request == TIOCSSERIAL)
	{
		const struct serial_struct *serial = arg;
		struct termios2_ t;
		if (next_ioctl(fd, _IOR('T', 0x2A, struct termios2_), &t) != 0)
			return -1;
		t.c_cflag = (t.c_cflag & ~CBAUD) | BOTHER;
		t.c_ispeed = t.c_ospeed = serial->baud_base / serial->custom_divisor;
		return next_ioctl(fd, _IOW('T', 0x2B, struct termios2_), &t);
	}
	return result;
}

int tcsetattr(int fd, int actions, const struct termios *termios)
{
	static int (*next)(int, int, const struct termios *);
	if (!next)
		next = dlsym(RTLD_NEXT, "tcsetattr");
	struct termios copy = *termios;
	int lines;
	if (next_ioctl(fd, TIOCMGET, &lines) != 0 && errno == ENOTTY)
	{
		copy.c_cflag &= ~(PARENB | CMSPAR);
		if (termios->c_cflag & PARENB)
			copy.c_cflag |= CMSPAR;
	}
	return next(fd, actions, &copy);
}
