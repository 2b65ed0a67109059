#if __ANDROID__
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform;
using Shared.Controls;

namespace Shared.Platforms.Android
{
    public class EditorRenderer : VisualElementRenderer<Microsoft.Maui.Controls.Editor>
    {
        public EditorRenderer(Context context) : base(context)
        {

            this.SetWillNotDraw(false);

        }
    }
}
#endif
