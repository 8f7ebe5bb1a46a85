// Stand-in for the Acr.UserDialogs package, which is not served here: only the members the app
// calls. On the stand-in phone the loading dialog is a line of text.
using System;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public void ShowLoading(string title) => Console.WriteLine("[loading] " + title);

        public void HideLoading() => Console.WriteLine("[loading hidden]");
    }
}
