/*
 * An internal contract that exposes eight read-only ICommand properties, so WPF bindings can drive
 * navigation, printing, content loading and script execution.
 */
using System.Windows.Input;

namespace EmbeddedBrowser.Interfaces {

    internal interface IWpfBrowserControl {
        ICommand BackCommand { get; }
        ICommand ForwardCommand { get; }
        ICommand StopCommand { get; }
        ICommand ReloadCommand { get; }
        ICommand PrintCommand { get; }
        ICommand LoadHtmlCommand { get; }
        ICommand LoadStringCommand { get; }
        ICommand ExecuteScriptAsyncCommand { get; }
    }
}
