/* Replacement of the two Kernel32.dll (Windows OS) timer calls that
 * Framework.QueryPerformanceTimer imports, for Linux: the counter is the
 * system's monotonic clock in nanoseconds. Built as Kernel32.dll.so. */
#include <time.h>

int QueryPerformanceCounter(long long *lpPerformanceCount)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*lpPerformanceCount = (long long)ts.tv_sec * 1000000000LL + ts.tv_nsec;
	return (1);
}

int QueryPerformanceFrequency(long long *lpFrequency)
{
	*lpFrequency = 1000000000LL;
	return (1);
}
