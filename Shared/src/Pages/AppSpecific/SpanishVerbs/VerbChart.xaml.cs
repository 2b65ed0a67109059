namespace Shared.Pages.AppSpecific.SpanishVerbs;

public partial class VerbChart : ContentPage
{
    public VerbChart(string verb, VerbChartMode verbChartMode)
	{
		InitializeComponent();

        NavigationPage.SetHasNavigationBar(this, false); // Para ocultar la barra de navegación

        // The view model receives this page's own navigation stack along with the verb.
        BindingContext = new VerbChartViewModel(Navigation, verb, verbChartMode); // Instancia del ViewModel 
    }
}
