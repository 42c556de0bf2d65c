using System;
using System.IO;
using ScopeStandIn;

namespace TelbeRen.ValiFrame.Tests
{
    /// <summary>
    /// The oscilloscope stand-in on a free loopback port, answering from a file under Data/.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly StringWriter m_Received = new StringWriter();
        private readonly ScopeServer m_Server;

        public StandIn(string answersFile)
        {
            m_Server = new ScopeServer(Path.Combine(AppContext.BaseDirectory, "Data", answersFile), m_Received);
            m_Server.Start(0);
        }

        public string Address => "TCPIP0::127.0.0.1::" + m_Server.Port + "::SOCKET";

        /// <summary>
        /// Every message received so far, one per line.
        /// </summary>
        public string Received
        {
            get
            {
                lock (m_Received)
                    return m_Received.ToString();
            }
        }

        public void Dispose()
        {
            m_Server.Stop();
        }
    }
}
