
/*
 * Shows a feedback page whose view model receives this page's navigation and the current lesson
 * summary.
 */
namespace Shared.Pages.Settings;

public partial class SettingsSendFeedbackPage : ContentPage
{
	public SettingsSendFeedbackPage(string currentLessonSummary)
	{
		InitializeComponent();

        BindingContext = new SettingsSendFeedbackViewModel(Navigation, currentLessonSummary);
    }
}
