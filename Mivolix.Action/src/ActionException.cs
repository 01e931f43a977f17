using System;

namespace Mivolix.Action
{
    /// <summary>
    /// Thrown by an action when sending fails; the host shows its message.
    /// </summary>
    public class ActionException : Exception
    {
        public ActionException()
        {
        }

        public ActionException(string message)
            : base(message)
        {
        }

        public ActionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
