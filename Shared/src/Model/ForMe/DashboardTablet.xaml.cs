/*
 * Hosts a tablet dashboard page that overlays one child view at a time on one of two absolute
 * layouts, a detail area and a full-page area, and pairs it with a view model that exposes
 * fixed-size commands. Every ShowDetailView overload funnels into ShowSizedView, which sets the
 * child's bounds, adds it and makes that layout visible. PopView removes a view from both layouts
 * and hides them. All layout changes are posted to the main thread, so callers may use any thread
 * and the changes run in the order posted.
 */
using Shared.Model.SqlEntities;
using System.Collections.Generic;
using System.Text.Json;
using System.Windows.Input;

namespace Shared.Pages.ForMe
{
    public partial class DashboardTablet : ContentPage
    {
       
        public DashboardTablet()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            // The view model keeps only this page reference; the view and navigation arguments are
            // not stored.
            BindingContext = new DashBoardViewModel(null, this.Navigation, this);



            // Posted rather than run inline, so the hide takes effect after the constructor
            // returns; the full-page layout starts hidden until a view needs it.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                FullAbsoluteLayoutView.IsVisible = false;
            });

        }

        public void PopView(View view)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The view is removed from both layouts because the caller does not say which one
                // holds it, and both layouts are then hidden whichever one held it.
                FullAbsoluteLayoutView.Children.Remove(view);
                DetailAbsoluteLayoutView.Children.Remove(view);
                FullAbsoluteLayoutView.IsVisible = false;
                DetailAbsoluteLayoutView.IsVisible = false;
            });
        }

        public void ShowDetailView(View view)
        {
            // Fills the whole detail area, using its Width and Height as read on the calling
            // thread at the time of the call.
            ShowSizedView(DetailAbsoluteLayoutView, view, 0, 0, DetailAbsoluteLayoutView.Width, DetailAbsoluteLayoutView.Height);
        }

        public void ShowDetailView(View view, double width, double height)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Clearing both layouts first leaves at most one overlay child between them once
                // the new view is added.
                FullAbsoluteLayoutView.Children.Clear();
                DetailAbsoluteLayoutView.Children.Clear();



                DetailAbsoluteLayoutView.IsVisible = true;

                // Picks the full-page layout when the view is wider or taller than the detail
                // area; for example, a 414×896 view over an 800×600 detail area has 896 > 600, so
                // the full layout is used.
                var myAbsoluteView = width > DetailAbsoluteLayoutView.Width || height > DetailAbsoluteLayoutView.Height ? FullAbsoluteLayoutView : DetailAbsoluteLayoutView;

                // Centres the view on each axis where it is smaller than the chosen layout,
                // otherwise that offset stays 0; for example, a 1200×900 full layout with a
                // 414×896 view gives x = (1200−414)/2 = 393 and y = (900−896)/2 = 2.
                double x = 0;
                if (width < myAbsoluteView.Width)
                {
                    x = (myAbsoluteView.Width - width) / 2;
                }
                double y = 0;
                if (height < myAbsoluteView.Height)
                {
                    y = (myAbsoluteView.Height - height) / 2;
                }

                // Both layouts are hidden here; ShowSizedView posts its own main-thread action
                // afterwards, and that action makes only the chosen layout visible again.
                FullAbsoluteLayoutView.IsVisible = false;
                DetailAbsoluteLayoutView.IsVisible = false;
                ShowSizedView(myAbsoluteView, view, x, y, width, height);

            });
        }

        /// <summary>
        /// Places the view at the caller's explicit position and size, always in the detail layout,
        /// with no centring and no size check.
        /// </summary>
        public void ShowDetailView(View view, double x, double y, double width, double height)
        {
            ShowSizedView(DetailAbsoluteLayoutView, view, x, y, width, height);
        }

        /// <summary>
        /// The bounds are set before the view is added, so the view enters the layout already sized
        /// and positioned at the given rectangle.
        /// </summary>
        void ShowSizedView(AbsoluteLayout absoluteView, View view, double x, double y, double width, double height)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var r = new Rect(x, y, width, height);
                AbsoluteLayout.SetLayoutBounds(view, r);
                absoluteView.Add(view);
                absoluteView.IsVisible = true;
            });
        }
    }

    /// <summary>
    /// Binding context for the page; each command property creates a new Command instance every
    /// time it is read.
    /// </summary>
    public class DashBoardViewModel
    {

        DashboardTablet dashboardCodeBehind;

        public DashBoardViewModel(View view, INavigation navigation, DashboardTablet dashboardCodeBehind)
        {
            this.dashboardCodeBehind = dashboardCodeBehind;

        }

    

        /// <summary>
        /// Page background, taken from the shared theme.
        /// </summary>
        public Color BackgroundColor
        {
            get { return Theme.DarkFlatBlue; }
        }

        /// <summary>
        /// Each Device… command passes a fixed width and height pair to ShowDevice;
        /// DeviceiPadLandscapeHit and DeviceiPadPortraitHit pass the same two numbers swapped.
        /// </summary>
        public ICommand DeviceiPhone11Hit
        {
            get
            {
                return new Command(() => {
                    ShowDevice(414, 896);
                });
            }
        }

        public ICommand DeviceiPhoneSEHit
        {
            get
            {
                return new Command(() => {
                    ShowDevice(375, 667);
                });
            }
        }

        public ICommand DeviceiPadLandscapeHit
        {
            get
            {
                return new Command(() => {
                    ShowDevice(1180, 820);
                });
            }
        }


        public ICommand DeviceiPadPortraitHit
        {
            get
            {
                return new Command(() => {
                    ShowDevice(820, 1180);
                });
            }
        }

        public ICommand DeviceiPadProLandscapeHit
        {
            get
            {
                return new Command(() => {
                    ShowDevice(1366, 1024);
                });
            }
        }

        public ICommand LoadInitialViewHit
        {
            get
            {
                return new Command(() => {
                    LoadInitialView();
                });
            }
        }


        void LoadInitialView()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {

               
            });
            
            

        }

        void ShowDevice(int width, int height)
        {
            
            
           
        }

    }

   
}
