/*
 * Checks the global keyboard hook with real key events sent through the xdotool command. A plain
 * Print Screen raises the event, Alt+Print does not, and after disposal nothing is counted.
 */
using System.Diagnostics;
using Xunit;
using static ScreenGo.Tests.Gui;

namespace ScreenGo.Tests;

public class KeyboardHookTests
{
    /// <summary>
    /// Waiting for xdotool to exit means the key has been sent before the test goes on.
    /// </summary>
    static void Press(string keys) => Process.Start(new ProcessStartInfo("xdotool", "key " + keys) { UseShellExecute = false })!.WaitForExit();

    [Fact]
    public void PrintScreenRaisesTheEventButAltPrintDoesNot()
    {
        var presses = 0;
        using (var hook = new KeyboardHook())
        {
            hook.PrintScreen += () => Interlocked.Increment(ref presses);
            Press("Print");
            Pump(() => presses == 1);
            Press("alt+Print");
            Press("Print");
            Pump(() => presses == 2);
        }

        // Once disposed the hook is gone.
        Press("Print");
        // A fixed wait is used instead of Pump because no event should arrive to end it.
        Thread.Sleep(300);
        Assert.Equal(2, presses);
    }
}
