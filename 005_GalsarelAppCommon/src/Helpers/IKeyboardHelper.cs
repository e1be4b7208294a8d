/*
 * Declares a single parameterless call that hides the on-screen keyboard.
 */
namespace Galsarel.App.Common.Helpers {
  public interface IKeyboardHelper {
    void HideKeyboard();
  }
}
