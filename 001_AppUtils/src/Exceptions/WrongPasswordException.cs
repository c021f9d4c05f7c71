/*
 * Raises an MtoException whose code is always WrongPassword, with or without an inner exception
 * that carries the underlying cause.
 */
using System;
using VelrivikApi;

namespace AppUtils.Exceptions
{
   
    /// <summary>
    /// wrong password or username
    /// </summary>
    public class WrongPasswordException : MtoException
    {
        public WrongPasswordException(string errorMessage)
            : base(errorMessage, VelrivikApiExceptionCode.WrongPassword)
        {
        }

        public WrongPasswordException(string errorMessage, Exception innerEx)
            : base(errorMessage, VelrivikApiExceptionCode.WrongPassword, innerEx)
        {
        }
    }
}
