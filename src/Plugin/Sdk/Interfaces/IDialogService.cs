/*
 * Shows the user a titled message with a button caption.
 */
namespace Plugin.Sdk.Interfaces
{
    public interface IDialogService
    {
        void ShowNotification(string title, string message, string buttonText);
    }
}
