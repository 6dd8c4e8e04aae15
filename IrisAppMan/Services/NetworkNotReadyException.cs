/*
 * Exception type carrying a message and inner cause for network readiness failures.
 */
using System;

namespace IrisAppMan.Services{
    public class NetworkNotReadyException : Exception{
        public NetworkNotReadyException(string message, Exception inner) : base(message, inner){ }
    }
}
