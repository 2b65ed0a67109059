/*
 * Runs an open-ended review loop. Next may fire a server sync, picks a progress record, loads its
 * word and publishes an SRSQuizView through QuizView. The constructor starts the loop, and it
 * continues only when the quiz view calls QuestionAnswered. Past-due records are picked at random;
 * otherwise the lowest-id record with an unset review date is used.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages.Quizzes;
using Shared.Pages.Quizzes.QuizViews;
using Shared.Server;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace Shared.Pages
{
    public class SuperReviewViewModel : ViewModel, IQuestionViewDelegate
    {
        /// <summary>
        /// With 2, Next syncs on the 1st, 3rd, 5th… call; with 1 it syncs every call; with 0 or
        /// less the counter never resets, so only the first call syncs.
        /// </summary>
        public static int Question_Count_Between_Syncs = 2;
        int syncCount = 0;

        public event EventHandler<EventArgs> HintDidClose;
        public event EventHandler<EventArgs> QuizWillClose;
        public event EventHandler<EventArgs> QuizDone;

        Random random = new Random();

        public SuperReviewViewModel(INavigation navigation) : base(navigation)
        {
            // The first question is loaded on a pool thread so constructing the page does not wait
            // on database work.
            Task.Run(async () =>
            {
                await Next();
            });
        }

        async Task Next()
        {
            if (syncCount == 0)
            {
                ServerProgressHelper.SyncFireAndForget();
            }

            syncCount++;
            if (syncCount == Question_Count_Between_Syncs)
            {
                syncCount = 0;
            }

            var prog = await GetNextProgress().ConfigureAwait(false);
            await ShowQuiz(prog);
        }

        async Task ShowQuiz(Prog prog)
        {
            // A null record or a missing word ends the loop: no quiz view is shown, so nothing
            // calls QuestionAnswered to request the next one.
            if (prog == null)
            {
                return;
            }

            var word = await DB.GetWord(prog.id).ConfigureAwait(false);
            if (word != null)
            {
                var quizView = new SRSQuizView(this, word, prog);
                // QuizView is bound to the page and is assigned on the main thread, because after
                // ConfigureAwait(false) this code resumes on a pool thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    QuizView = quizView;
                });
            }
        }

        async Task<Prog> GetNextProgress()
        {
            var pastDueProgs = await DB.GetPastDueProgs(DateTime.Now, DateTime.Now.AddYears(-5)).ConfigureAwait(false);
            if (pastDueProgs.Count == 0)
            {
                var allProgs = await DB.GetProgs().ConfigureAwait(false);

                var emptyDateTime = new DateTime();
                // A default DateTime in either next-review field counts the record as not yet
                // learned.
                var notLearnedProgs = allProgs.Where(o => o.ETOK_NEXTR == emptyDateTime || o.KTOE_NEXTR == emptyDateTime).ToList();
                var lowestIdEmptyProg = notLearnedProgs.OrderBy(o => o.id).ToList();

                if(lowestIdEmptyProg != null && lowestIdEmptyProg.Count > 0)
                {
                    var p = lowestIdEmptyProg[0];
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        StatusString = $"learned: = NA - notLearned: {notLearnedProgs.Count}";
                    });

                    return p;
                }
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    StatusString = $"pastDue: = {pastDueProgs.Count}";
                });

                // Random.Next(n) returns 0 to n-1, so with 3 past-due records index 0, 1 or 2 is
                // chosen.
                return pastDueProgs[random.Next(pastDueProgs.Count)];
            }

            return null;
        }

        View quizView;
        public View QuizView
        {
            get => quizView; set => Set(ref quizView, value);
        }

        string statusString;
        public string StatusString
        {
            get => statusString; set => Set(ref statusString, value);
        }

        public void QuestionAnswered(bool correctly)
        {
            Task.Run(async () =>
            {
                await Next().ConfigureAwait(false);
            });
        }

        public void SetInstructionText(string instruction)
        {
        }

        public void SegueToReadingsPage(string kj)
        {
        }
    }
}
