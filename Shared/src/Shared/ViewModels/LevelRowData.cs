/*
 * Bindable view model for one row of a level or sub-level selection list, including blank spacer
 * rows. Sizes derive from RowHeight, which comes from the screen height for real rows. Colors
 * follow the global color scheme, and fonts follow the level's icon character type. Property
 * updates are posted to the main thread. Global font events, and for top-level rows color scheme
 * events, re-run those updates. A tap on a non-blank row goes to whichever parent view model built
 * the row.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Shared.Model.SqlEntities;
using Shared.Pages;
using Shared.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace Shared.Controls
{
    public class LevelRowData : ViewModelBase
    {

        LevelSelectViewModel parentViewModel;
        SubLevelSelectViewModel subParentViewModel;
        bool blankRow;
        bool topBlankRow;
        public L l;
        /// <summary>
        /// Set only by the sub-level constructor. It selects the sub-level sizes and the passed
        /// levelColor instead of the theme color.
        /// </summary>
        bool isSubLevel = false;
        Color levelColor;
        string iconChar;

        public LevelRowData() { }

        /// <summary>
        /// Top-level row: subscribes to font and color scheme changes. Rows that are neither blank
        /// nor top blank become visible, while blank rows keep IsVisible false.
        /// </summary>
        public LevelRowData(LevelSelectViewModel parentViewModel, L l, bool blankRow = false, bool topBlankRow = false)
        {
            this.parentViewModel = parentViewModel;
            this.l = l;
            this.blankRow = blankRow;
            this.topBlankRow = topBlankRow;
            SetColorScheme();

            if (!blankRow && !topBlankRow)
                IsVisible = true;

            SetProperties();

            Global.FontChanged += App_FontChanged;
            Global.ColorSchemeChanged += App_ColorSchemeChanged;
        }

        /// <summary>
        /// Sub-level row: subscribes only to font changes. SetProperties and the subscription run
        /// on a thread-pool task, but SetProperties still posts its work to the main thread.
        /// </summary>
        public LevelRowData(SubLevelSelectViewModel parentViewModel, L l, Color levelColor, bool blankRow, bool topBlankRow)
        {
            this.subParentViewModel = parentViewModel;
            this.l = l;
            this.topBlankRow = topBlankRow;
            this.blankRow = blankRow;
            this.levelColor = levelColor;
            this.isSubLevel = true;
            SetColorScheme();

            if (!blankRow && !topBlankRow)
                IsVisible = true;

            //run on async thread to speed up build time
            Task.Run(() =>
            {
                SetProperties();
                Global.FontChanged += App_FontChanged;
            });

        }

        /// <summary>
        /// Picks text colors for the dark or light scheme; circle text is always LightFlatGrey.
        /// </summary>
        private void SetColorScheme()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                bool darkMode = Global.ColorScheme == ColorSchemes.Dark;
                TitleTextColor = darkMode ? Theme.PrimaryTextColor100_Dark : Theme.PrimaryTextColor100_Light;
                SubTitleTextColor = darkMode ? Theme.PrimaryTextColor70_Dark : Theme.PrimaryTextColor70_Light;
                CircleTextColor = Theme.LightFlatGrey;
            });
        }


        void App_FontChanged(object sender, EventArgs e) { SetFont(); }

        void App_ColorSchemeChanged(object sender, EventArgs e) { SetColorScheme(); }

        /// <summary>
        /// Reads CircleSize and CircleFontSize, so SetProperties calls it after setting them. The
        /// margin gets an extra top offset from FontSizeHelper for the circle button.
        /// </summary>
        private void SetFont()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CircleFontFamily = l.iconCharFontType == "kanji" ? Global.KanjiFont : Global.KanaFont;
                Thickness defaultMargin = FontSizeHelper.GetMarginForFont(CircleFontFamily, CircleFontSize);
                defaultMargin = new Thickness(defaultMargin.Left, defaultMargin.Top + FontSizeHelper.HeightOffsetPercentForCircleButton(CircleFontFamily, CircleFontSize), defaultMargin.Right, defaultMargin.Bottom);
                this.CircleTextMargin = defaultMargin;
                this.CircleTextPadding = FontSizeHelper.GetPaddingForFont(CircleFontFamily, CircleFontSize);
                this.LabelHeightRequest = FontSizeHelper.RequestedHeightForCircleButton(CircleFontFamily, CircleSize);
            });
        }

        /// <summary>
        /// Example: a top-level row with RowHeight 360 gets CircleSize 255.6, font size 191.7 and
        /// corner radius 127.8; the radius is half the size, which makes the button round.
        /// </summary>
        private void SetProperties()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CircleSize = isSubLevel ? RowHeight * .60 : RowHeight * .71;
                CircleFontSize = CircleSize * .75;
                CircleCornerRadiusSize = CircleSize / 2;
                IconChar = blankRow ? "" : l.iconChar;
                SetFont();
            });
        }

        /// <summary>
        /// Blank rows show no circle color. Top-level rows take a theme color chosen by
        /// rowSortIndex, and sub-level rows use the color given at construction.
        /// </summary>
        public Color CircleBackgroundColor
        {
            get
            {
                return blankRow ? Colors.Transparent : !isSubLevel ? Theme.ColorForLevel(rowSortIndex()) : levelColor;
            }
        }

        public string IconChar { get { return iconChar; } set { Set(ref iconChar, value); } }

        public double CircleSize { get { return circleSize; } set { Set(ref circleSize, value); } }
        double circleSize;

        public double CircleFontSize { get { return circleFontSize; } set { Set(ref circleFontSize, value); } }
        double circleFontSize;

        public double CircleCornerRadiusSize { get { return circleCornerRadiusSize; } set { Set(ref circleCornerRadiusSize, value); } }
        double circleCornerRadiusSize;

        public Thickness CircleTextMargin { get { return circleTextMargin; } set { Set(ref circleTextMargin, value); } }
        Thickness circleTextMargin;

        public Thickness CircleTextPadding { get { return circleTextPadding; } set { Set(ref circleTextPadding, value); } }
        Thickness circleTextPadding;

        public string CircleFontFamily { get { return circleFontFamily; } set { Set(ref circleFontFamily, value); } }
        string circleFontFamily;

        public double LabelHeightRequest { get { return labelHeightRequest; } set { Set(ref labelHeightRequest, value); } }
        double labelHeightRequest;

       
        public Color TitleTextColor { get { return titleTextColor; } set { Set(ref titleTextColor, value); } }
        Color titleTextColor;

        public Color SubTitleTextColor { get { return subTitleTextColor; } set { Set(ref subTitleTextColor, value); } }
        Color subTitleTextColor;

        public Color CircleTextColor { get { return circleTextColor; } set { Set(ref circleTextColor, value); } }
        Color circleTextColor;

        public bool IsVisible { get { return isVisible; } set { Set(ref isVisible, value); } }
        bool isVisible;

        /// <summary>
        /// The row whose sort index is 1 gets a taller top spacer, 20% of RowHeight (23% for
        /// sub-levels); every other row gets 10.
        /// </summary>
        public double TopSpacerHeight { get { return !isSubLevel ? rowSortIndex() == 1 ? RowHeight * .20 : 10 : rowSortIndex() == 1 ? RowHeight * .23 : 10; } }
        public double TitleHeight { get { return RowHeight * .09; } }
        public double DetailTitleHeight { get { return !isSubLevel ? RowHeight * .07 : RowHeight * .01; } }
        public double BottomSpacerHeight { get { return !isSubLevel ? RowHeight * .1 : RowHeight * .1; } }
        /// <summary>
        /// Blank and top blank rows use fixed heights: a top blank row is 35, or 10 on safe-area
        /// devices, and a plain blank row is 100. Real rows use 0.45 of display height divided by
        /// density, so 2400 at density 3 gives 360.
        /// </summary>
        public double RowHeight
        {
            get
            {
                return blankRow || topBlankRow ? topBlankRow && !Global.DeviceUsesSafeArea() ? 35 : topBlankRow && Global.DeviceUsesSafeArea() ? 10 : 100 : DeviceDisplay.MainDisplayInfo.Height * (.45 / DeviceDisplay.MainDisplayInfo.Density);
            }
        }
        /// <summary>
        /// Blank rows show no title; all others, including top blank rows, show l.title.
        /// </summary>
        public string Title { get { return !blankRow ? blankRow ? "" : l.title : ""; } }
        public double TitleFontSize { get { return TitleHeight * .7; } }
        public string DetailTitle { get { return !blankRow ? l.detailTitle : ""; } }
        public double DetailTitleFontSize { get { return DetailTitleHeight * .6; } }

        /// <summary>
        /// Legacy data orders rows by id, otherwise by sortOrder. This index picks the theme color
        /// and decides which row gets the first-row spacer.
        /// </summary>
        int rowSortIndex() { return !Global.Singleton.IsJ3LegacyData() ? l.sortOrder : l.id; }

        /// <summary>
        /// A new Command is created on each read. Taps on blank rows are ignored, and the top-level
        /// parent is tried before the sub-level one.
        /// </summary>
        public ICommand ButtonHit => new Command(() =>
        {
            if (!blankRow)
            {
                if (parentViewModel != null)
                    parentViewModel.RowSelected(this);
                else if (subParentViewModel != null)
                    subParentViewModel.RowSelected(this);
            }
        });

        public string LvlDetailTitle
        {
            get { return !blankRow ? l.lvlDetailTitle : ""; }
        }
    }
}
