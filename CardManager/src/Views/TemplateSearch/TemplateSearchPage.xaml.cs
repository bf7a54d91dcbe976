/*
 * Code-behind that ties the template search page to its view model type through the generic base
 * class.
 */
using CardManager.ViewModels;
using Xamarin.Forms.CommonCore;

namespace CardManager.Views.TemplateSearch
{
    public partial class TemplateSearchPage : CoreAbsoluteLayoutPage<TemplateSearchViewModel>
    {
        public TemplateSearchPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
