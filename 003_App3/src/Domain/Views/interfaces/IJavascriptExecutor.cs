/*
 * Runs a JavaScript string on whatever host implements this interface.
 */
namespace App3.Domain.Views.interfaces
{
    public interface IJavascriptExecutor
    {
        void ExecuteJavascript(string javascript);
    }
}
