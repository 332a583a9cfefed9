/*
 * Checks a WPF input value as required: the value is turned into text, and an empty result fails
 * with a message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);
            // Null becomes empty text, so it fails like an empty string instead of throwing on
            // ToString.
            if (value == null)
            {
                value = string.Empty;
            }
            // Only zero-length text fails, so a value of just spaces passes.
            if (value.ToString().Length <= 0)
            {
                result = new ValidationResult(false, "This field is required.");
            }

            return result;
        }
    }
}
