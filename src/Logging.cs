/*
 * Static front for the logger registered with the service locator, looked up once when the class
 * is first used. Error, Info and Warn each have five overloads that differ only in the category
 * passed to the private Log helpers, which format the text with string.Format and hand it to the
 * logger. When no logger was registered, every call returns without formatting or logging
 * anything.
 */
using Pritebex.Toolkit;
using Pritebex.Toolkit.Logging;

namespace DirectConnect
{
    /// <summary>
    /// Logging support class
    /// </summary>
    internal static class Logging
    {
        #region Fields
        /// <summary>
        /// Set once by the static constructor and never replaced, so no later lookup happens after
        /// this class is first used.
        /// </summary>
        private static ILogger _logger;
        #endregion Fields

        #region Constructor
        static Logging()
        {
            _logger = ServiceLocator.GetInstance<ILogger>();
        }
        #endregion Constructor

        #region Error
        /// <summary>
        /// Calls with one to three format arguments bind to the fixed-arity overloads, so only four
        /// or more arguments, or an explicit array, reach this params form.
        /// </summary>
        public static void Error(string format, params object[] args)
        {
            Log(Category.Error, format, args);
        }

        /// <summary>
        /// The message is logged as given, so braces in it are never treated as placeholders.
        /// </summary>
        public static void Error(string message)
        {
            Log(Category.Error, message);
        }

        public static void Error(string format, object arg0)
        {
            Log(Category.Error, format, arg0);
        }

        public static void Error(string format, object arg0, object arg1)
        {
            Log(Category.Error, format, arg0, arg1);
        }

        public static void Error(string format, object arg0, object arg1, object arg2)
        {
            Log(Category.Error, format, arg0, arg1, arg2);
        }
        #endregion Error

        #region Info
        public static void Info(string format, params object[] args)
        {
            Log(Category.Info, format, args);
        }

        public static void Info(string message)
        {
            Log(Category.Info, message);
        }

        public static void Info(string format, object arg0)
        {
            Log(Category.Info, format, arg0);
        }

        public static void Info(string format, object arg0, object arg1)
        {
            Log(Category.Info, format, arg0, arg1);
        }

        public static void Info(string format, object arg0, object arg1, object arg2)
        {
            Log(Category.Info, format, arg0, arg1, arg2);
        }
        #endregion Info

        #region Warn
        public static void Warn(string format, params object[] args)
        {
            Log(Category.Warn, format, args);
        }

        public static void Warn(string message)
        {
            Log(Category.Warn, message);
        }

        public static void Warn(string format, object arg0)
        {
            Log(Category.Warn, format, arg0);
        }

        public static void Warn(string format, object arg0, object arg1)
        {
            Log(Category.Warn, format, arg0, arg1);
        }

        public static void Warn(string format, object arg0, object arg1, object arg2)
        {
            Log(Category.Warn, format, arg0, arg1, arg2);
        }
        #endregion Warn

        #region Private Methods
        /// <summary>
        /// A format whose placeholders refer past the supplied arguments makes string.Format throw
        /// FormatException, which reaches the caller; the format is parsed only when a logger
        /// exists.
        /// </summary>
        private static void Log(Category category, string format, params object[] args)
        {
            if (_logger != null)
            {
                _logger.Log(category, string.Format(format, args));
            }
        }

        /// <summary>
        /// The single-message path never calls string.Format.
        /// </summary>
        private static void Log(Category category, string message)
        {
            if (_logger != null)
            {
                _logger.Log(category, message);
            }
        }

        private static void Log(Category category, string format, object arg0)
        {
            if (_logger != null)
            {
                _logger.Log(category, string.Format(format, arg0));
            }
        }

        private static void Log(Category category, string format, object arg0, object arg1)
        {
            if (_logger != null)
            {
                _logger.Log(category, string.Format(format, arg0, arg1));
            }
        }

        private static void Log(Category category, string format, object arg0, object arg1, object arg2)
        {
            if (_logger != null)
            {
                _logger.Log(category, string.Format(format, arg0, arg1, arg2));
            }
        }
        #endregion Private Methods
    }
}
