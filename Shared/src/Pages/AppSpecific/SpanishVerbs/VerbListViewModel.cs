/*
 * Builds a hard-coded list of Spanish verbs with English glosses for a list page, and opens a
 * chart page for a chosen verb. The constructor creates one VerbListRowData per verb and passes
 * each row a reference to this view model, then loads every row into RowDatas in the order
 * written. SegueToVerbChart takes a verb string and pushes a VerbChart page onto the INavigation
 * that the constructor hands to the base ViewModel. Nothing is read from outside, so the rows only
 * change if code changes RowDatas. Navigation has to be supplied at construction, because
 * SegueToVerbChart relies on it and nothing else sets it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Maui.Controls;

using Shared.Extensions;

namespace Shared.Pages.AppSpecific.SpanishVerbs
{
    /// <summary>
    /// Derives from ViewModel, whose constructor receives the INavigation that SegueToVerbChart
    /// later reads through the Navigation member. RowDatas is get-only and created along with the
    /// object, so the collection instance never changes and only its contents can.
    /// </summary>
    public class VerbListViewModel
        : ViewModel
    {
        // INITIALIZE OBJECTS ===============================
        #region INITIALIZE OBJECTS

        public RangeObservableCollection<VerbListRowData> RowDatas { get; } = new RangeObservableCollection<VerbListRowData>();

        #endregion

        // CONSTRUCTOR ======================================
        #region CONSTRUCTOR
        public VerbListViewModel(INavigation navigation) : base(navigation)
        {
            // The rows are first gathered in a local list. Each constructor call passes this view
            // model, the verb as an infinitive and its gloss, in that order. No sorting or
            // duplicate check is applied, so two verbs with the same gloss stay as separate rows.
            // For example, ser and estar are both "to be", and conocer and saber are both "to
            // know". The order written here is the exact order the rows have in RowDatas. To add a
            // verb, insert another VerbListRowData line at the position it should occupy.
            List<VerbListRowData> Temp = new List<VerbListRowData>
            {
                new VerbListRowData(this, "hablar", "to speak"),
                new VerbListRowData(this, "comer", "to eat"),
                new VerbListRowData(this, "vivir", "to live"),
                new VerbListRowData(this, "", ""),

                new VerbListRowData(this, "ser", "to be"),
                new VerbListRowData(this, "estar", "to be"),
                new VerbListRowData(this, "ir", "to go"),
                new VerbListRowData(this, "tener","to have"),
                new VerbListRowData(this, "poder", "to be able, can"),
                new VerbListRowData(this, "hacer", "to do, make"),
                new VerbListRowData(this, "querer", "to want, love"),
                new VerbListRowData(this, "decir", "to say, tell"),
                new VerbListRowData(this, "saber", "to know"),
                new VerbListRowData(this, "ver", "to see"),
                new VerbListRowData(this, "creer", "to believe"),
                new VerbListRowData(this, "deber", "to owe; must, should, ought to"),
                new VerbListRowData(this, "pasar", "to pass, pass by, go;"),
                new VerbListRowData(this, "dar", "to give"),
                new VerbListRowData(this, "venir", "to come"),
                new VerbListRowData(this, "casar", "to marry, join in marriage, join in wedlock"),
                new VerbListRowData(this, "sentir", "to feel, regret"),
                new VerbListRowData(this, "coser", "to sew, sew up; to stitch, stitch up"),
                new VerbListRowData(this, "sentar", "to seat, sit"),
                new VerbListRowData(this, "necesitar", "to need, require"),
                new VerbListRowData(this, "esperar", "t o \u00A0 h o p e"),
                new VerbListRowData(this, "mirar", "to watch, look at"),
                new VerbListRowData(this, "pensar", "to think"),
                new VerbListRowData(this, "gustar", "to please, be pleasing"),
                new VerbListRowData(this, "trabajar", "to work"),
                new VerbListRowData(this, "parecer", "to seem, appear"),
                new VerbListRowData(this, "dejar", "to leave, abandon; to let, allow"),
                new VerbListRowData(this, "llamar", "to call, to name"),
                new VerbListRowData(this, "morir", "to die"),
                new VerbListRowData(this, "suponer", "to suppose"),
                new VerbListRowData(this, "acordar", "to decide, resolve, agree [on]"),
                new VerbListRowData(this, "entender", "to understand"),
                new VerbListRowData(this, "conocer", "to know"),
                new VerbListRowData(this, "tratar", "to treat, handle"),
                new VerbListRowData(this, "importar", "to import"),
                new VerbListRowData(this, "tardar", "to delay, take a long time"),
                new VerbListRowData(this, "volver", "to return, go back"),
                new VerbListRowData(this, "recordar", "to remember, remind"),
                new VerbListRowData(this, "acabar", "to finish, end"),
                new VerbListRowData(this, "cuidar", "to take care of, look after"),
                new VerbListRowData(this, "preguntar", "to ask, inquire"),
                new VerbListRowData(this, "contar", "to count, relate, tell"),
                new VerbListRowData(this, "escuchar", "to listen to, hear"),
                new VerbListRowData(this, "quedar", "to stay, remain, be left; to be [indicating location]"),
                new VerbListRowData(this, "salir", "to leave, go out"),
                new VerbListRowData(this, "caminar", "to walk, go"),
                new VerbListRowData(this, "ayudar", "to help"),
                new VerbListRowData(this, "callar", "to keep quiet about, pass over in silence; to hush"),
                new VerbListRowData(this, "valer", "to be worth"),
                new VerbListRowData(this, "tomar", "to take, drink"),
                new VerbListRowData(this, "buscar", "to search for, look for"),
                new VerbListRowData(this, "seguir", "to follow, continue"),
                new VerbListRowData(this, "llevar", "to carry, bring"),
                new VerbListRowData(this, "significar", "to signify, mean"),
                new VerbListRowData(this, "bajar", "to lower, go down, descend, download"),
                new VerbListRowData(this, "suceder", "to happen; to succeed, follow"),
                new VerbListRowData(this, "jugar", "to play"),
                new VerbListRowData(this, "amar", "to love"),
                new VerbListRowData(this, "llegar", "to arrive, come, reach"),
                new VerbListRowData(this, "negociar", "to negotiate"),
                new VerbListRowData(this, "probar", "to taste, try, test"),
                new VerbListRowData(this, "ocurrir", "to occur, happen"),
                new VerbListRowData(this, "traer", "to bring; to get, fetch; to carry"),
                new VerbListRowData(this, "encontrar", "to find, encounter"),
                new VerbListRowData(this, "culpar", "to blame, accuse; to condemn"),
                new VerbListRowData(this, "acercar", "to bring near[er], move [something] nearer"),
                new VerbListRowData(this, "faltar", "to lack, be lacking, be missing, be absent"),
                new VerbListRowData(this, "odiar", "to hate"),
                new VerbListRowData(this, "perder", "to lose"),
                new VerbListRowData(this, "soñar", "to dream"),
                new VerbListRowData(this, "viajar", "to travel, journey"),
                new VerbListRowData(this, "lamentar", "to lament, regret, feel sorry about"),
                new VerbListRowData(this, "bañar", "to give a bath"),
                new VerbListRowData(this, "durar", "to last, go on, continue"),
                new VerbListRowData(this, "poner", "to put, place, set"),
                new VerbListRowData(this, "andar", "to walk, go"),
                new VerbListRowData(this, "sonar", "to sound; to ring"),
                new VerbListRowData(this, "matar", "to kill, slay, slaughter"),
                new VerbListRowData(this, "entrar", "to enter, go in, come in"),
                new VerbListRowData(this, "funcionar", "to function; to run, work"),
                new VerbListRowData(this, "abrir", "to open"),
                new VerbListRowData(this, "encantar", "to delight, be delighting, charm, enchant"),
                new VerbListRowData(this, "atacar", "to attack"),
                new VerbListRowData(this, "salvar", "to save, rescue; to except, exclude"),
                new VerbListRowData(this, "temer", "to fear"),
                new VerbListRowData(this, "correr", "to run"),
                new VerbListRowData(this, "divertir", "to amuse, entertain"),
                new VerbListRowData(this, "regresar", "to return, go back"),
                new VerbListRowData(this, "prometer", "to promise"),
                new VerbListRowData(this, "jurar", "to swear"),
                new VerbListRowData(this, "pelear", "to fight; to brawl, scruffle"),
                new VerbListRowData(this, "calmar", "to calm (down), quiet, soothe"),
                new VerbListRowData(this, "crear", "to create; to make"),
                new VerbListRowData(this, "existir", "!!!!!!!!!!!"),
                new VerbListRowData(this, "desear", "to desire, want, wish"),
                new VerbListRowData(this, "terminar", "to finish, end")
            };

            // AddRange appends all the entries of Temp in a single call once the list is complete,
            // rather than adding rows one at a time. This runs once per view model instance,
            // inside the constructor, so the rows are already present when the constructor
            // returns. A new VerbListViewModel starts with an empty RowDatas and gets its own
            // fresh copy of every row. Nothing in this class removes rows afterwards.
            RowDatas.AddRange(Temp);
        }
        #endregion

        // METHODS ==========================================
        #region METHODS

        public async Task SegueToVerbChart(string verb)
        {
            // The verb string goes unchanged into a new VerbChart together with
            // VerbChartMode.SingleVerb_Indicative. That mode is the only one this view model ever
            // requests. The false argument to PushAsync turns off the push animation.
            // ConfigureAwait(false) lets the rest of the method resume on any thread, which is
            // fine here because no code follows the await. Any exception thrown by the VerbChart
            // constructor or by PushAsync reaches the caller through the returned Task, since
            // nothing here catches it.
            await Navigation.PushAsync(new VerbChart(verb, VerbChartMode.SingleVerb_Indicative), false).ConfigureAwait(false);
        }

        #endregion
    }
}
