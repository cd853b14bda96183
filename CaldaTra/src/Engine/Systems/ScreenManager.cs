namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// Result is only meaningful when WasSuccess is true.
    /// </summary>
    public struct ScreenInputResult
    {
        public string Result;
        public bool WasSuccess;
    }

    public enum ScreenInputType
    {
        Password,
        FileName,
        EntityName,

        // The other version's names; the keyboard only treats Password apart, and the number
        // entries parse what is typed.
        Normal = EntityName,
        Text = EntityName,
        text = EntityName,
        alpha = EntityName,
        Alphabet = EntityName,
        AlphaText = EntityName,
        Name = EntityName,
        TextForName = EntityName,
        Number = EntityName,
        NumbersOnly = EntityName,
    }
}
