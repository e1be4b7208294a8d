/*
 * Gets the page for a view model type from the container's INavigator and readies it for a new
 * use. It sets the page type, replaces the page's event handlers with the ones given (disappearing
 * only when non-null), and clears Parent before returning the page.
 */
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Factory
{
    public class PageFactory
    {
        public static Page GetPage<TViewModel>(enPagesType pagesType, cPageMasterTypeContent.FunctionResultEventHandler result,
            cPageMasterTypeContent.ActRequestEventHandler request, cPageMasterTypeContent.PageAppearingEventHandler appearing,
            cPageMasterTypeContent.PageDisappearingEventHandler? disappearing = null) where TViewModel : class, IViewModel
       {
           var page = Bootstrapper.Instance.Container.Resolve<INavigator>().ViewFor<TViewModel>();
           page.lcPagesType = pagesType;
           // This must come before the += lines, or it would remove the handlers just added.
           page.ClearEventHandlers();
           if (disappearing is not null)
               page.PageDisappearing += disappearing;
           page.FunctionResult += result;
           page.ActRequest += request;
           page.PageAppearing += appearing;
           page.Parent = null;
           return page;
       }
    }
}
