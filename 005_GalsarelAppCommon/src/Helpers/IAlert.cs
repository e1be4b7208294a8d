/*
 * Declares two text alerts, long and short, each taking only the message.
 */
namespace Galsarel.App.Common.Helpers {
  public interface IAlert {
    #region LongMessage

    void LongAlert(string message);

    #endregion

    #region ShortMessage

    void ShortAlert(string message);

    #endregion
  }
}
