/*
 * Declares one asynchronous member that yields a boolean when its task completes.
 */
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;

namespace Galsarel.App.Common.Helpers {
  public interface ILocationService {
    Task<bool> CreatePlantsListLocState();
  }
}
