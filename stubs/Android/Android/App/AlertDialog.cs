// Stand-in for Android.App.AlertDialog (Xamarin.Android). Show() plays the user: when the
// ANDROID_STANDIN_KEYBOARD_TEXT setting (AndroidStandIn.Device.KeyboardText) gives text, the user
// types it into the dialog's text field and presses the positive button; otherwise the user backs
// out and the dialog is cancelled (CancelEvent).
using Android.Content;

namespace Android.App
{
    public class AlertDialog : Java.Lang.Object
    {
        private readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> buttons =
            new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        private string title;
        private string message;
        private Android.Views.View view;
        private bool showing;

        private AlertDialog()
        {
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public AlertDialog Create()
            {
                return new AlertDialog();
            }
        }

        public event EventHandler CancelEvent;

        public void SetTitle(string title)
        {
            this.title = title;
        }

        public void SetMessage(string message)
        {
            this.message = message;
        }

        public void SetView(Android.Views.View view)
        {
            this.view = view;
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons[whichButton] = (text, handler);
        }

        /// <summary>Shows the dialog and lets the stand-in user answer it at once.</summary>
        public void Show()
        {
            if (showing)
            {
                return;
            }
            showing = true;
            Android.Util.Log.Write("AlertDialog", "show \"" + title + "\": " + message);

            string typed = AndroidStandIn.Device.KeyboardText;
            if (typed != null && buttons.TryGetValue((int)DialogButtonType.Positive, out var positive))
            {
                if (view is Android.Widget.EditText field)
                {
                    field.Type(typed);
                }
                Android.Util.Log.Write("AlertDialog", "user typed \"" + typed + "\" and pressed " + positive.text);
                showing = false;
                positive.handler?.Invoke(this, new DialogClickEventArgs((int)DialogButtonType.Positive));
                return;
            }

            Android.Util.Log.Write("AlertDialog", "user cancelled");
            showing = false;
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
