/*
 * Restricts and reformats what a user types into a Xamarin.Forms Entry according to the selected
 * KeyboardType. The behavior hooks the entry's TextChanged event on attach and unhooks it on
 * detach, so each edit runs OnTextChanged. That handler either restores the previous text, clears
 * the entry by assigning null, or rewrites the text with a mask. Assigning Text raises TextChanged
 * again, so each mask strips its own separators first and produces the same output when run on its
 * own result. MaxLength is read only by the Numeric branch, and CheckLeapYear only by the Date
 * branch.
 */
using System;
using Xamarin.Forms;

namespace QuabeRio.Components
{
    public class EntryBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Upper bound on text length, read only when Type is Numeric; with the default of 0, any
        /// non-empty Numeric text is reverted.
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Chooses the branch in OnTextChanged; None matches no branch, so its text is never
        /// checked or changed.
        /// </summary>
        public KeyboardType Type { get; set; }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            // Subscribing here and unsubscribing in OnDetachingFrom ties the handler's lifetime to
            // the attachment.
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            base.OnDetachingFrom(entry);
            entry.TextChanged -= OnTextChanged;
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Null or empty text skips every check, including the null that some branches assign
            // to clear the entry.
            if (sender is Entry entry && !string.IsNullOrEmpty(entry.Text))
            {
                if (Type == KeyboardType.Telephone)
                {
                    // A trailing '.' or ',', or more than 13 characters (the length of a full mask
                    // such as "(11)987654321"), puts the old text back and stops.
                    if (entry.Text[entry.Text.Length - 1] == '.' || entry.Text[entry.Text.Length - 1] == ',' || entry.Text.Length > 13)
                    {
                        entry.Text = e.OldTextValue;
                        return;
                    }

                    // Removing separators lets already formatted text re-enter as bare characters,
                    // so a second pass yields the same mask.
                    var masked = entry.Text.Replace("(", "").Replace(")", "").Replace(" ", "").Replace("-", "");

                    // Reachable when the text held only separators, such as "()".
                    if (masked.Length == 0)
                    {
                        masked = "";
                    }
                    else if (masked.Length <= 2)
                    {
                        masked = masked.Substring(0, masked.Length);
                    }
                    else if (masked.Length <= 3)
                    {
                        var areaCode = masked.Substring(0, 2);
                        var first = masked.Substring(2, 1);
                        masked = "(" + areaCode + ")" + first;
                    }
                    else if (masked.Length <= 7)
                    {
                        var areaCode = masked.Substring(0, 2);
                        var first = masked.Substring(2, 1);
                        var rest = masked.Substring(3, masked.Length - 3);
                        // Example: "119876" becomes "(11)9876".
                        masked = "(" + areaCode + ")" + first + rest;
                    }
                    else if (masked.Length <= 11)
                    {
                        // For 8 to 11 characters the pieces are joined without separators, so
                        // "11987654321" becomes "(11)987654321"; 12 or 13 bare characters match no
                        // branch and stay unformatted.
                        var areaCode = masked.Substring(0, 2);
                        var first = masked.Substring(2, 1);
                        var middle = masked.Substring(3, 4);
                        var rest = masked.Substring(7, masked.Length - 7);
                        masked = "(" + areaCode + ")" + first + middle + rest;
                    }

                    entry.Text = masked;
                }
                else if (Type == KeyboardType.Date)
                {
                    // Rejects '.', ',' or '-' as the last character, and text longer than the 10
                    // characters of dd/mm/yyyy.
                    if (entry.Text[entry.Text.Length - 1] == '.' || entry.Text[entry.Text.Length - 1] == ',' || entry.Text[entry.Text.Length - 1] == '-' || entry.Text.Length > 10)
                    {
                        entry.Text = e.OldTextValue;
                        return;
                    }

                    var masked = entry.Text.Replace("/", "");

                    // The first one or two characters are the day: a single digit above 3, or a
                    // pair outside 1 to 31, clears the entry.
                    if (masked.Length <= 2)
                    {
                        string day = masked.Substring(0, masked.Length);
                        if ((day.Length == 1 && Convert.ToInt16(day) > 3) || (day.Length == 2 && (Convert.ToInt16(day) < 1 || Convert.ToInt16(day) > 31)))
                        {
                            masked = null;
                        }
                        else
                        {
                            masked = day;
                        }
                    }
                    else if (masked.Length <= 4)
                    {
                        var day = masked.Substring(0, 2);
                        var month = masked.Substring(2, masked.Length - 2);

                        // An impossible month digit is dropped and only the day is kept, so "1913"
                        // becomes "19".
                        if ((month.Length == 1 && Convert.ToInt16(month) > 1) || (month.Length == 2 && (Convert.ToInt16(month) < 1 || Convert.ToInt16(month) > 12)))
                        {
                            masked = day;
                        }
                        else if (Convert.ToInt16(month) == 2 && Convert.ToInt16(day) > 29)
                        {
                            masked = null;
                        }
                        else if (Convert.ToInt16(day) > 30 && (Convert.ToInt16(month) == 4 || Convert.ToInt16(month) == 6 || Convert.ToInt16(month) == 9 || Convert.ToInt16(month) == 11))
                        {
                            masked = null;
                        }
                        else
                        {
                            masked = string.Format("{0}/{1}", day, month);
                        }
                    }
                    else if (masked.Length <= 8)
                    {
                        // Characters 5 to 8 are the year, possibly still partial. A partial year
                        // such as "2" is smaller than the current year, so it is kept. More than 8
                        // characters without slashes match no branch and stay as typed.
                        var day = masked.Substring(0, 2);
                        var month = masked.Substring(2, 2);
                        var year = masked.Substring(4, masked.Length - 4);

                        // A year later than the current one is dropped, leaving "dd/mm".
                        if (Convert.ToInt16(year) > Convert.ToInt16(string.Format("{0:yyyy}", DateTime.Now)))
                        {
                            masked = string.Format("{0}/{1}", day, month);
                        }
                        else if (Convert.ToInt16(month) == 2 && Convert.ToInt16(day) > 28 && year.Length == 4 && !CheckLeapYear(Convert.ToInt16(year)))
                        {
                            masked = string.Format("{0}/{1}", day, month);
                        }
                        else
                        {
                            masked = string.Format("{0}/{1}/{2}", day, month, year);
                        }
                    }

                    entry.Text = masked;
                }

                else if (Type == KeyboardType.CreditCardDate)
                {
                    // Same rejection rule as Date, with a 5-character limit for mm/yy.
                    if (entry.Text[entry.Text.Length - 1] == '.' || entry.Text[entry.Text.Length - 1] == ',' || entry.Text[entry.Text.Length - 1] == '-' || entry.Text.Length > 5)
                    {
                        entry.Text = e.OldTextValue;
                        return;
                    }

                    var masked = entry.Text.Replace("/", "");

                    if (masked.Length <= 2)
                    {
                        string month = masked.Substring(0, masked.Length);
                        if ((month.Length == 1 && Convert.ToInt16(month) > 1) || (month.Length == 2 && (Convert.ToInt16(month) < 1 || Convert.ToInt16(month) > 12)))
                        {
                            masked = null;
                        }
                        else
                        {
                            masked = month;
                        }
                    }
                    else if (masked.Length <= 4)
                    {
                        var month = masked.Substring(0, 2);
                        var year = masked.Substring(2, masked.Length - 2);
                        // A single year digit cannot be compared yet, so it is kept. A two-digit
                        // year below the last two digits of the current year is dropped, leaving
                        // only "mm".
                        if (year.Length == 1)
                        {
                            masked = string.Format("{0}/{1}", month, year);
                        }
                        else if (Convert.ToInt16(year) < Convert.ToInt16(string.Format("{0:yy}", DateTime.Now)))
                        {
                            masked = month;
                        }
                        else
                        {
                            masked = string.Format("{0}/{1}", month, year);
                        }
                    }

                    entry.Text = masked;
                }

                else if (Type == KeyboardType.Numeric)
                {
                    // Numeric only validates and never rewrites: a separator or minus at the end,
                    // or text longer than MaxLength, restores the old text.
                    if (entry.Text[entry.Text.Length - 1] == '.' || entry.Text[entry.Text.Length - 1] == ',' || entry.Text[entry.Text.Length - 1] == '-' || entry.Text.Length > MaxLength)
                    {
                        entry.Text = e.OldTextValue;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the mask that OnTextChanged applies.
        /// </summary>
        public enum KeyboardType
        {
            Telephone,
            Numeric,
            Date,
            CreditCardDate,
            None
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads as (divisible by 4 and not by 100)
        /// or divisible by 400: 1900 is not a leap year, while 2000 is.
        /// </summary>
        private bool CheckLeapYear(int year)
		{
            // This expression just determines if the year is a leap year
            return ((year % 4 == 0) && (year % 100 != 0) || (year % 400 == 0));
        }
    }
}
