/*
 * Holds one macro step as plain data: an action type string, X and Y coordinates, a virtual key
 * code and a delay in milliseconds, all zero or empty until set; nothing here checks that the
 * fields fit the action type.
 */
namespace sidekick.Core.Models
{
    public class MacroAction
    {
        private string _actionType = string.Empty;
        public string ActionType
        {
            get => _actionType;
            set => _actionType = value;
        }

        private int _x;
        public int X
        {
            get => _x;
            set => _x = value;
        }

        private int _y;
        public int Y
        {
            get => _y;
            set => _y = value;
        }

        private int _virtualKeyCode;
        public int VirtualKeyCode
        {
            get => _virtualKeyCode;
            set => _virtualKeyCode = value;
        }

        private int _delayMs;
        public int DelayMs
        {
            get => _delayMs;
            set => _delayMs = value;
        }
    }
}
