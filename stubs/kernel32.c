/* Stand-in for Windows' Beep from kernel32.dll: the beep is written to standard error. */
#include <stdio.h>

int Beep(int freq, int duration)
{
    fprintf(stderr, "Beep %d Hz %d ms\n", freq, duration);
    return 1;
}
