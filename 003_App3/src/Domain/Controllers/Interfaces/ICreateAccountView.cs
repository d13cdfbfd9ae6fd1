/*
 * Callbacks for an account creation screen: show a warning text or close the screen.
 */
namespace App3.Domain.Controllers.Interfaces
{
    public interface ICreateAccountView
    {
        void UpdateWarning(string error);
        void DismissView();
    }
}
