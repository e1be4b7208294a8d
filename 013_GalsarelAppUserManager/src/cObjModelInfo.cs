namespace Galsarel.App.UserManager
{
    /// <summary>
    /// A device's model as its model id names it.
    /// </summary>
    public static class cObjModelInfo
    {
        public static string GetModelFromDevId(string devModelId)
        {
            return devModelId;
        }
    }
}
