/* Stand-in for Windows' dwmapi.dll under Mono: desktop composition is off, so the frame is
   never extended. Built into libdwmapi.so beside the programs. */
int DwmIsCompositionEnabled(int *enabled)
{
    *enabled = 0;
    return 0;
}

int DwmExtendFrameIntoClientArea(void *hwnd, const void *margins)
{
    (void)hwnd;
    (void)margins;
    return 0;
}
