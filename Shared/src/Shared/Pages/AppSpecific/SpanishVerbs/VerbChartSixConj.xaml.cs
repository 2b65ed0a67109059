/*
 * A content view whose constructor only loads the layout declared in its paired XAML.
 */
using Microsoft.VisualBasic;

namespace Shared.Pages.AppSpecific.SpanishVerbs;

public partial class VerbChartSixConj : ContentView
{


    public VerbChartSixConj()
    {
        this.InitializeComponent();
    }


}
