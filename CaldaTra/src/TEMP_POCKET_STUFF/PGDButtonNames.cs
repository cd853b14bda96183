namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// These strings are lookup keys for input bindings, so changing one breaks every binding that
    /// uses it.
    /// </summary>
    public static class PGDButtonNames
    {
        /// <summary>
        /// Button string name for the left button
        /// </summary>
        public const string LeftButtonName = "PGDLeft";

        /// <summary>
        /// Button string name for the right button
        /// </summary>
        public const string RightButtonName = "PGDRight";

        /// <summary>
        /// Button string name for the up button
        /// </summary>
        public const string UpButtonName = "PGDUp";
        
        /// <summary>
        /// Button string name for the down button
        /// </summary>
        public const string DownButtonName = "PGDDown";

        /// <summary>
        /// Button for the A button
        /// </summary>
        public const string AButtonName = "PGDA";

        /// <summary>
        /// Button for the B button
        /// </summary>
        public const string BButtonName = "PGDB";

        /// <summary>
        /// Button for the X button
        /// </summary>
        public const string XButtonName = "PGDX";

        /// <summary>
        /// Buttons for the Y button
        /// </summary>
        public const string YButtonName = "PGDY";
        
        /// <summary>
        /// Axis names include a space, so they must be matched exactly.
        /// </summary>
        public const string JoyStickXAxis = "Joystick X";
        public const string JoyStickYAxis = "Joystick Y";
        
        /// <summary>
        /// Axes for the second stick.
        /// </summary>
        public const string JoyStick2XAxis = "Joystick 2X";
        public const string JoyStick2YAxis = "Joystick 2Y";
    }
}
