/*
 * Stand-in for the Windows calls that Mono lacks, built as libwin32stub.so and reached through
 * the <dllmap> entries of the exes' App.config:
 *   kernel32.dll GetPrivateProfileString  - INI section/key lookup, default when absent, cut to
 *                                           the buffer size as Windows does
 *   kernel32.dll GetDiskFreeSpaceEx       - statvfs of the folder (the current folder for NULL)
 *   wininet.dll  InternetGetConnectedState - connected when the machine has a default route
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sys/statvfs.h>

static void slashes(char *dst, const char *src, size_t size)
{
	size_t i;
	for (i = 0; src[i] && i + 1 < size; i++)
		dst[i] = src[i] == '\\' ? '/' : src[i];
	dst[i] = 0;
}

static char *trim(char *s)
{
	char *end;
	while (isspace((unsigned char)*s))
		s++;
	end = s + strlen(s);
	while (end > s && isspace((unsigned char)end[-1]))
		*--end = 0;
	return s;
}

static unsigned int copy_out(const char *value, char *out, unsigned int size)
{
	size_t n = strlen(value);
	if (size == 0)
		return 0;
	if (n > size - 1)
		n = size - 1;
	memcpy(out, value, n);
	out[n] = 0;
	return (unsigned int)n;
}

unsigned int GetPrivateProfileString(const char *app, const char *key, const char *def,
	char *out, unsigned int size, const char *file)
{
	char path[4096], line[4096], *s, *eq;
	int in_section = 0;
	FILE *f;

	slashes(path, file ? file : "", sizeof path);
	f = fopen(path, "r");
	if (f && app && key) {
		while (fgets(line, sizeof line, f)) {
			s = trim(line);
			if (*s == '[') {
				eq = strchr(s, ']');
				if (eq)
					*eq = 0;
				in_section = strcasecmp(trim(s + 1), app) == 0;
			} else if (in_section && (eq = strchr(s, '=')) != NULL) {
				*eq = 0;
				if (strcasecmp(trim(s), key) == 0) {
					fclose(f);
					return copy_out(trim(eq + 1), out, size);
				}
			}
		}
	}
	if (f)
		fclose(f);
	return copy_out(def ? def : "", out, size);
}

int GetDiskFreeSpaceEx(const char *dir, unsigned long long *avail, unsigned long long *total,
	unsigned long long *free_total)
{
	char path[4096];
	struct statvfs st;

	slashes(path, dir ? dir : ".", sizeof path);
	if (statvfs(path, &st) != 0)
		return 0;
	*avail = (unsigned long long)st.f_bavail * st.f_frsize;
	*total = (unsigned long long)st.f_blocks * st.f_frsize;
	*free_total = (unsigned long long)st.f_bfree * st.f_frsize;
	return 1;
}

int InternetGetConnectedState(int *description, int reserved)
{
	char line[512], iface[64];
	unsigned long dest;
	int found = 0;
	FILE *f = fopen("/proc/net/route", "r");

	(void)reserved;
	if (!f)
		return 0;
	while (fgets(line, sizeof line, f))
		if (sscanf(line, "%63s %lx", iface, &dest) == 2 && dest == 0)
			found = 1;
	fclose(f);
	*description = found ? 1 : 0;
	return found;
}
