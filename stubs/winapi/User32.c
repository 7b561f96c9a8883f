/* Stand-in for SendMessage of the Windows API's User32.dll, built as libUser32.so. The calling
   program's window is not here: it prints the window handle and message it was sent and
   returns 0. */
#include <stdio.h>

int SendMessage(int hWnd, int msg, int wParam, void *lParam)
{
    printf("SendMessage hWnd=%d Msg=%d wParam=%d\n", hWnd, msg, wParam);
    fflush(stdout);
    return 0;
}
