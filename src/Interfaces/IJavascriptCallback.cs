/*
 * Exposes an Id-tagged callback whose ExecuteAsync takes any arguments and returns a response
 * task.
 */
using System.Threading.Tasks;

namespace EmbeddedBrowser.Interfaces {

    public interface IJavascriptCallback {
        bool CanExecute { get; }
        Task<IJavascriptResponse> ExecuteAsync(params object[] parameters);
        long Id { get; }
        bool IsDisposed { get; }
    }
}
