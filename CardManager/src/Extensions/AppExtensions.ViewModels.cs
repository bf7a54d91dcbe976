using System.Threading.Tasks;
using CardManager.Models;
using Xamarin.Forms;
using Xamarin.Forms.CommonCore;

namespace CardManager.Extensions
{
    public static partial class AppExtensions
    {
        /// <summary>
        /// Hands the arguments to TVM's SetArgs, then shows TPage: through Shell when a route is given
        /// (e.g. "//ActiveCards") or a route prefix (e.g. "//CardsPage/" + the page's name), else as
        /// PopToOrCreateAsync&lt;TPage&gt; does.
        /// </summary>
        public static async Task PopToOrCreateAsync<TPage, TVM>(DefaultArgs args, string routePrefix = null, string route = null, bool useAnimation = true)
            where TPage : Page, new() where TVM : CoreViewModel, new()
        {
            CoreDependencyService.GetViewModel<TVM>().SetArgs(args);

            if (Shell.Current != null && (route ?? routePrefix) != null)
                await Shell.Current.GoToAsync(route ?? routePrefix + typeof(TPage).Name, useAnimation);
            else
                await PopToOrCreateAsync<TPage>(useAnimation);
        }

        static partial void SetPageArgs(Page page, object parameter)
        {
            if (parameter is DefaultArgs args && page.BindingContext is CoreViewModel viewModel)
                viewModel.SetArgs(args);
        }
    }
}
