namespace RESTsrv.Client
{
    /// <summary>
    /// A plant's state in the session data that the user manager keeps from a login.
    /// </summary>
    public class cPlantState
    {
    }
}
