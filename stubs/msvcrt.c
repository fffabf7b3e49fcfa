/* Stand-in for the two Windows C runtime (msvcrt.dll) functions that Module1 calls, handing on to
   the C library. Built as msvcrt.dll.so by stubs/stubs.targets. */
#include <time.h>

long long _time64(long long *timeptr)
{
    time_t now = time(NULL);
    if (timeptr)
        *timeptr = now;
    return now;
}

double _difftime64(long long time1, long long time2)
{
    return difftime((time_t)time1, (time_t)time2);
}
