/*
 * Stand-in for Windows' user32.dll, for Mono off Windows: the two calls that the setup window's
 * drag handler makes. There is no Windows window manager to hand the drag to, so ReleaseCapture
 * reports success and SendMessage reports that the message was handled.
 */
int ReleaseCapture(void)
{
    return 1;
}

long SendMessage(void *hWnd, int msg, int wParam, int lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}
