using System;

namespace Galsarel.App.LibPages.Service
{
    /// <summary>
    /// Watches one gateway's connections: when neither the local nor the MQTT connection is up
    /// for Delay after a start, it reports connection problems; a connection coming up clears them.
    /// </summary>
    public class ConnectionTimer
    {
        public const int Delay = 15000;

        private Helpers.Timer _timer;

        public ConnectionTimer(int gatewayId)
        {
            GatewayId = gatewayId;
        }

        public int GatewayId { get; }

        public bool AreConnectionProblems { get; private set; }

        public event EventHandler ConnectionProblems;

        public event EventHandler NoConnectionProblems;

        /// <summary>
        /// (Re)starts the wait; isConnected is asked when it ends.
        /// </summary>
        public void Start(Func<bool> isConnected)
        {
            Stop();
            _timer = new Helpers.Timer(state =>
            {
                if (!isConnected())
                {
                    AreConnectionProblems = true;
                    ConnectionProblems?.Invoke(this, EventArgs.Empty);
                }
            }, null, Delay);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        /// <summary>
        /// A connection is up: the wait ends and the problems are cleared, also those a page
        /// shows for a gateway that had no state yet.
        /// </summary>
        public void Connected()
        {
            Stop();
            AreConnectionProblems = false;
            NoConnectionProblems?.Invoke(this, EventArgs.Empty);
        }
    }
}
