using Microsoft.VisualBasic;
using zSpanVerbHelperShared;

namespace Shared.Pages.AppSpecific.SpanishVerbs;

public partial class VerbChartSixConj : ContentView
{


    public VerbChartSixConj()
    {
        this.InitializeComponent();
    }


}
