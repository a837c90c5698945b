/*
 * Checks a user-entered display name and returns its cleaned form. Null or blank input is
 * accepted, and any other input is rejected with an error message if it has characters outside the
 * allowed set. Valid input is trimmed, and each run of whitespace in it is collapsed to one space.
 */
using System;
using System.Text.RegularExpressions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Resources;

namespace Shared.Client.Logic.Profile
{
    public static class DisplayNameValidation
    {
        public static bool Validate(string name, out string parsedName, out ErrorMessage errorMessage)
        {
            // Blank input returns the original string untouched, so "  " comes back as "  " and
            // not as an empty string.
            parsedName = name;
            var trimmedDisplayName = name?.Trim();

            if (String.IsNullOrEmpty(trimmedDisplayName))
            {
                errorMessage = null;
                return true;
            }

            var regex = new Regex(@"^[\w\s-_.' ]*$");
            if(!regex.IsMatch(trimmedDisplayName))
            {
                errorMessage = new ErrorMessage(DisplayMessages.DisplayNameNoSpecialChar);
                return false;
            }

            // Example: "  Ann   Lee " trims to "Ann   Lee" and becomes "Ann Lee", while a single
            // tab between words is left as is.
            parsedName = Regex.Replace(trimmedDisplayName, @"\s\s+", " ");

            errorMessage = null;
            return true;
        }
    }
}
