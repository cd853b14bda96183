/*
 * Exception type that hands a message and a caller-supplied stack trace string to
 * StackTraceIncludedException.
 */
using CaldaTra.ErrorHandling;

namespace PocketGameDeveloper.src.ErrorHandling {
    public class ObjectPrefabFailedToLoadException : StackTraceIncludedException {
        public ObjectPrefabFailedToLoadException(string message, string stackTrace) : base(message, stackTrace) { }
    }
}
