namespace Galsarel.App.LibPages.Service.Helpers
{
    /// <summary>
    /// Timer callback
    /// </summary>
    /// <param name="state"></param>
    public delegate void TimerCallback(object state);
}
