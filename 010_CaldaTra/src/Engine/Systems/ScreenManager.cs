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
    }
}
