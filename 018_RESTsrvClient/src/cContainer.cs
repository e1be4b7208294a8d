namespace RESTsrv.Client
{
    /// <summary>
    /// A container of the session data that the user manager keeps from a login.
    /// </summary>
    public class cContainer
    {
    }
}
