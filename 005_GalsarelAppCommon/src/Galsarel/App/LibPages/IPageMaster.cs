/*
 * Declares the single page member SetlblOpe, which takes a key string and a message.
 */
using Xamarin.Forms;
using CarouselView.FormsPlugin.Abstractions;

using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Helpers;
using Newtonsoft.Json;
using Galsarel.App.Common;

namespace Galsarel.App.LibPages
{
  public interface IPageMaster
  {
    void SetlblOpe(string KeyString, string Message);
  }
}
