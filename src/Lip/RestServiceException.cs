using System;

namespace Lip
{
    /// <summary>
    /// Base of every failure that the REST layer raises, so one catch takes them all.
    /// </summary>
    class RestServiceException : Exception
    {
        public RestServiceException(string message) : base(message)
        {

        }
    }
}
