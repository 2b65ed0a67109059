/*
 * View model for a level's detail page. The constructor copies the circle color, icon character,
 * title and description from a LevelRowData and logs the page transition. It then subscribes to
 * Global.FontChanged, so the circle's font and size values are recomputed whenever the app font
 * changes. Each bound property raises change notification through Set. The OK command opens the
 * lesson list for the same level.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Shared.Controls;
using System;
using System.Windows.Input;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.ApplicationModel;
using Shared.Helpers;

namespace Shared.Pages
{
    public class LevelDescriptionViewModel : ViewModel
    {
        #region Private variables

        /// <summary>
        /// Kept after construction because SetCircleFont reads its font type on every font change,
        /// and OKButtonHit reads its key, sort order and color.
        /// </summary>
        private LevelRowData levelRowData;

        string circleFont;
        Thickness circleTextMargin;
        Thickness circleTextPadding;
        int circleSize;
        double circleFontSize;
        double circleCornerRadius;
        Color circleColor;
        string circleCharText;


        string levelTitle;
        string levelDescription;

        #endregion Private Variables

        #region Constructors

        public LevelDescriptionViewModel(INavigation navigation, LevelRowData levelRowData) : base(navigation)
        {
            this.loggerViewDescription = "Level Description Page";
            this.levelRowData = levelRowData;
            Global.ActivityLogger.LogPageSegue(loggerViewDescription, $"CircleBackgroundColor: {levelRowData.CircleBackgroundColor} IconChar: {levelRowData.IconChar} DetailTitle: {levelRowData.DetailTitle} LvlDetailTitle: {levelRowData.LvlDetailTitle} levelRowData.l.iconCharFontType: {levelRowData.l.iconCharFontType}");

            CircleColor = levelRowData.CircleBackgroundColor;
            this.circleCharText = levelRowData.IconChar;
            this.levelTitle = levelRowData.DetailTitle;
            // Line breaks are stored as the token "|n|". Each one becomes a newline, so "A|n|B"
            // shows as two lines.
            this.LevelDescription = levelRowData.LvlDetailTitle.Replace("|n|", "\n");




            // Later font changes rerun SetCircleFont through this handler. The call below sets the
            // first values.
            Global.FontChanged += App_FontChanged;

            SetCircleFont();
        }




        void App_FontChanged(object sender, EventArgs e)
        {
            SetCircleFont();
        }


        /// <summary>
        /// The recomputed properties are bound to the UI, so the work is marshalled to the main
        /// thread. When called from another thread, it is queued rather than run at once.
        /// </summary>
        void SetCircleFont()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Only the exact value "kanji" selects the kanji font. Any other font type,
                // including null, falls back to the kana font.
                this.CircleFont = (levelRowData.l.iconCharFontType == "kanji") ? Global.KanjiFont : Global.KanaFont;

                // Size 170 gives a corner radius of 85, half the size, which makes a full circle.
                // It also gives a font size of 119, which is 70 percent.
                this.CircleSize = 170;
                this.CircleCornerRadius = this.CircleSize / 2d;
                this.CircleFontSize = this.CircleSize * .7;

                var tempThickness = FontSizeHelper.GetMarginForFont(this.CircleFont, this.CircleFontSize);
                // Thickness is a value type, so it is rebuilt. Only Top gains the extra
                // font-specific offset; Left, Right and Bottom keep the values from
                // GetMarginForFont.
                tempThickness = new Thickness(tempThickness.Left, tempThickness.Top + FontSizeHelper.HeightOffsetPercentForCircleButton(this.CircleFont, this.CircleFontSize), tempThickness.Right, tempThickness.Bottom);
                this.CircleTextMargin = tempThickness;

                this.CircleTextPadding = FontSizeHelper.GetPaddingForFont(this.CircleFont, this.CircleFontSize);
            });
        }

        #endregion Constructors

        #region Public Properties

        public Color OkButtonColor
        {
            get { return Theme.FlatGreen; }
        }

        public string CircleFont
        {
            get { return circleFont; }
            set { Set(ref circleFont, value); }
        }

        public Thickness CircleTextMargin
        {
            get { return circleTextMargin; }
            set { Set(ref circleTextMargin, value); }
        }

        public Thickness CircleTextPadding
        {
            get { return circleTextPadding; }
            set { Set(ref circleTextPadding, value); }
        }

        public int CircleSize
        {
            get { return circleSize; }
            set { Set(ref circleSize, value); }
        }

        public double CircleFontSize
        {
            get { return circleFontSize; }
            set { Set(ref circleFontSize, value); }
        }

        public double CircleCornerRadius
        {
            get { return circleCornerRadius; }
            set { Set(ref circleCornerRadius, value); }
        }

        public Color CircleColor
        {
            get { return circleColor; }
            set { Set(ref circleColor, value); }
        }

        public string CircleCharText
        {
            get { return circleCharText; }
            set { Set(ref circleCharText, value); }
        }

        /// <summary>
        /// Returns 22 on iOS and 0 on every other platform.
        /// </summary>
        public int CircleCharPadding
        {
            get
            {
                if (!Global.IsIOS)
                    return 0;
                else
                    return 22;
            }
        }

        public string LevelTitle
        {
            get { return levelTitle; }
            set { Set(ref levelTitle, value); }
        }

        public string LevelDescription
        {
            get { return levelDescription; }
            set { Set(ref levelDescription, value); }
        }

        /// <summary>
        /// Every read of this property builds a new Command. It pushes the level's lesson selection
        /// page without animation, passing the level's key, sort order and circle color.
        /// </summary>
        public ICommand OKButtonHit { get { return new Command(async () => { await Navigation.PushAsync(new LessonSelectPage(levelRowData.l.pk, levelRowData.l.sortOrder, levelRowData.CircleBackgroundColor), false).ConfigureAwait(false); }); } }

        #endregion Public Properties

    }
}
