namespace CaldaTra.UI
{
    /*
     * This class is to be used by transitions to
     * describe what needs to happen next.
     */
    public class TransitionIntent
    {
        /// <summary>
        /// Set only at construction; the transition fills in IntentResult and ResultValue
        /// afterwards to report its outcome.
        /// </summary>
        public int IntCode { get; private set; }
        public object SourceValue { get; private set; }
        public TransitionIntentResult IntentResult { get; set; }
        public object ResultValue { get; set; }

        /// <summary>
        /// Codes of the intents the opening screen starts, read back when their screen returns.
        /// </summary>
        public enum IntentCodes { EditorScreen = 1, Community = 2 }

        public TransitionIntent(int intCode, object sourceValue)
        {
            IntCode = intCode;
            SourceValue = sourceValue;
        }

        /// <summary>
        /// An intent with only its code, for a screen that needs no source value.
        /// </summary>
        public TransitionIntent(int intCode) : this(intCode, null)
        {
        }
    }
}
