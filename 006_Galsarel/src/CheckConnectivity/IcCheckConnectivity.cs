namespace CheckConnectivity
{
    using System.Threading.Tasks;

    /// <summary>
    /// Platform connectivity check, implemented per platform.
    /// </summary>
    public interface IcCheckConnectivity
    {
        /// <summary>
        /// Checks the service connection.
        /// </summary>
        /// <returns><c>true</c>, if connection exist, <c>false</c> otherwise.</returns>
        Task<bool> CheckConnection();
    }
}
