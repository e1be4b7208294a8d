/*
 * Declares a text height measurement for a width and font size; both flags default to false.
 */
namespace Galsarel.App.Common.Helpers {
  public interface ILabelAutoHeight {
    double GetHeight(string text, double width, int fontSize, bool hasExtraTopMargin = false,
        bool usedInConfirmationView = false);
  }
}
