/*
 * Wraps an error text. Its static helpers treat a null object or an empty text as "no error" and
 * filter such entries out of lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Shared.Client.Logic.Components.Ui.Types
{
    public class ErrorMessage
    {
        /// <summary>
        /// The default is an empty string, so a parameterless instance counts as no error.
        /// </summary>
        public ErrorMessage(string message = "")
        {
            Message = message;
        }

        public string Message { get; }

        public static bool HasError(ErrorMessage errorMessage)
        {
            // Null-safe: both a null ErrorMessage and a null or empty Message give false.
            return !String.IsNullOrEmpty(errorMessage?.Message);
        }

        public static List<ErrorMessage> CreateErrorMessagesList(params ErrorMessage[] errorMessages)
        {
            // Called with one argument, params wraps it in an array. A single null becomes [null]
            // and then filters to an empty list.
            return CreateErrorMessagesList(errorMessages.ToList());
        }

        public static List<ErrorMessage> CreateErrorMessagesList(List<ErrorMessage> errors)
        {
            if (errors == null)
            {
                // A null list stays null rather than becoming empty.
                return null;
            }

            return errors.Where(HasError).ToList();
        }

        public override string ToString()
        {
            // A null or empty Message yields an empty string.
            if (!String.IsNullOrEmpty(Message))
            {
                return $"{Message}";
            }

            return "";
        }
    }
}
