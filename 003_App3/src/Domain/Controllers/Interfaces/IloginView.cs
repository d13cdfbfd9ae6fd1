/*
 * Login screen callbacks: refresh the GUI, optionally to exit, or show an error.
 */
namespace App3.Domain.Controllers.Interfaces
{
    public interface IloginView
    {
        void RefreshGui(bool bexit = false);
        void DisplayError(string error);
    }
}
