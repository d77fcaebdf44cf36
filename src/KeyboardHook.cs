/*
 * Installs a system-wide low-level keyboard hook on a dedicated background thread that runs its
 * own message loop, and turns PrtScn presses made without Alt into the PrintScreen event. The
 * constructor blocks until that thread has recorded its id and tried to install the hook.
 * HookCallback runs on the hook thread, so PrintScreen handlers are called there, not on the UI
 * thread. Dispose posts WM_QUIT to end the loop, after which the thread removes the hook itself.
 */
using System.Runtime.InteropServices;

namespace ScreenGo;

/// <summary>
/// Global low-level keyboard hook. Runs on its own thread with its own
/// message pump because a low-level hook callback is serviced by the thread
/// that installed it.
/// </summary>
sealed class KeyboardHook : IDisposable
{
    const int WH_KEYBOARD_LL = 13;
    const int WM_KEYUP = 0x0101;
    const int WM_SYSKEYUP = 0x0105;
    const uint WM_QUIT = 0x0012;
    const int LLKHF_ALTDOWN = 0x20;

    /// <summary>
    /// Holding the delegate in a field keeps it reachable for as long as native code may call it.
    /// Otherwise the garbage collector could reclaim it while the hook still points at it.
    /// </summary>
    readonly LowLevelKeyboardProc proc;
    readonly Thread thread;
    IntPtr hook;
    uint threadId;

    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll", SetLastError = true)]
    static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

    [DllImport("user32.dll")]
    static extern bool TranslateMessage(ref MSG lpMsg);

    [DllImport("user32.dll")]
    static extern IntPtr DispatchMessage(ref MSG lpMsg);

    [DllImport("user32.dll", SetLastError = true)]
    static extern bool PostThreadMessage(uint idThread, uint msg, IntPtr wParam, IntPtr lParam);

    [DllImport("kernel32.dll")]
    static extern uint GetCurrentThreadId();

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    static extern IntPtr GetModuleHandle(string? lpModuleName);

    struct MSG
    {
        public IntPtr hwnd;
        public uint message;
        public IntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public int ptX;
        public int ptY;
    }

    delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

    /// <summary>Raised on PrtScn key up without Alt; alt-print is left to Windows.</summary>
    public event Action? PrintScreen;

    public KeyboardHook()
    {
        proc = HookCallback;
        // The wait makes threadId and hook valid before the constructor returns, so a Dispose
        // right after construction can still post WM_QUIT.
        using var ready = new ManualResetEventSlim(false);
        thread = new Thread(() =>
        {
            threadId = GetCurrentThreadId();
            hook = SetWindowsHookEx(WH_KEYBOARD_LL, proc, GetModuleHandle(null), 0);
            ready.Set();
            // GetMessage returns 0 for WM_QUIT and -1 on error, and the > 0 test ends the loop on
            // both.
            while (GetMessage(out var msg, IntPtr.Zero, 0, 0) > 0)
            {
                TranslateMessage(ref msg);
                DispatchMessage(ref msg);
            }

            // Unhooking happens on the same thread that installed the hook, once the loop has
            // ended.
            if (hook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hook);
                hook = IntPtr.Zero;
            }
        })
        {
            IsBackground = true,
            Name = "ScreenGo keyboard hook",
        };
        thread.Start();
        ready.Wait();
    }

    IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        // A negative nCode must be passed straight to the next hook without being examined.
        if (nCode >= 0)
        {
            // In the hook struct, the virtual key sits at offset 0 and the flags at offset 8.
            var vk = Marshal.ReadInt32(lParam);
            var alt = (Marshal.ReadInt32(lParam, 8) & LLKHF_ALTDOWN) != 0;
            if (vk == (int)Keys.PrintScreen && !alt)
            {
                var message = (int)wParam;
                // Both key down and key up are swallowed, but only key up raises the event, so one
                // press gives one event even while the key auto-repeats.
                if (message == WM_KEYUP || message == WM_SYSKEYUP)
                {
                    try
                    {
                        // Handler exceptions are caught so none propagates back into the native
                        // hook call.
                        PrintScreen?.Invoke();
                    }
                    catch { }
                }

                return (IntPtr)1; // swallow so Windows' own print screen never fires
            }
        }

        return CallNextHookEx(hook, nCode, wParam, lParam);
    }

    public void Dispose()
    {
        // Resetting threadId makes a second Dispose do nothing, and Join waits at most one second
        // for the loop to stop.
        if (threadId != 0)
        {
            PostThreadMessage(threadId, WM_QUIT, IntPtr.Zero, IntPtr.Zero);
            thread.Join(1000);
            threadId = 0;
        }
    }
}
