/*
 * Stand-in for the Win32 and Windows C runtime functions that the bridge imports and Linux lacks:
 * itoa and ltoa (msvcrt), GetCurrentThreadId, TlsAlloc, TlsSetValue and FormatMessageA (kernel32).
 * bridge.dll.config sends those imports here; the build compiles this file to libwin32.so.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdio.h>
#include <string.h>
#include <sys/syscall.h>
#include <unistd.h>

/* Writes value in radix 2 to 36 into str; only radix 10 shows a sign, other radixes show the
   value's 32 bits unsigned. */
char *itoa(int value, char *str, int radix)
{
	char digits[33];
	unsigned int u = value < 0 && radix == 10 ? 0u - (unsigned int)value : (unsigned int)value;
	int n = 0;
	char *s = str;

	if (radix < 2 || radix > 36) {
		*str = 0;
		return str;
	}
	do {
		digits[n++] = "0123456789abcdefghijklmnopqrstuvwxyz"[u % radix];
		u /= radix;
	} while (u != 0);
	if (value < 0 && radix == 10)
		*s++ = '-';
	while (n > 0)
		*s++ = digits[--n];
	*s = 0;
	return str;
}

/* A Windows long is 32 bits, so ltoa is itoa. */
char *ltoa(int value, char *str, int radix)
{
	return itoa(value, str, radix);
}

unsigned int GetCurrentThreadId(void)
{
	return (unsigned int)syscall(SYS_gettid);
}

/* 0xFFFFFFFF is TLS_OUT_OF_INDEXES. */
unsigned int TlsAlloc(void)
{
	pthread_key_t key;
	return pthread_key_create(&key, NULL) == 0 ? (unsigned int)key : 0xFFFFFFFFu;
}

int TlsSetValue(unsigned int index, void *value)
{
	return pthread_setspecific((pthread_key_t)index, value) == 0;
}

/* The system's text for message number id, in buffer; the flags, source, language and
   arguments are not used. Returns the characters written, without the terminator. */
unsigned int FormatMessageA(unsigned int flags, const void *source, unsigned int id,
	unsigned int language, char *buffer, unsigned int size, void *arguments)
{
	int n;

	if (size == 0)
		return 0;
	n = snprintf(buffer, size, "%s", strerror((int)id));
	return n < 0 ? 0 : (unsigned int)n < size ? (unsigned int)n : size - 1;
}
