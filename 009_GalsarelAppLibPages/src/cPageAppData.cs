using Galsarel.App.Common;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// The app data as the pages read it.
    /// </summary>
    public class cPageAppData
    {
        public cAppData Data { get; set; }
    }
}
