using System.Windows.Input;
using Shared.Server;
using static Shared.Model.DB;
namespace Shared.Pages.Settings;
public class SettingsSendFeedbackViewModel : ViewModel
{
    string email;
    string message;
    string currentLessonSummary;
    public SettingsSendFeedbackViewModel(INavigation navigation, string currentLessonSummary) : base(navigation)
    {
        this.currentLessonSummary = currentLessonSummary;
    }

    public int BodyHeight => 300;
    public int MessageBoxHeight => 200;
    /// <summary>
    /// SendHit looks these up by index, so reordering the list changes what each code does.
    /// </summary>
    static List<string> AdminMessages = new()
    {
        "H1", // turn admin mode on or off
        "Ad1" // show an ad
    };

    public string Message
    {
        get => message;
        set
        {
            Set(ref message, value);
            // Enabled for an exact admin code regardless of length ("H1" has only 2 characters) or
            // for any text longer than ten characters.
            IsSendButtonEnabled = AdminMessages.Contains(message) || message.Length > 10;
        }
    }
    public string Email
    {
        get => email;
        set
        {
            Set(ref email, value);
        }
    }

    bool isSendButtonEnabled;
    public bool IsSendButtonEnabled
    {
        get => isSendButtonEnabled;
        set => Set(ref isSendButtonEnabled, value);
    }
    public ICommand SendHit => new Command(async () =>
    {
        // The next portion of the IF is for 'testing'
        // If a certain message comes in, it has special meaning:
        //      >> According to AdminMessages, and these numbers, The following are recognized:
        //      H1: which means - turn 'admin mode' on or off.
        //      Ad1: show an ad
        if (IsSendButtonEnabled)
        {
            if (Message == AdminMessages[0]) // turn admin mode on or off
            {
                var sett = GetSettings();
                sett.ADMINMODE = sett.ADMINMODE == 0 ? 1 : 0; // toggle it
                sett.PURCH1 = 1;
                sett.PURCH2 = 1;
                sett.PURCH3 = 1;
                sett.PURCH4 = 1;
                sett.PURCH5 = 1;
                sett.PURCH6 = 1;
                sett.PURCH7 = 1;
                await UpdateAsync(sett).ConfigureAwait(false);
                PopView();
            }
            else if (Message == AdminMessages[1]) // show ad
            {
                await ShowAd("settings -> ad1", false);
            }
            else
            {
                // A message padded past ten characters that trims to "H" is dropped without
                // sending or closing the view.
                if (Message.Trim() == "H")
                {
                    return;
                }
                // e.g. "[User Comment] - Great app - [summary]".
                var newmesg = $"[User Comment] - {Message} - [{currentLessonSummary}]";
                // A missing email is sent as a single space.
                ServerHelper.SendCommentFireAndForget(Email == null ? " " : Email, newmesg);
                PopView();
            }

        }
    });
}
