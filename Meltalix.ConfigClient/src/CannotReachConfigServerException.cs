/*
 * Exception whose message names the config server host that could not be reached.
 */
using System;

namespace Meltalix.ConfigClient
{
    public class CannotReachConfigServerException : Exception
    { 
        public CannotReachConfigServerException(string host)
            : base("Cannot reach config server on: " + host)
        {
            
        }
    }
}
