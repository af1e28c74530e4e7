using System;

namespace GARTATRO.Exceptions
{
    /// <summary>
    /// A refusal whose message is meant for the user, as it stands.
    /// </summary>
    public class CustomException : Exception
    {
        public CustomException(string message) : base(message)
        {
        }
    }
}
