/*
 * Exception type that carries a message and wraps the causing exception.
 */
namespace SolbeTo.Services
{
    public class LocalDatabaseException : System.Exception
    {
        /// <summary>
        /// The wrapped exception becomes InnerException.
        /// </summary>
        public LocalDatabaseException(string message, System.Exception exception) : base(message, exception) { }
    }
}
