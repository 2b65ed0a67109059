/*
 * Shows a list of comments as one preformatted string, grouped under banner lines for each appID.
 */
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using WebModels;

namespace Shared.Pages.UtilityPages
{
    public partial class CommentsList : ContentPage
    {
        public CommentsList(List<Comment> comments)
        {
            InitializeComponent();

            BindingContext = new CommentsListViewModel(Navigation, comments);
        }
    }

    public class CommentsListViewModel : ViewModel
    {
        string commentString;
        public string CommentString
        {
            get => commentString; set => Set(ref commentString, value);
        }

        public CommentsListViewModel(Microsoft.Maui.Controls.INavigation navigation, List<Comment> comments) : base(navigation)
        {
            // A header is written whenever appID differs from the previous comment's. Grouping
            // therefore depends on the list being ordered by appID: an unsorted list repeats a
            // header for each run, and a leading comment with an empty appID gets no header. An
            // empty list yields an empty string.
            var displayString = "";
            var lastAppID = "";
            comments.ForEach(o =>
            {
                if(lastAppID != o.appID)
                {
                    displayString += "------------------------------------------\n";
                    displayString += "------------------------------------------\n";
                    displayString += "    " + o.appID + "\n";
                    displayString += "------------------------------------------\n";
                    displayString += "------------------------------------------\n";
                    lastAppID = o.appID;
                }

                displayString += $"-------------\n{o.addr}\n\n{o.msg}\n\n";
            });

            CommentString = displayString;
        }
    }
}
