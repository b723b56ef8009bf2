// Replacement for the native module: the window handle type that PostMessageW takes.
public struct HWND__
{
    public int unused;
}
