/* Stand-in for the game, MELREMEX.exe: no game runs here. It prints the arguments it was started with
   and keeps running for a minute, so that FocusMELREMEX can find it. */
#include <stdio.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    printf("MELREMEX stand-in started with %d argument(s)\n", argc - 1);
    for (int i = 1; i < argc; i++)
        printf("  %d: %s\n", i, argv[i]);
    fflush(stdout);
    sleep(60);
    return 0;
}
