using System.Windows.Controls;
using sidekick.Core;

namespace sidekick.Tools.Toolbox
{
    /// <summary>
    /// Toolbox tool. Its view is created on first use and then reused.
    /// </summary>
    public class ToolboxModule : IToolModule
    {
        private ToolboxView? _view;

        public string ToolName => LocalizationManager.Instance["Toolbox"];
        public string ToolIcon => "🧰";
        public bool IsEnabled { get; set; } = true;

        public void Initialize()
        {
            _view = new ToolboxView();
        }

        public UserControl GetView()
        {
            if (_view == null) Initialize();
            return _view!;
        }
    }
}
