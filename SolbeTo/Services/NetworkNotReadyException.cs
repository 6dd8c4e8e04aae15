/*
 * Exception that carries a message and wraps the exception that caused it; its only constructor
 * takes both.
 */
using System;

namespace SolbeTo.Services
{
    public class NetworkNotReadyException : Exception
    {

        public NetworkNotReadyException(string message, Exception inner) : base(message, inner) { }
    }
}
