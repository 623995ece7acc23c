/*
 * Describes a pluggable tool with a name, an icon, an enabled flag, an Initialize step and a WPF
 * view.
 */
using System.Windows.Controls;

namespace sidekick.Core;

public interface IToolModule
{
    string ToolName { get; }
    string ToolIcon { get; }
    bool IsEnabled { get; set; }
    void Initialize();
    UserControl GetView();
}
