// Stand-in for Jarvis.Utils' Validate: e-mail and "dd/MM/yyyy" date checks and parsing.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Jarvis.Utils
{
    public static class Validate
    {
        public static bool Email(string email) =>
            email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool Date(string date) => DateTime(date).HasValue;

        public static System.DateTime? DateTime(string date) =>
            System.DateTime.TryParseExact(date, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                ? data : (System.DateTime?)null;
    }
}
