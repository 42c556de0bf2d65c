using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Logging;

namespace TelbeRen.ValiFrame.Instruments
{
    /// <summary>
    /// An instrument controlled with SCPI messages over a raw socket, addressed by a VISA resource
    /// string "TCPIP0::host::port::SOCKET". Messages end with a line feed. While not connected,
    /// commands do nothing and queries answer "", 0 or an empty array.
    /// </summary>
    public abstract class VFVisaInstrument : IVFComponentClass
    {
        private static readonly Encoding s_Encoding = Encoding.Latin1;
        private readonly object m_IoLock = new object();
        private TcpClient m_Client;
        private Stream m_Reader;
        private ModelRevisions m_SupportedModelRevisions;

        protected VFParameter<string> m_model = new VFParameter<string>("");
        protected VFParameter<string> m_company = new VFParameter<string>("");
        protected string m_Options = "";
        protected bool m_Connected;

        protected VFVisaInstrument(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// While true, Connect does not touch the instrument and the driver runs offline.
        /// </summary>
        public VFParameter<bool> DoNotConnect { get; } = new VFParameter<bool>(false);

        public string Options => m_Options ?? "";

        public bool Connected => m_Connected;

        /// <summary>
        /// The model from the identity reply; "Unknown" until one has been read.
        /// </summary>
        public string Model { get; private set; } = "Unknown";

        /// <summary>
        /// The firmware revision from the identity reply; "Unknown" until one has been read.
        /// </summary>
        public string Revision { get; private set; } = "Unknown";

        /// <summary>
        /// The query that reads the instrument's next error after each command.
        /// </summary>
        public string ErrorQueryString { get; set; } = "SYST:ERR?";

        protected ILogger Log => VFLogger.Instance;

        public virtual void OnCreate()
        {
            Log.Internal(Name + " created.");
        }

        public void Connect(string address, TimeSpan timeOut, bool queryIdentity = true, bool performReset = false)
        {
            if (DoNotConnect)
                return;

            Disconnect();
            ConnectSpecific(address, timeOut, queryIdentity, performReset);
        }

        public void Disconnect()
        {
            lock (m_IoLock)
            {
                m_Connected = false;
                m_Reader?.Dispose();
                m_Client?.Dispose();
                m_Reader = null;
                m_Client = null;
            }
        }

        /// <summary>
        /// Opens the socket, reads the identity and warns when the model is not one the driver
        /// supports, then resets the instrument if asked to.
        /// </summary>
        protected virtual void ConnectSpecific(string address, TimeSpan timeOut, bool queryIdentity, bool performReset)
        {
            string[] parts = address.Split("::");
            if (parts.Length != 4 || !parts[0].StartsWith("TCPIP", StringComparison.OrdinalIgnoreCase) || !parts[3].Equals("SOCKET", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Not a VISA raw-socket resource TCPIP0::<host>::<port>::SOCKET: " + address);

            TcpClient client = new TcpClient { NoDelay = true };
            try
            {
                using (CancellationTokenSource timer = new CancellationTokenSource(timeOut))
                    client.ConnectAsync(parts[1], int.Parse(parts[2]), timer.Token).AsTask().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                client.Dispose();
                throw new VFInstrumentException(Name + ": cannot connect to " + address, ex);
            }
            client.ReceiveTimeout = client.SendTimeout = (int)timeOut.TotalMilliseconds;
            lock (m_IoLock)
            {
                m_Client = client;
                m_Reader = new BufferedStream(client.GetStream());
                m_Connected = true;
            }

            if (queryIdentity)
            {
                string[] identity = QueryString("*IDN?").Trim().Split(',');
                Model = identity.Length > 1 ? identity[1].Trim() : "Unknown";
                Revision = identity.Length > 3 ? identity[3].Trim() : "Unknown";
                if (m_SupportedModelRevisions != null && !m_SupportedModelRevisions.Models.Any(model => IsModel(ModelRevisions.ModelEnumToString(model))))
                    Log.Warning(Name + ": model " + Model + " is not among the models this driver supports.");
            }

            if (performReset)
                Reset();
        }

        public virtual void Reset()
        {
            SendCommand("*RST");
        }

        public virtual bool IsModel(string model)
        {
            return Model == model;
        }

        protected void SetSupportedModelRevisions(ModelRevisions modelRevisions)
        {
            m_SupportedModelRevisions = modelRevisions;
        }

        /// <summary>
        /// Reads errors until the instrument reports none, at most 100.
        /// </summary>
        public void ClearErrorQueue()
        {
            for (int i = 0; i < 100 && Connected; i++)
            {
                if (ErrorCode(QueryString(ErrorQueryString)) == 0)
                    return;
            }
        }

        /// <summary>
        /// Sends the command, then reads the instrument's error and throws it as a
        /// VFInstrumentException whose message quotes the reply, e.g. '25,"..."'.
        /// </summary>
        public void SendCommand(string command)
        {
            if (!Connected)
                return;

            lock (m_IoLock)
            {
                SendCommandWithoutErrorQuery(command);
                string error = QueryString(ErrorQueryString).Trim();
                if (ErrorCode(error) != 0)
                    throw new VFInstrumentException(Name + ": '" + command + "' failed with '" + error + "'");
            }
        }

        public void SendCommandWithoutErrorQuery(string command)
        {
            if (!Connected)
                return;

            Io(command, () =>
            {
                byte[] message = s_Encoding.GetBytes(command + "\n");
                m_Client.GetStream().Write(message, 0, message.Length);
                return true;
            });
        }

        /// <summary>
        /// Returns the reply as read, with its line feed; a definite-length block is returned as
        /// its bytes followed by the line feed.
        /// </summary>
        public string QueryString(string query)
        {
            if (!Connected)
                return "";

            return Io(query, () =>
            {
                SendCommandWithoutErrorQuery(query);
                byte[] reply = ReadReply(out bool isBlock);
                return s_Encoding.GetString(reply) + (isBlock ? "\n" : "");
            });
        }

        public double QueryDouble(string description, string query)
        {
            return Connected ? Parse(description, query, VFUtilities.ParseScpiDouble) : 0;
        }

        public int QueryInt(string description, string query)
        {
            return Connected ? Parse(description, query, reply => checked((int)VFUtilities.ParseScpiDouble(reply))) : 0;
        }

        public bool QueryBool(string description, string query)
        {
            return Connected && Parse(description, query, VFUtilities.ParseScpiBool);
        }

        public byte[] QueryUInt8Array(string description, string query)
        {
            return QueryBlock(description, query);
        }

        public sbyte[] QueryInt8Array(string description, string query)
        {
            return Array.ConvertAll(QueryBlock(description, query), b => unchecked((sbyte)b));
        }

        /// <summary>
        /// Reads a block of big-endian 16-bit values.
        /// </summary>
        public short[] QueryInt16Array(string description, string query)
        {
            byte[] block = QueryBlock(description, query);
            short[] values = new short[block.Length / 2];
            for (int i = 0; i < values.Length; i++)
                values[i] = (short)(block[2 * i] << 8 | block[2 * i + 1]);
            return values;
        }

        private T Parse<T>(string description, string query, Func<string, T> parse)
        {
            string reply = QueryString(query);
            try
            {
                return parse(reply);
            }
            catch (Exception ex)
            {
                throw new VFInstrumentException(Name + ": " + description + ": cannot read the reply '" + reply.Trim() + "' to '" + query + "'", ex);
            }
        }

        private byte[] QueryBlock(string description, string query)
        {
            if (!Connected)
                return new byte[0];

            return Io(query, () =>
            {
                SendCommandWithoutErrorQuery(query);
                byte[] reply = ReadReply(out bool isBlock);
                if (!isBlock)
                    throw new VFInstrumentException(Name + ": " + description + ": the reply to '" + query + "' is no definite-length block");
                return reply;
            });
        }

        private T Io<T>(string message, Func<T> exchange)
        {
            lock (m_IoLock)
            {
                try
                {
                    return exchange();
                }
                catch (IOException ex)
                {
                    throw new VFInstrumentException(Name + ": no exchange for '" + message + "'", ex);
                }
                catch (ObjectDisposedException ex)
                {
                    throw new VFInstrumentException(Name + ": no exchange for '" + message + "'", ex);
                }
            }
        }

        /// <summary>
        /// Reads one reply: a definite-length block "#&lt;n&gt;&lt;length&gt;&lt;bytes&gt;" up to its
        /// line feed, returned without framing; or text up to the first line feed outside double
        /// quotes, returned with it.
        /// </summary>
        private byte[] ReadReply(out bool isBlock)
        {
            int first = ReadByte();
            isBlock = first == '#';
            if (isBlock)
            {
                int digits = ReadByte() - '0';
                int length = int.Parse(s_Encoding.GetString(ReadBytes(digits)));
                byte[] payload = ReadBytes(length);
                while (ReadByte() != '\n')
                {
                }
                return payload;
            }

            MemoryStream line = new MemoryStream();
            bool quoted = false;
            for (int b = first; ; b = ReadByte())
            {
                line.WriteByte((byte)b);
                if (b == '"')
                    quoted = !quoted;
                else if (b == '\n' && !quoted)
                    return line.ToArray();
            }
        }

        private byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            m_Reader.ReadExactly(bytes, 0, count);
            return bytes;
        }

        private int ReadByte()
        {
            int b = m_Reader.ReadByte();
            if (b < 0)
                throw new IOException("The instrument closed the connection.");
            return b;
        }

        private static int ErrorCode(string errorReply)
        {
            return int.TryParse(errorReply.Split(',')[0].Trim(), out int code) ? code : 0;
        }
    }
}
