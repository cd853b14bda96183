// Stand-in for Java.Lang (Xamarin.Android binding): Object (base of Java callback classes),
// Throwable (a System.Exception, as in Xamarin) and Thread's default uncaught-exception handler.
namespace Java.Lang
{
    /// <summary>Base class of every Java-side object; plain on this machine.</summary>
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>A Java throwable; derives from System.Exception so it can be thrown and caught.</summary>
    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, Throwable cause) : base(message, cause)
        {
        }

        private Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }

        /// <summary>
        /// Wraps a managed exception; a Throwable is returned as it is, null gives null.
        /// </summary>
        public static Throwable FromException(System.Exception e)
        {
            if (e == null)
            {
                return null;
            }
            if (e is Throwable throwable)
            {
                return throwable;
            }
            return new Throwable(e.GetType().FullName + ": " + e.Message, e);
        }
    }

    /// <summary>Java thread: only the process-wide default uncaught-exception handler is used.</summary>
    public class Thread : Object
    {
        public interface IUncaughtExceptionHandler
        {
            void UncaughtException(Thread t, Throwable e);
        }

        private static readonly object handlerLock = new object();
        private static IUncaughtExceptionHandler defaultHandler = new ProcessEndingHandler();

        /// <summary>
        /// Starts as the runtime's own handler (report and end the process), like a fresh process.
        /// </summary>
        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler
        {
            get
            {
                lock (handlerLock)
                {
                    return defaultHandler;
                }
            }
            set
            {
                lock (handlerLock)
                {
                    defaultHandler = value;
                }
            }
        }

        /// <summary>The runtime's default: writes the throwable to stderr and ends the process.</summary>
        private class ProcessEndingHandler : Object, IUncaughtExceptionHandler
        {
            public void UncaughtException(Thread t, Throwable e)
            {
                Console.Error.WriteLine("FATAL EXCEPTION: " + e);
                System.Environment.Exit(10);
            }
        }
    }
}
