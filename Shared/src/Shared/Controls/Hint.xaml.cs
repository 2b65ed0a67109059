using Microsoft.Maui.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;

#if ANDROID
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
#endif

using System;
using Shared.Helpers;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;

namespace Shared.Controls
{
	[DesignTimeVisible (true)]

	public partial class Hint : ContentView
	{
        public bool ShowBlurredBackground { get; set; } = true;


        private double widthOfBackground;
        private double heightOfBackground;
        private double startXOfBackground;
        private double startYOfBackground;
        private double cornerRadius;

        private double exampleBackgroundBotY;
        private double exampleTopY;

        private double exampleBotY;
        private double descriptionTopY;
        private double descriptionBotY;

        public static readonly BindableProperty ShowBlurredBackgroundProperty = BindableProperty.Create (nameof (ShowBlurredBackground), typeof (bool), typeof (Hint), true, BindingMode.TwoWay, null, ShowBlurredBackgroundPropertyChanged);

        static void ShowBlurredBackgroundPropertyChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (Hint)bindable;
            control.ShowBlurredBackground = (bool)newValue;

        }

        public string AudioFile { get; set; } = ""; 

        public static readonly BindableProperty AudioFileProperty = BindableProperty.Create (nameof (AudioFile), typeof (string), typeof (Hint), "", BindingMode.TwoWay, null, AudioFilePropertyChanged);
        static void AudioFilePropertyChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (Hint)bindable;
            control.AudioFile = (string)newValue;
        }

        public string TitleText { get; set; }
        public static readonly BindableProperty TitleTextProperty = BindableProperty.Create (nameof (TitleText), typeof (string), typeof (Hint), "", BindingMode.TwoWay, null, TitleTextPropertyChanged);
        static void TitleTextPropertyChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (Hint)bindable;
            control.TitleText = (string)newValue;
        }

        public string Data1 { get; set; }
        public static readonly BindableProperty Data1Property = BindableProperty.Create (nameof (Data1), typeof (string), typeof (Hint), "", BindingMode.TwoWay, null, Data1PropertyChanged);
        static void Data1PropertyChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (Hint)bindable;
            control.Data1 = (string)newValue;
        }

        public int LessonId { get; set; }
        public static readonly BindableProperty LessonIdProperty = BindableProperty.Create (nameof (LessonId), typeof (int), typeof (Hint), -1, BindingMode.TwoWay, null, LessonIdPropertyChanged);
        static void LessonIdPropertyChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (Hint)bindable;
            control.LessonId = (int)newValue;
        }

        public string ImageFolderPath { get; set; }
        public static readonly BindableProperty ImageFolderPathProperty = BindableProperty.Create (nameof (ImageFolderPath), typeof (string), typeof (Hint), "", BindingMode.TwoWay, null, ImageFolderPathPropertyChanged);
        static void ImageFolderPathPropertyChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (Hint)bindable;
            control.ImageFolderPath = (string)newValue;
        }

        public static readonly BindableProperty DoneCommandProperty = BindableProperty.Create (nameof (DoneCommand), typeof (ICommand), typeof (Hint), null, BindingMode.OneWay);

        public ICommand DoneCommand {
            get { return (ICommand)GetValue (DoneCommandProperty);}
            set { SetValue (DoneCommandProperty, value); }
        }


        double smallerDimension {
            get {
                if (Width < Height) {
                    return Width;
                } else {
                    return Height;
                }
            }
        }

        double MAX_WIDTH_PERCENT = 0.9;
        double MAX_HEIGHT_PERCENT = 0.97;


        double PERCENT_Y_ABOVE_BACKGROUND = 0.5;
        double BACKGROUND_CORNER_RADIUS = 12;

        double TITLE_BACKGROUND_HEIGHT = 45;
        double OK_Button_Height = 55;

        double Play_Button_Width = 60;

        double PERCENT_OF_WIDTH_FOR_EXAMPLE_USABLE_WIDTH = .92;

        string BuiltAudioString = "";

        public Hint ()
		{
			InitializeComponent ();
		}

        protected override void OnPropertyChanged ([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged (propertyName);

                if (propertyName == "Width" || propertyName == "Height" || propertyName == "IsVisible" ||
                    propertyName == "Data1" || propertyName == "AudioFile" || propertyName == "TitleText")  {
                    if (Height > -1 && Width > -1 && IsVisible) {
                    if (!String.IsNullOrEmpty ((string)GetValue (TitleTextProperty)) && !String.IsNullOrEmpty((string)GetValue (Data1Property))) { 
                        MainThread.BeginInvokeOnMainThread (() => { Draw (); });
                    }
                    }
            }
        }

        void OkButtonHit() {
            HintAbsoluteLayoutView.Children.Clear();
            Execute (DoneCommand);
        }


        void PlayButtonHit (object sender, EventArgs e)
        {
            Global.Play (AudioFile);
        }

        void Draw() {

            for(int i=0;i<100 && (String.IsNullOrEmpty (TitleText) || String.IsNullOrEmpty (Data1));i++) {
                Task.Delay(10);
            }

            System.Console.WriteLine("===================================== 1");

            Global.ActivityLogger.LogPageSegue ("Hint.xaml.cs", "drawing hint - start: " + TitleText);
            HintAbsoluteLayoutView.Children.Clear();

            System.Console.WriteLine("===================================== 2");

            cornerRadius = BACKGROUND_CORNER_RADIUS;

            CalcWidthOfBackground ();
            System.Console.WriteLine("===================================== 3");
            CalcHeightOfBackground ();
            System.Console.WriteLine("===================================== 4");
            CalcStartXOfBackground ();
            System.Console.WriteLine("===================================== 5");
            CalcStartYOfBackground ();
            System.Console.WriteLine("===================================== 6");

            Global.ActivityLogger.LogPageSegue ("Hint.xaml.cs", "drawing hint - background: " + TitleText);
            DrawBackground ();
            System.Console.WriteLine("===================================== 7");

            Global.ActivityLogger.LogPageSegue ("Hint.xaml.cs", "drawing hint - data: " + Data1);
            ParseData();      
            System.Console.WriteLine("===================================== 8");

            Global.ActivityLogger.LogPageSegue ("Hint.xaml.cs", "drawing hint - done: " + TitleText);
        }

        void CalcWidthOfBackground() {
            double devWidth = this.Width;
            int requestedWidth = 500;
            double maxWidth = (devWidth * MAX_WIDTH_PERCENT);
            widthOfBackground = requestedWidth > maxWidth ? maxWidth : requestedWidth;

            if (Global.IsDebug) {
                Console.WriteLine ($"**** Hint Background: {widthOfBackground}  (dev: {devWidth} req: {requestedWidth}, max: {maxWidth})");
            }
        }

        void CalcHeightOfBackground() {
            double devHeight = this.Height;
            int requestedHeight = 5000;
            double maxHeight = (devHeight * MAX_HEIGHT_PERCENT);
            heightOfBackground = requestedHeight > maxHeight ? maxHeight : requestedHeight;

            if (Global.IsDebug) {
                Console.WriteLine ($"**** Hint Background: {devHeight}  (dev: {devHeight} req: {requestedHeight}, max: {maxHeight})");
            }
        }

        void CalcStartXOfBackground() {
            startXOfBackground = Math.Round ((this.Width - widthOfBackground) / 2, 1);
        }

        void CalcStartYOfBackground() {
            startYOfBackground = Math.Round ((this.Height - heightOfBackground) * PERCENT_Y_ABOVE_BACKGROUND, 1);
        }

        void DrawBackground() {
            // Background
            BoxView backgroundFilledCircleView = new BoxView {
                Color = Microsoft.Maui.Graphics.Colors.White, CornerRadius = cornerRadius
            };
            Rect backgroundFilledCircleRect = new Rect (startXOfBackground, startYOfBackground, widthOfBackground, heightOfBackground);
            AbsoluteLayout.SetLayoutBounds (backgroundFilledCircleView, backgroundFilledCircleRect);
            HintAbsoluteLayoutView.Children.Add(backgroundFilledCircleView);
        }

        void DrawBlurredBackground() {
        }

        public static void Execute(ICommand command)
        {
            if (command?.CanExecute(null) == true){
                command.Execute(null);
            }
        }

        void DrawFlatBottomTitle()
        {
            BoxView  backgroundFilledCircleView = new BoxView {
                Color = Microsoft.Maui.Graphics.Color.FromRgb(51, 151, 219), CornerRadius = cornerRadius
            };
            Rect backgroundFilledCircleRect = new Rect(startXOfBackground, startYOfBackground, widthOfBackground, TITLE_BACKGROUND_HEIGHT-cornerRadius);
            AbsoluteLayout.SetLayoutBounds(backgroundFilledCircleView, backgroundFilledCircleRect);
            HintAbsoluteLayoutView.Children.Add(backgroundFilledCircleView);

            BoxView flatBottomBoxView = new BoxView
            {
                Color = Microsoft.Maui.Graphics.Color.FromRgb(51, 151, 219)
            };
            backgroundFilledCircleRect = new Rect(startXOfBackground, startYOfBackground+(TITLE_BACKGROUND_HEIGHT-cornerRadius-cornerRadius), widthOfBackground, cornerRadius*2);
            AbsoluteLayout.SetLayoutBounds(flatBottomBoxView, backgroundFilledCircleRect);
            HintAbsoluteLayoutView.Children.Add(flatBottomBoxView);

            double fontSize = TITLE_BACKGROUND_HEIGHT;
 
            CustomLabel titleLabel = new CustomLabel
            {
                Text = (TitleText == null ? "" : TitleText.Replace("#", "'")),
                TextColor = Microsoft.Maui.Graphics.Colors.White,
                TextSizeHorizontalPercent = 1,
                TextSizeVerticalPercent = .8,
                FontFamily = Global.EnglishFont
            };
            backgroundFilledCircleRect = new Rect(startXOfBackground, startYOfBackground, widthOfBackground, fontSize);
            AbsoluteLayout.SetLayoutBounds(titleLabel, backgroundFilledCircleRect);
            HintAbsoluteLayoutView.Children.Add(titleLabel);

            exampleTopY = startYOfBackground + TITLE_BACKGROUND_HEIGHT;
        }

        void DrawTitle()
        {
            BoxView backgroundFilledCircleView = new BoxView
            {
                Color = Microsoft.Maui.Graphics.Color.FromRgb(51, 151, 219), CornerRadius = cornerRadius
                    
            };
            Rect backgroundFilledCircleRect = new Rect(startXOfBackground, startYOfBackground, widthOfBackground, TITLE_BACKGROUND_HEIGHT);
            AbsoluteLayout.SetLayoutBounds(backgroundFilledCircleView, backgroundFilledCircleRect);
            HintAbsoluteLayoutView.Children.Add(backgroundFilledCircleView);


            double fontSize = TITLE_BACKGROUND_HEIGHT-cornerRadius;


            CustomLabel titleLabel = new CustomLabel
            {
                Text = (String.IsNullOrEmpty (TitleText) ? "" : TitleText.Replace ("#", "'")),
                TextColor = Microsoft.Maui.Graphics.Colors.White,
                TextSizeHorizontalPercent = 1,
                TextSizeVerticalPercent = 1,
                FontFamily = Global.EnglishFont
            };
            backgroundFilledCircleRect = new Rect(startXOfBackground, startYOfBackground, widthOfBackground, fontSize);
            AbsoluteLayout.SetLayoutBounds(titleLabel, backgroundFilledCircleRect);
            HintAbsoluteLayoutView.Children.Add(titleLabel);

            exampleTopY = startYOfBackground + TITLE_BACKGROUND_HEIGHT;
        }

        void DrawExampleBackground(double heightPercentage)
        {
            double heightOfExample = heightOfBackground * heightPercentage;

            double backgroundYStart = startYOfBackground + TITLE_BACKGROUND_HEIGHT - cornerRadius;

            BoxView backgroundFilledCircleView = new BoxView
            {
                Color = Microsoft.Maui.Graphics.Color.FromRgb(244, 244, 244)
            };
            Rect backgroundFilledCircleRect = new Rect(startXOfBackground, backgroundYStart, widthOfBackground, heightOfExample);
            AbsoluteLayout.SetLayoutBounds(backgroundFilledCircleView, backgroundFilledCircleRect);
            HintAbsoluteLayoutView.Children.Add(backgroundFilledCircleView);

            exampleBackgroundBotY = backgroundYStart + heightOfExample;
        }

        void DrawPlayButton()
        {
            if (!String.IsNullOrEmpty (AudioFile)) {
                double buttonSurroundWidth = Play_Button_Width * 1.25;
                double surroundSubtractionWidth = (buttonSurroundWidth - Play_Button_Width) / 2;

                double buttonCenterSubtractionX = startXOfBackground + (widthOfBackground / 2) - (Play_Button_Width / 2);
                double buttonCenterSubtractionY = exampleBackgroundBotY - (Play_Button_Width / 2);

                double buttonSurroundXStart = buttonCenterSubtractionY - surroundSubtractionWidth;

                BoxView playButtonSurroundView = new BoxView {
                    Color = Microsoft.Maui.Graphics.Colors.White, CornerRadius = (buttonSurroundWidth / 2)
                };
                Rect playButtonSurroundRect = new Rect (buttonCenterSubtractionX - surroundSubtractionWidth, buttonSurroundXStart, buttonSurroundWidth, buttonSurroundWidth);
                AbsoluteLayout.SetLayoutBounds (playButtonSurroundView, playButtonSurroundRect);
                HintAbsoluteLayoutView.Children.Add (playButtonSurroundView);

                PlayButton playButton = new PlayButton ();
                playButton.ButtonHit = new Command (() => PlayButtonHit (playButton, EventArgs.Empty));
                playButtonSurroundRect = new Rect (buttonCenterSubtractionX, buttonCenterSubtractionY, Play_Button_Width, Play_Button_Width);
                AbsoluteLayout.SetLayoutBounds (playButton, playButtonSurroundRect);
                HintAbsoluteLayoutView.Children.Add (playButton);
                exampleBotY = buttonCenterSubtractionY - surroundSubtractionWidth;
                descriptionTopY = (buttonSurroundXStart + buttonSurroundWidth);


            } else {
                exampleBotY = exampleBackgroundBotY;
                descriptionTopY  = exampleBackgroundBotY + 10;
            }

        }

        void ParseData() {
            if (String.IsNullOrEmpty (Data1)) { return; }

            // Unparse the #d and #c markers that were put to avoid confusion
            Data1 = Data1.Replace ("|n|", "\n").Replace ("#d", "ń").Replace("#c", "ñ").Replace ("#i","あ").Replace ("#", "").
                Replace("ñ", "#c").Replace ("ń", "#d").Replace ("あ", "#i");

            List<string> lines1 = Data1.Split('\n').ToList();
            List<string> lines = new List<string> ();
            bool descMode = false;
            string descLine = "";
            lines1.ForEach (o => {
                if (o.StartsWith ("d..") || o.StartsWith ("D..") || o == "d.." || o == "D..") {
                    descMode = true;
                }
                if (descMode) {
                    if (o == "") {
                        descLine += "\n\n";
                    } else {
                        descLine += o;
                    }

                }
                else {
                    lines.Add (o);
                }
            });
            lines.Add(descLine);


            switch (lines [0]) {
            case "g1":
                    DrawGramHintWithAudio (lines);
                break;
			case "s1":
					DrawScrollHint(lines);
                break;
            default:
                    break;
            }
        }

        void DrawGramHintWithAudio(List<string> lines) {
            double exampleHeightPercentage = .40;
            int ih;
            if (lines [1].StartsWith ("ph..")) {

                if (int.TryParse (lines [1].Replace ("..", "Ñ").Split ('Ñ') [1], out ih)) {
                    exampleHeightPercentage = ((double)ih) / 100;
                }
            }

            DrawTitle ();
            DrawExampleBackground (exampleHeightPercentage);
            DrawPlayButton ();
            DrawExamples (lines.Where (o => (o.StartsWith ("h") || o.StartsWith ("H"))).ToList ());
            DrawDescription (lines.Where (o => (o.StartsWith ("d") || o.StartsWith ("D"))).ToList ());

            DrawOkButton ();
        }

        string GetSettingData(List<string> settings, string settingName, string defaultValue) {
            string gotten = settings.Where (o => o.StartsWith (settingName + "=")).FirstOrDefault ();
            if (String.IsNullOrEmpty (gotten)) {
                return defaultValue;
            } else {
                return gotten.Substring (settingName.Length + 1);
            }
        }
        int GetSettingData(List<string> settings, string settingName, int defaultValue) {
            string gotten = settings.Where (o => o.StartsWith (settingName + "=")).FirstOrDefault ();
            if (String.IsNullOrEmpty (gotten)) {
                return defaultValue;
            } else {
                int useGotten;
                string checkGotten = gotten.Substring (settingName.Length + 1);
                if (int.TryParse (checkGotten, out useGotten)) {
                    return useGotten;
                } else {
                    return defaultValue;
                }
            }
        }

		void DrawScrollHint(List<string> lines)
		{
			List<string> useLines = new List<string> ();
            bool first=true;
			string thisLine = "";
			lines.ForEach (o => {
				if (first) { first = false; return; }
				if (o.Contains ("===")) {
					if(!String.IsNullOrEmpty(thisLine)) {
						useLines.Add(thisLine);
					}
					thisLine = o;
				}
				else {
					thisLine = thisLine + "\n" + o;
				}
			});
			if(!string.IsNullOrEmpty(thisLine)) {
				useLines.Add (thisLine);
			}

			DrawFlatBottomTitle();

			StackLayout sl = new StackLayout ();
			sl.Spacing = 10;
			useLines.ForEach (o => {
                if (o.Contains("===")) {
                    List<string> settings = o.Replace ("===", "⠶").Split ("⠶").ToList ();
                    switch(settings[0]) {
                        case "image":
                            {
                                    string file = GetSettingData(settings, "file", "NA").TrimEnd('\n');
                                    string audio = GetSettingData(settings, "audio", "NA").TrimEnd('\n');
                                    string colorString = GetSettingData(settings, "color", "#f0f0f0").TrimEnd('\n');
                                    int height = GetSettingData(settings, "height", 100);

                                    StackLayout sl1 = new StackLayout ();
                                    sl1.Spacing = 0;

                                    string path = ImageFolderPath + file;

                                    Microsoft.Maui.Graphics.Color topBackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb (colorString);

                                    Grid grid1 = new Grid();
                                    grid1.HeightRequest = height;

                                    // Picture Background Light Grey
                                    BoxView backgroundView = new BoxView();
                                    backgroundView.HeightRequest = height;
                                    backgroundView.Color = topBackgroundColor;

                                    // Picture
                                    Image image = new Image { Source = ImageSource.FromFile(path) };
                                    double maxImageHeight = height * 0.8;
                                    double maxImageWidth = widthOfBackground * 0.9;

                                    image.MaximumHeightRequest = maxImageHeight;
                                    image.MinimumHeightRequest = maxImageHeight;
                                    image.HeightRequest = maxImageHeight;
                                    image.MaximumWidthRequest = maxImageWidth;
                                    image.MinimumWidthRequest = maxImageWidth;
                                    image.WidthRequest = maxImageWidth;

                                    grid1.Add (backgroundView);
                                    grid1.Add (image);
                                    sl1.Add (grid1);

                                      if (!string.IsNullOrEmpty (audio) && audio != "NA") {
                                            DrawScrollViewPlayButton(sl1, topBackgroundColor, audio);
                                      }

                                      sl.Add (sl1);
                                }
                            break;
                            case "text":
                            {
                                    string text = GetSettingData(settings, "text", "text prop not set");
                                    int fontSize = GetSettingData (settings, "fontSize", 20);

                                    Label la = new Label {
                                        MaxLines = 40,
                                        FormattedText = FormattedStringHelper.GetFormattedString (text, Global.EnglishFont, fontSize, Microsoft.Maui.Graphics.Color.FromRgb (20, 20, 20))
                                    };

                                    la.Margin = new Thickness (20, 0);
                                    sl.Add (la);
                            }
                            break;
                        default:
                            return;
                    }}
			});
			DrawScrollViewStackLayout (sl);

			DrawOkButton();
		}

		void DrawScrollViewPlayButton(StackLayout sl, Microsoft.Maui.Graphics.Color topBackgroundColor, string audioFile)
		{
            int surroundWidth = 70;
            int buttonWidth = 54;

            Grid grid1 = new Grid();
            grid1.HeightRequest = surroundWidth;
            grid1.RowDefinitions.Add(new RowDefinition());
            grid1.RowDefinitions.Add(new RowDefinition());

            BoxView bv1 = new BoxView();
            bv1.Color = topBackgroundColor;

            BoxView bv2 = new BoxView();
            bv2.Color = Microsoft.Maui.Graphics.Colors.White;

            Grid.SetRow(bv1, 0);
            Grid.SetRow(bv2, 1);

            grid1.Children.Add (bv1);
            grid1.Children.Add (bv2);

            BoxView bv = new BoxView();
            bv.Color = Microsoft.Maui.Graphics.Colors.White;
            bv.WidthRequest =  surroundWidth;
            bv.CornerRadius = surroundWidth / 2.0;
            Grid.SetRowSpan(bv, 2);

            grid1.Children.Add(bv);


            var playButton = new PlayButton();
            playButton.WidthRequest = buttonWidth;
            playButton.HeightRequest = buttonWidth;
            Grid.SetRowSpan(playButton, 2);
            playButton.HorizontalOptions = LayoutOptions.Center;
            playButton.ButtonHit = new Command(async () =>
            {
                Global.Play(audioFile);
            });

            grid1.Children.Add (playButton);

            sl.Add (grid1);
		}

		void DrawScrollViewStackLayout(StackLayout stackLayout)
		{
			double exampleTop = startYOfBackground + TITLE_BACKGROUND_HEIGHT;
			Grid fcfg = new Grid ();
			Rect frect = new Rect(startXOfBackground, exampleTop, widthOfBackground, heightOfBackground - exampleTop - OK_Button_Height);
			AbsoluteLayout.SetLayoutBounds(fcfg, frect);
			HintAbsoluteLayoutView.Children.Add(fcfg);

			ScrollView sv = new ScrollView ();
			sv.VerticalOptions = LayoutOptions.FillAndExpand;

            sv.Content = stackLayout;
			fcfg.Add(sv);
		}

		void DrawPicture(string data)
		{
		}

		void DrawOkButton()
		{
            int down = 15;


            double downFromTop = heightOfBackground - OK_Button_Height - down;
            var okWidth = widthOfBackground * .80;
            var okXDiff = (widthOfBackground - okWidth) / 2;
            var okX = startXOfBackground + okXDiff;
            var okY = startYOfBackground + downFromTop;


            int fadeHeight = 100;
            double okBackgroundYStart = startYOfBackground + heightOfBackground - (fadeHeight) - cornerRadius;

            Double opacity = 0;
            int j = 0;
            var fadeArray = new List<Double> { 0.10, .09, .09, .08, .08, .07, .07, .06, .06, .05, .05, .04, .04, .03, .03, .02, .02, .01, .01, .00, .00, .00, .00 };


            var sepAmount = 5;
            for (int i = 0; i < fadeHeight; i += sepAmount) {
                BoxView gradientView = new BoxView {
                    Color = new Microsoft.Maui.Graphics.Color(1f, 1f, 1f, (float)opacity)
                };
                Rect gradientRect = new Rect(startXOfBackground, okBackgroundYStart + (i), widthOfBackground, sepAmount);
                AbsoluteLayout.SetLayoutBounds(gradientView, gradientRect);
                HintAbsoluteLayoutView.Children.Add(gradientView);

                opacity = opacity + fadeArray [j];
                j++;
            }

            Microsoft.Maui.Controls.Button okButton = new Microsoft.Maui.Controls.Button {
                Text = "OK",
                TextColor = Colors.White,

                BackgroundColor = Microsoft.Maui.Graphics.Color.FromRgb (45, 204, 112),

                CornerRadius = 6,
                Padding = new Thickness (0),
                FontSize = OK_Button_Height * .5
            };
            okButton.Clicked += (sender, args) =>
            {
                OkButtonHit();
            };
            Rect okButtonRect = new Rect (okX, okY, okWidth, OK_Button_Height);
            AbsoluteLayout.SetLayoutBounds(okButton, okButtonRect);
            HintAbsoluteLayoutView.Children.Add (okButton);

            Task.Run (async () => {
                await Task.Delay(1000).ConfigureAwait(false);
                MainThread.BeginInvokeOnMainThread (() => {
                });
            });
        }

        void DrawDescription(List<string> lines)
        {
            if (lines.Count <= 0) { return; }

            double descriptionHorizontalPadding = widthOfBackground * .06;
            double usableWidth = widthOfBackground - (descriptionHorizontalPadding * 2);

            string firstLine = lines [0];
            string putData = firstLine.Substring (firstLine.IndexOf ("..") + 2);

            int fontSize = putData.Length > 200 ? 18 : 20;
            JustifiedLabel descriptionLabel = new JustifiedLabel {
                LineBreakMode = Microsoft.Maui.LineBreakMode.WordWrap
            };
            string englishFont = Global.EnglishFont;

            double heightNeededForText = FontSizeHelper.ExpectedHeightWithSetWidth (englishFont, putData, fontSize, usableWidth);
            descriptionLabel.FormattedText = FormattedStringHelper.GetFormattedString (putData, englishFont, fontSize, Microsoft.Maui.Graphics.Color.FromRgb (20, 20, 20));
            descriptionLabel.VerticalTextAlignment = TextAlignment.Start;
            descriptionLabel.HorizontalTextAlignment = TextAlignment.Start;
            descriptionLabel.HeightRequest = heightNeededForText * 1.5;
            descriptionLabel.VerticalOptions = LayoutOptions.Start;
            ScrollView sv = new ScrollView ();
            sv.VerticalOptions = LayoutOptions.FillAndExpand;
            sv.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            sv.Content = descriptionLabel;
            StackLayout sl = new StackLayout ();
            sl.Children.Add (sv);

            descriptionBotY = startYOfBackground + heightOfBackground;


            int minSep = 15;
            double descriptionY = descriptionTopY + minSep;
            double descHeightY = (startYOfBackground + heightOfBackground - cornerRadius);


            Rect frect = new Rect (startXOfBackground + descriptionHorizontalPadding, descriptionY, usableWidth, descHeightY-descriptionY);
            AbsoluteLayout.SetLayoutBounds (sl, frect);
            HintAbsoluteLayoutView.Children.Add (sl);
        }

        void DrawExamples(List<string> lines) {
            BuiltAudioString = "";
            double exampleAreaWidth = exampleBotY - exampleTopY;


            int heightWithoutExtraNeeded = GetTotalHeight (lines);
            double heightPerPercent = exampleAreaWidth / 100;
            double extraDownNeeded = ((100 - heightWithoutExtraNeeded) / 2) * heightPerPercent;

            double startY = exampleTopY + extraDownNeeded;
            lines.ForEach(o=>{

                if (o.Contains ("split2")) {
                    int numColumns;
                    if (int.TryParse (o.Substring (o.IndexOf ("split") + 5, 1), out numColumns)) {
                        string before = o.Substring (0, o.IndexOf ($"split{numColumns}.."));
                        string after = o.Substring (o.IndexOf ($"split{numColumns}..") + 8);

                        string[] afters = after.Split ('|');

                        if (after.Contains ("|||")) {
                            after = after.Replace ("|||", "Ñ");
                            afters = after.Split ('Ñ');
                        }


                        double columnWidth = widthOfBackground / (numColumns * 1.0);

                        double startX = startXOfBackground + columnWidth;
                        double origStartY = startY;

                        startY = AddExampleRow (before + afters [0], startXOfBackground, columnWidth, origStartY, heightPerPercent, 90, true);
                        for (int i = 1; i < numColumns; i++) {
                            AddExampleRow (before + afters [i], startX, columnWidth, origStartY, heightPerPercent, 90, false);
                            startX += columnWidth;
                        }
                    }
                } else if (o.Contains ("conj")) {
                    string before = o.Substring (0, o.IndexOf ("conj.."));
                    string after = o.Substring (o.IndexOf ("conj..")+4);
                    string[] afters = after.Split ('|');

                    if (after.Contains ("|||")) {
                        after = after.Replace ("|||", "Ñ");
                        afters = after.Split ('Ñ');
                    }
                    int firstColumn = 2;




                    double firstColumnWidth = (widthOfBackground * (firstColumn / 100.0));
                    double secondColumnWidth = widthOfBackground - firstColumnWidth;
                    double useWidth = secondColumnWidth * 0.6;
                    double startXAdd = secondColumnWidth * 0.4;

                    double startX = startXOfBackground + firstColumnWidth;
                    double startX2 = startX + useWidth;
                    double startStartY = startY;
                    startY = AddExampleRow (before + afters [0], startX, useWidth, startStartY, heightPerPercent, 100, true);
                    AddExampleRow (before + afters [1], startX2, startXAdd, startStartY, heightPerPercent, 100, false);
                } else {
                    double sideOffset = widthOfBackground - (widthOfBackground * PERCENT_OF_WIDTH_FOR_EXAMPLE_USABLE_WIDTH);
                    double sideAdd = sideOffset / 2;
						startY = AddExampleRow(o, startXOfBackground + sideAdd, widthOfBackground*PERCENT_OF_WIDTH_FOR_EXAMPLE_USABLE_WIDTH, startY, heightPerPercent);
				}
			});
        }

        int GetTotalHeight(List<string> lines) {
            int returnHeight = 0;
            lines.ForEach (o => {
                returnHeight += GetHeightFromExampleLine (o);
            });
            return returnHeight;
        }

        int GetHeightFromExampleLine(string line) {
            int nextColon = line.IndexOf ("..");
            return int.Parse (line.Substring (1, nextColon - 1));
        }

        string GetParamFromExampleLine(string paramMarker, string line) {
            if (!line.Contains(".."+paramMarker) || !line.Contains ($"..{paramMarker}")) {
                return "";
            }

            int paramStart = line.IndexOf(".."+paramMarker) + 2 + paramMarker.Length;
            if (paramStart == -1) {
                paramStart = line.IndexOf(".."+paramMarker.ToUpper()) + 2 + paramMarker.Length;
            }
            int paramStop = line.IndexOf("..", paramStart + 1);

            if (paramMarker == "i") {
                return line.Substring (paramStart);
            }
            if (paramMarker == "$vc") {
                return line.Substring (paramStart);
            }

            if (paramStop == -1) { return ""; }

            return line.Substring (paramStart, paramStop - paramStart);
        }

        Microsoft.Maui.Graphics.Color GetColorFromColorString(string color, Microsoft.Maui.Graphics.Color defaultColor) {
            switch (color) {
            case "dgray":
                return Microsoft.Maui.Graphics.Color.FromRgb (40, 40, 40);
            case "black":
                return Microsoft.Maui.Graphics.Color.FromRgb (0,00, 0);
            case "blue":
                    return Microsoft.Maui.Graphics.Color.FromRgb(46, 108, 189);
                    
            case "green":
                return Microsoft.Maui.Graphics.Color.FromRgb (109, 166, 70);
            case "gray":
                return Microsoft.Maui.Graphics.Color.FromRgb (80, 80, 80);
            default:
                return defaultColor;
            }
        }

        double AddExampleRow(string data, double startX, double useWidth, double startY, double heightPerPercent, int useWidthPercent=100, bool incrementStartY = true) {
                

            double realStartY = startY;

                
			string[] cols = data.Replace("..", "ñ").Split('ñ');

            double thisHeight = GetHeightFromExampleLine (data) * heightPerPercent;
			string label = cols[cols.Length-1].TrimStart('#');

            string color = GetParamFromExampleLine ("c", data);
            string vOffsetEtc = GetParamFromExampleLine ("v", data);
			string fontType = GetParamFromExampleLine ("f", data);
			string justified = GetParamFromExampleLine ("j", data);
            string imageName = GetParamFromExampleLine ("i", data);

			Microsoft.Maui.Graphics.Color defColor = Microsoft.Maui.Graphics.Color.FromRgb (120, 120, 120);


            label = label.Replace ("~", ".");
			if (fontType == "ky") {
				BuiltAudioString += label.Replace ("＜", "").Replace ("＞", "").Replace ("<", "").Replace (">", "").Replace ("{", "").Replace ("}", "").Replace ("「", "").Replace ("」", "").Replace ("『", "").Replace ("』", "");
				BuiltAudioString += "。。。　　　";
			}

            useWidth *= (useWidthPercent / 100.0);

            if (!String.IsNullOrEmpty (imageName)) {
                imageName = imageName.ToLower ();
                if (!imageName.StartsWith ("i")) {
                    imageName = "i" + imageName;
                }
                imageName = ImageFolderPath + imageName;

                Image image = new Image { Source = ImageSource.FromFile(imageName) };
                Rect frelm = new Rect (startX + 0, realStartY, useWidth, thisHeight);
                AbsoluteLayout.SetLayoutBounds (image, frelm);
                HintAbsoluteLayoutView.Children.Add (image);

                realStartY = startY;
            } else  if (label == "splitLine") {
                    double splitLineWidthMult = .95;

                double usedSplitWidth = useWidth * splitLineWidthMult;
                double splitLineXAdd = (useWidth - usedSplitWidth) / 2;
                int pointsHeight = GetHeightFromExampleLine (data);

                BoxView splitLine = new BoxView ();
                splitLine.Color = Microsoft.Maui.Graphics.Colors.DarkGray;
                Rect frelm = new Rect (startX + splitLineXAdd, realStartY, usedSplitWidth, pointsHeight);
                AbsoluteLayout.SetLayoutBounds (splitLine, frelm);
                HintAbsoluteLayoutView.Children.Add (splitLine);

                realStartY = startY;
            } else {
                realStartY = startY;

                int seventy;
                if (vOffsetEtc != "" && int.TryParse (vOffsetEtc, out seventy)) {
					realStartY -= (seventy * heightPerPercent);
				}
                
                string fontname = GetFontNameFromFontMarker (fontType);
                FontSizeHelper.MaxFont (Shared.Helpers.FormattedStringHelper.StringWithoutColorMarkers(label), fontname, useWidth, thisHeight);

                double startXAdd = 0;
                if (justified == "s") {
                    startXAdd = useWidth * 0.03;
                }

                CustomLabel labelCL = new CustomLabel {
                    TextColor = GetColorFromColorString(color, defColor),
                    FormattedTextMarkup = label,
                    FontFamily = fontname
                };

                Rect labRect = new Rect (startX +startXAdd, realStartY, useWidth, thisHeight);
                AbsoluteLayout.SetLayoutBounds (labelCL, labRect);
                HintAbsoluteLayoutView.Children.Add (labelCL);
            }


            if (!incrementStartY) {
                return realStartY;
            }
			return realStartY + thisHeight;
        }

        TextAlignment GetTextAlignmentFromJustificationParameter(string justified) {
			if (justified == "s") {
				return TextAlignment.Start;
			} else {
				return TextAlignment.Center;
			}

        }

        string GetFontNameFromFontMarker (string marker) {            
            if (marker == "e") {
                return Global.EnglishFont;
            } else {
                return Global.EnglishFont;
            }
        }



    }
}
