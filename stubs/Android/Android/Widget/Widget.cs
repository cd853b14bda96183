// Stand-in for Android.Widget.TextView / EditText (Xamarin.Android): a text field holding its
// text, cursor position and input type; the stand-in user types into it (see AlertDialog).
namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>Null is kept as empty text, as Android does.</summary>
        public string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; }
        }

        private string text = string.Empty;

        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;
    }

    public class EditText : TextView
    {
        public EditText(Android.Content.Context context) : base(context)
        {
        }

        internal int Selection { get; private set; }

        /// <summary>Places the cursor; outside 0..Text.Length throws, as on Android.</summary>
        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length)
            {
                throw new Java.Lang.Throwable("setSelection(" + index + ") out of bounds for length " + Text.Length);
            }
            Selection = index;
        }

        /// <summary>The stand-in user replaces the field's text with what they type.</summary>
        internal void Type(string typed)
        {
            Text = typed;
            Selection = Text.Length;
        }
    }
}

namespace Android.Text
{
    /// <summary>Stand-in for Android.Text.InputTypes: keyboard kinds a text field asks for.</summary>
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        TextVariationPassword = 0x80,
    }
}
