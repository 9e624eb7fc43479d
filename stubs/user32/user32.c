/* Stand-in for user32.dll off Windows: only SetForegroundWindow, the one call FocusMELREMEX makes.
   It reports the window handle it was asked to bring to the front and returns whether it was non-zero. */
#include <stdio.h>

int SetForegroundWindow(void *hWnd)
{
    printf("SetForegroundWindow(%p)\n", hWnd);
    fflush(stdout);
    return hWnd != NULL;
}
