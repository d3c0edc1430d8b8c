/*
 * Stand-in for kernel32's Beep(freq, dur), which Mono does not have (and there is no PC speaker
 * here). It prints one line with the frequency and the duration to standard output, waits for the
 * duration and returns TRUE. The library's EVVETIA.GEN.Tools.dll.config maps kernel32.dll's Beep
 * to this file's build, libkernel32beep.so, for Mono.
 */
#include <stdio.h>
#include <unistd.h>

int Beep(int freq, int dur)
{
    printf("Beep: %d Hz %d ms\n", freq, dur);
    fflush(stdout);
    usleep((useconds_t)dur * 1000);
    return 1;
}
