/*
 * Keeps this frame's and last frame's keyboard snapshots so it can tell held keys from keys newly
 * pressed or released. It also turns newly pressed keys into typed text. Update must run once per
 * frame before any query, or both snapshots describe the same moment.
 */
namespace CaldaTra.Engine.Input;

using System.Text;
using Microsoft.Xna.Framework.Input;

public class KeyboardObject
{
    public KeyboardState CurrentState;
    public KeyboardState PreviousState;
    private StringBuilder keyboardBuilder;

    public bool IsHandled { get; set; }

    internal KeyboardObject()
    {
        CurrentState = new KeyboardState();
        // Both snapshots start equal, so no key reads as pressed or released before the first
        // Update.
        PreviousState = CurrentState;
        keyboardBuilder = new StringBuilder();
    }

    public void Update()
    {
        // IsHandled is cleared every frame, so a claim on the keyboard lasts only one frame.
        IsHandled = false;
        PreviousState = CurrentState;
        CurrentState = Keyboard.GetState();
    }

    public bool Check(Keys key)
    {
        return CurrentState.IsKeyDown(key);
    }

    public bool Pressed(Keys key)
    {
        return CurrentState.IsKeyDown(key) && !PreviousState.IsKeyDown(key);
    }

    public bool Released(Keys key)
    {
        return !CurrentState.IsKeyDown(key) && PreviousState.IsKeyDown(key);
    }

    public bool EnterPressed()
    {
        return Pressed(Keys.Enter);
    }

    public bool ShiftDown()
    {
        return CurrentState.IsKeyDown(Keys.LeftShift) || CurrentState.IsKeyDown(Keys.RightShift);
    }

    public bool IsLetterKey(Keys key)
    {
        return key >= Keys.A && key <= Keys.Z;
    }

    public bool IsNumberKey(Keys key)
    {
        return key >= Keys.D0 && key <= Keys.D9;
    }

    public bool IsWhitespaceKey(Keys key)
    {
        return key == Keys.Space || key == Keys.Tab;
    }

    public char GetShiftedLetterKey(Keys key)
    {
        // 97 and 65 are the ASCII codes of 'a' and 'A'. For Keys.C the offset from Keys.A is 2, so
        // the result is 'c', or 'C' with shift held.
        int firstnum = 97;
        if (this.ShiftDown())
        {
            firstnum = 65;
        }

        int elementDiff = ((int)key) - ((int)(Keys.A));
        return (char)(firstnum + elementDiff);
    }

    public char GetShiftedNumberKey(Keys key)
    {
        if (!ShiftDown())
        {
            // Keys.D0 through D9 carry the ASCII digit values, so Keys.D5 casts straight to '5'.
            return (char)key;
        }

        switch (key)
        {
            case Keys.D0:
                return ')';
            case Keys.D1:
                return '!';
            case Keys.D2:
                return '@';
            case Keys.D3:
                return '#';
            case Keys.D4:
                return '$';
            case Keys.D5:
                return '%';
            case Keys.D6:
                return '^';
            case Keys.D7:
                return '&';
            case Keys.D8:
                return '*';
            case Keys.D9:
                return '(';
        }

        // Any non-digit key with shift held falls through to '?'.
        return '?';
    }

    public string GetWhitespaceKey(Keys key)
    {
        switch (key)
        {
            case Keys.Tab:
                return "\t";
            case Keys.Space:
                return " ";
        }

        return "";
    }

    public string GetSpecialCharacterKey(Keys key)
    {
        bool shift = ShiftDown();
        switch (key)
        {
            // Only the minus key is mapped. Every other key yields an empty string, so nothing is
            // appended for it.
            case Keys.OemMinus:
                return shift ? "_" : "-";
        }

        return "";
    }

    /// <summary>
    /// Builds text only from keys that went down this frame, in the order GetPressedKeys lists
    /// them. Backspace and Enter are reported through the out flags and add no characters, since
    /// GetSpecialCharacterKey returns an empty string for them.
    /// </summary>
    public string CalculateKeyboardInput(out bool backspace, out bool enter)
    {
        // The builder is reused across calls, so it must be cleared first, or earlier text would
        // leak into this result.
        keyboardBuilder.Clear();

        backspace = Pressed(Keys.Back);
        enter = Pressed(Keys.Enter);

        foreach (Keys key in CurrentState.GetPressedKeys())
        {
            if (Pressed(key))
            {
                if (IsLetterKey(key))
                {
                    keyboardBuilder.Append(GetShiftedLetterKey(key));
                }
                else if (IsNumberKey(key))
                {
                    keyboardBuilder.Append(GetShiftedNumberKey(key));
                }
                else if (IsWhitespaceKey(key))
                {
                    keyboardBuilder.Append(GetWhitespaceKey(key));
                }
                else
                {
                    keyboardBuilder.Append(GetSpecialCharacterKey(key));
                }
            }
        }

        return keyboardBuilder.ToString();
    }
}
