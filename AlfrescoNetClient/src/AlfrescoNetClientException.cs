using System;

namespace AlfrescoNetClient
{
    /// <summary>
    /// When there is an error this class defines the error
    /// </summary>
    public class AlfrescoNetClientException : System.Exception
    {
        /// <summary>
        /// Exception specifies the error message; 
        /// </summary>
        /// <param name="message">the error message</param>
        public AlfrescoNetClientException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Exception specifies the error message and an inner exception; 
        /// </summary>
        /// <param name="message">the external error message</param>
        /// <param name="exception">inner exception</param>
        public AlfrescoNetClientException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
