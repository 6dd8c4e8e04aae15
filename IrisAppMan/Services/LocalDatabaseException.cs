/*
 * Exception type carrying a message and inner cause for local database failures.
 */
using System;

namespace IrisAppMan.Services{
    public class LocalDatabaseException : Exception{
        public LocalDatabaseException(string message, Exception exception) : base(message, exception){}
    }
}
