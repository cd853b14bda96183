namespace CaldaTra.Engine.Input
{
    /// <summary>
    /// A user-setable implementer. Useful for testing and overriding purposes.
    /// </summary>
    public class VirtualButtonImplementer : IButtonImplementer
    {
        /// <summary>
        /// The three flags are independent; nothing keeps ButtonPressed consistent with
        /// ButtonStatus.
        /// </summary>
        public bool ButtonStatus { get; set; }

        public bool ButtonPressed { get; set; }

        public bool ButtonReleased { get; set; }

        public void Initialize(SInput input)
        { }
    }
}
