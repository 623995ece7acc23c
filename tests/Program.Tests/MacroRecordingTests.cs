using System.Reflection;
using sidekick.Core.Models;
using sidekick.Infra;
using Xunit;

namespace sidekick.Tests
{
    /// <summary>
    /// The hooks cannot be installed here, so the test sets the state that StartRecording sets and
    /// calls the handlers that the keyboard hook calls.
    /// </summary>
    public class MacroRecordingTests
    {
        private const int Ctrl = 0xA2, C = 0x43, Alt = 0xA4, Zero = 0x30;

        [Fact]
        public void CtrlCBetweenTwoAltZerosIsRecordedAsDownsAndUpsWithoutTheHotkey()
        {
            var service = new Win32MacroService();
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(Win32MacroService).GetField("_isRecording", flags)!.SetValue(service, true);
            // Started by Alt+0: Alt is still held.
            typeof(Win32MacroService).GetField("_altHeld", flags)!.SetValue(service, true);
            void Key(string handler, int vk) => typeof(Win32MacroService).GetMethod(handler, flags)!.Invoke(service, new object[] { vk });
            List<MacroAction>? recorded = null;
            service.RecordingStopped += steps => recorded = steps;

            Key("OnKeyUp", Zero);
            Key("OnKeyUp", Alt);
            Key("OnKeyDown", Ctrl);
            Key("OnKeyDown", C);
            Key("OnKeyDown", C);
            Key("OnKeyUp", C);
            Key("OnKeyUp", Ctrl);
            Key("OnKeyDown", Alt);
            Key("OnKeyDown", Zero);
            service.StopRecording();

            Assert.Equal(
                new[] { ("KeyDown", Ctrl), ("KeyDown", C), ("KeyUp", C), ("KeyUp", Ctrl) },
                recorded!.Select(s => (s.ActionType, s.VirtualKeyCode)));
        }
    }
}
