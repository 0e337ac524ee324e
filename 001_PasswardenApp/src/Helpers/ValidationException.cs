/*
 * An exception that carries a numeric Code with its message; Code is -1 when no code is given.
 */
using System;

namespace Passwarden.App.Helpers
{
    public class ValidationException : Exception
    {
        public int Code { get; set; }

        public ValidationException(string message, int code = -1) : base(message)
        {
            Code = code;
        }
    }
}
