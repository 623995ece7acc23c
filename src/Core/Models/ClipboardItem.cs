/*
 * Describes one captured entry: text content, a creation time, and an optional list of macro
 * steps; nothing here ties IsMacro to whether MacroActions is set.
 */
using System;
using System.Collections.Generic;

namespace sidekick.Core.Models
{
    public class ClipboardItem
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string, which the setter can replace.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();
        public string Id
        {
            get => _id;
            set => _id = value;
        }

        private string _content = string.Empty;
        public string Content
        {
            get => _content;
            set => _content = value;
        }

        /// <summary>
        /// Taken from local time when the object is constructed, not when content is assigned.
        /// </summary>
        private DateTime _timestamp = DateTime.Now;
        public DateTime Timestamp
        {
            get => _timestamp;
            set => _timestamp = value;
        }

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
    }
}
