/*
 * Holds one session's sign-in credentials together with the user, devices, plant states and
 * containers the portal returned for them; every member is a settable property, so a caller can
 * fill it in stages: credentials first, then the answer.
 */
using System.Collections.Generic;
using RESTsrv.Client;

namespace Galsarel.App.Common
{
    /// <summary>
    /// The signed-in session: the credentials and what the portal answered for them.
    /// </summary>
    public class cPageAppDataConnection
    {
        public cPageAppDataConnection()
        {
        }

        public cPageAppDataConnection(string email, string password)
        {
            Email = email;
            Password = password;
        }

        /// <summary>
        /// Chains to the credential constructor first, so Email and Password are set before the
        /// portal's data.
        /// </summary>
        public cPageAppDataConnection(string email, string password, cUser user, List<cDeviceState> devices, List<cPlantState> plantsStates, List<cContainer> containers)
            : this(email, password)
        {
            User = user;
            Devices = devices;
            PlantsStates = plantsStates;
            Containers = containers;
        }

        public string Email { get; set; }
        public string Password { get; set; }
        public cUser User { get; set; }
        public List<cDeviceState> Devices { get; set; }
        public List<cPlantState> PlantsStates { get; set; }
        public List<cContainer> Containers { get; set; }
    }
}
