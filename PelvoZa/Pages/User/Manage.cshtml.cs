namespace PelvoZa.Pages.User;

/// <summary>
/// The signed-in user's account page; ChangePassword returns here with its message.
/// </summary>
public class ManageModel : MeldeVexPageModel
{
    public void OnGet(string message = "", bool success = true)
    {
        ResultMessage = message;
        ActionSuccessful = success;
    }
}
