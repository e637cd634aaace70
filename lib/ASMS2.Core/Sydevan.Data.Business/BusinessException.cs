using System;

namespace Sydevan.Data.Business
{
    /// <summary>An error of the business rules, whose message is meant for the user.</summary>
    public class BusinessException : Exception
    {
        public BusinessException(string message) : base(message)
        {
        }
    }
}
