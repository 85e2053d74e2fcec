// Stand-in for Acr.UserDialogs: the dialogs interface and its settable instance, set by the platform's start.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        /// <summary>
        /// Takes no arguments, unlike the library's DatePromptAsync, which accepts optional title,
        /// date and token.
        /// </summary>
        Task<DatePromptResult> DatePromptAsync();
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }
        public DateTime SelectedDate { get; }
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; }
    }
}
