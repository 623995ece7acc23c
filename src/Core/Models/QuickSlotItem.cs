/*
 * A bindable quick slot whose Content and Index raise change notifications, with a command that
 * fills the slot from a clipboard entry or from any other object. DisplayIndex and ShortcutText
 * are computed from the index and raise nothing themselves, while the Index setter raises two
 * extra notifications whenever the index changes.
 */
using System.Collections.Generic;
using System.Windows.Input;
using sidekick.UI.Common;

namespace sidekick.Core.Models
{
    public class QuickSlotItem : ViewModelBase
    {
        private string _content = string.Empty;
        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value, fa.gk.ep());
        }

        private int _index;
        public int Index
        {
            get => _index;
            set
            {
                // The extra notifications go out only when SetProperty returns true, so assigning
                // the same index again raises nothing more.
                if (SetProperty(ref _index, value, fa.gk.eU()))
                {
                    OnPropertyChanged(fa.gk.eu());
                    OnPropertyChanged(fa.gk.eV());
                }
            }
        }

        /// <summary>
        /// One-based text: Index 0 gives "1".
        /// </summary>
        public string DisplayIndex => (_index + 1).ToString();
        public string ShortcutText => $"{fa.gk.dg()}{DisplayIndex}";

        /// <summary>
        /// IsMacro and MacroActions raise no notifications when set.
        /// </summary>
        private bool _isMacro;
        public bool IsMacro
        {
            get => _isMacro;
            set => _isMacro = value;
        }

        private List<MacroAction>? _macroActions;
        public List<MacroAction>? MacroActions
        {
            get => _macroActions;
            set => _macroActions = value;
        }

        private readonly ICommand _setContentCommand;
        public ICommand SetContentCommand => _setContentCommand;

        public QuickSlotItem()
        {
            _setContentCommand = new RelayCommand(param =>
            {
                if (param is ClipboardItem item)
                {
                    Content = item.Content;
                    IsMacro = item.IsMacro;
                    // Copying the list keeps later edits to the clipboard item's list from
                    // changing this slot, though the MacroAction objects themselves are still
                    // shared.
                    MacroActions = item.MacroActions != null ? new System.Collections.Generic.List<MacroAction>(item.MacroActions) : null;
                }
                else if (param != null)
                {
                    // Any other non-null argument is stored as its ToString text and clears the
                    // macro data; a null argument leaves the slot untouched.
                    Content = param.ToString() ?? fa.gk.dG();
                    IsMacro = false;
                    MacroActions = null;
                }
            });
        }
    }
}
