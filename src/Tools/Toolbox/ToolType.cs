/*
 * Lists the three kinds of toolbox entry: a URL, a program or a folder.
 */
namespace sidekick.Tools.Toolbox;

public enum ToolType { Url, Program, Folder }
