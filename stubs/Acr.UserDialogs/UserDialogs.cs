// Stand-in for Acr.UserDialogs (not served here): the progress and loading dialogs that the app
// shows, written as console lines.
using System;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
        int PercentComplete { get; set; }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public IProgressDialog Progress(string title)
        {
            return new ProgressDialog(title);
        }

        public void ShowLoading(string title)
        {
            Console.WriteLine("[loading] " + title);
        }

        public void HideLoading()
        {
            Console.WriteLine("[loading] done");
        }

        class ProgressDialog : IProgressDialog
        {
            readonly string title;
            int percentComplete;

            public ProgressDialog(string title)
            {
                this.title = title;
                Console.WriteLine("[progress] " + title);
            }

            public int PercentComplete
            {
                get { return percentComplete; }
                set { percentComplete = value; Console.WriteLine("[progress] " + title + " " + value + "%"); }
            }

            public void Dispose()
            {
                Console.WriteLine("[progress] " + title + " closed");
            }
        }
    }
}
