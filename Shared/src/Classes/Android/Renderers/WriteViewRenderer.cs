#if __ANDROID__
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform;
using Shared.Controls;
using Shared.Helpers;

namespace Shared.Platforms.Android.Renderers
{
    public class WriteViewRenderer : VisualElementRenderer<WriteView>
    {
        WriteView? view;
        global::Android.Graphics.PointF currentLocation;
        global::Android.Graphics.PointF lastLocation;

        //canvas variables
        bool widthSet = false;
        double width, height;
        float pixelDensity;
        double x, y;

        public WriteViewRenderer(Context context) : base(context)
        {
            this.SetWillNotDraw(false);
        }

        protected override void OnElementPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (view == null)
                view = sender as WriteView;
            pixelDensity = (float)Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Density;
        }

        protected override void OnElementChanged(Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<WriteView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                this.Touch += CustomPageRenderer_Touch;

            }
        }

        private void CustomPageRenderer_Touch(object? sender, TouchEventArgs e)
        {
            
            switch (e.Event.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down: //Start
                    {
                        view.CheckTouchDown(GetCordFromTouchEvent(e));
                        break;
                    }
                case MotionEventActions.Move: //Move
                    {
                        if(view.CheckTouchMove(GetCordFromTouchEvent(e)))
                            view.DrawLine((float)lastLocation.X, (float)lastLocation.Y, (float)currentLocation.X, (float)currentLocation.Y);
                        break;
                    }
                case MotionEventActions.Up: //End
                    {
                        if(view.CheckTouchEnd(GetCordFromTouchEvent(e)))
                        {
                            view.DrawLine((float)lastLocation.X, (float)lastLocation.Y, (float)currentLocation.X, (float)currentLocation.Y);
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }


        Cord GetCordFromTouchEvent(TouchEventArgs touchEvent)
        {
            float x = touchEvent.Event.GetX()/pixelDensity; //make code more readable
            float y = touchEvent.Event.GetY()/pixelDensity;

            lastLocation = currentLocation;
            currentLocation = new global::Android.Graphics.PointF(x, y);

            double xspot = x - view.XOffSet;
            double yspot = y - view.YOffSet;

            Cord c = new Cord(ConvertToCordinate(xspot), ConvertToCordinate(yspot));

            Console.WriteLine($"{xspot} : {yspot}  => {c.x} : {c.y}");

            return c;
        }


        double ConvertToCordinate(double location)
        {
            return location/view.Width *1000;
        }

        
    }
}
#endif
