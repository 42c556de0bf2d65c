// STAND-IN for the oscilloscope (a device): the server behind Program.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ScopeStandIn
{
    /// <summary>
    /// Answers SCPI text lines on a loopback port. A query is answered, in this order, from the
    /// answers file, from the settings it was sent, by the built-in answers (*OPC? 1, the error
    /// query 0,"No error"), or with 0. Commands get no reply.
    /// </summary>
    public class ScopeServer
    {
        private static readonly Encoding s_Encoding = Encoding.Latin1;
        private readonly Dictionary<string, List<string>> m_Answers = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, string> m_Settings = new Dictionary<string, string>();
        private readonly string m_AnswersDirectory;
        private readonly TextWriter m_Output;
        private TcpListener m_Listener;

        /// <param name="answersFile">Lines "&lt;query&gt; =&gt; &lt;answer&gt;"; several lines for one
        /// query are answered in turn, the last one repeating; "@&lt;file&gt;" answers with the file's
        /// bytes as a definite-length block. May be null.</param>
        /// <param name="output">Receives every message the stand-in is sent.</param>
        public ScopeServer(string answersFile, TextWriter output)
        {
            m_Output = output;
            m_AnswersDirectory = answersFile == null ? "" : Path.GetDirectoryName(Path.GetFullPath(answersFile));
            if (answersFile == null)
                return;

            foreach (string line in File.ReadAllLines(answersFile))
            {
                int arrow = line.IndexOf(" => ", StringComparison.Ordinal);
                if (line.TrimStart().StartsWith("#") || arrow < 0)
                    continue;
                ParsedPart query = ParsedPart.Parse(line.Substring(0, arrow).Trim());
                string key = query.Key(query.Arguments.Count);
                if (!m_Answers.TryGetValue(key, out List<string> answers))
                    m_Answers[key] = answers = new List<string>();
                answers.Add(line.Substring(arrow + 4).Trim());
            }
        }

        public int Port { get; private set; }

        public void Start(int port)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_Listener.Stop();
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_Listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is InvalidOperationException)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            using (StreamReader reader = new StreamReader(stream, s_Encoding))
            {
                try
                {
                    for (string message = reader.ReadLine(); message != null; message = reader.ReadLine())
                    {
                        lock (m_Output)
                            m_Output.WriteLine(message);
                        foreach (string part in SplitOutsideQuotes(message, ';'))
                        {
                            byte[] reply = Handle(ParsedPart.Parse(part));
                            if (reply != null)
                                stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        private byte[] Handle(ParsedPart part)
        {
            lock (m_Settings)
            {
                if (!part.IsQuery)
                {
                    // A setting is stored whole, and under each of its leading arguments for the
                    // queries that name them: ":TRIG:LEV CHAN1,0.5" answers ":TRIG:LEV? CHAN1".
                    for (int count = 0; count < part.Arguments.Count; count++)
                        m_Settings[part.Key(count)] = string.Join(",", part.Arguments.Skip(count));
                    return null;
                }

                string key = part.Key(part.Arguments.Count);
                string answer;
                if (m_Answers.TryGetValue(key, out List<string> answers))
                {
                    answer = answers[0];
                    if (answers.Count > 1)
                        answers.RemoveAt(0);
                    if (answer.StartsWith("@"))
                        return Block(File.ReadAllBytes(Path.Combine(m_AnswersDirectory, answer.Substring(1))));
                }
                else if (!m_Settings.TryGetValue(key, out answer))
                {
                    if (part.Header == "*OPC")
                        answer = "1";
                    else if (part.Header == "SYST:ERR")
                        answer = "0,\"No error\"";
                    else
                        answer = "0";
                }
                return s_Encoding.GetBytes(answer + "\n");
            }
        }

        private static byte[] Block(byte[] data)
        {
            string length = data.Length.ToString();
            byte[] header = s_Encoding.GetBytes("#" + length.Length + length);
            return header.Concat(data).Concat(new[] { (byte)'\n' }).ToArray();
        }

        internal static List<string> SplitOutsideQuotes(string text, char separator)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"')
                    quoted = !quoted;
                if (c == separator && !quoted)
                {
                    parts.Add(current.ToString().Trim());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            parts.Add(current.ToString().Trim());
            return parts.Where(p => p.Length > 0).ToList();
        }

        /// <summary>
        /// One command or query of a message, in a normal form: each mnemonic in its short form
        /// (CHANnel1 and CHAN1 give CHAN1), keyword arguments upper case (Channel1 gives CHAN1).
        /// </summary>
        private class ParsedPart
        {
            private static readonly Regex s_Keyword = new Regex("^[A-Za-z_][A-Za-z0-9_]*$");
            private static readonly Regex s_Suffix = new Regex("^(.*?)([0-9]*)$");

            public string Header;
            public bool IsQuery;
            public List<string> Arguments;

            public static ParsedPart Parse(string text)
            {
                int space = text.IndexOfAny(new[] { ' ', '\t' });
                string header = space < 0 ? text : text.Substring(0, space);
                string arguments = space < 0 ? "" : text.Substring(space + 1);
                ParsedPart part = new ParsedPart { IsQuery = header.EndsWith("?") };
                header = header.TrimEnd('?').TrimStart(':');
                part.Header = header.StartsWith("*")
                    ? header.ToUpperInvariant()
                    : string.Join(":", header.Split(':').Select(ShortForm));
                part.Arguments = SplitOutsideQuotes(arguments, ',').Select(NormalArgument).ToList();
                return part;
            }

            public string Key(int argumentCount)
            {
                return string.Join(",", new[] { Header }.Concat(Arguments.Take(argumentCount)));
            }

            private static string NormalArgument(string argument)
            {
                if (!s_Keyword.IsMatch(argument))
                    return argument;
                string keyword = argument.ToUpperInvariant();
                if (keyword == "POSITIVE" || keyword == "NEGATIVE")
                    return keyword.Substring(0, 3);
                Match m = s_Suffix.Match(keyword);
                return SourceName(m.Groups[1].Value, m.Groups[2].Value) ?? keyword;
            }

            /// <summary>
            /// The first four letters, or three when the fourth is a vowel, then the numeric
            /// suffix.
            /// </summary>
            private static string ShortForm(string mnemonic)
            {
                Match m = s_Suffix.Match(mnemonic.ToUpperInvariant());
                string letters = m.Groups[1].Value;
                string suffix = m.Groups[2].Value;
                if (letters.Length >= 4)
                    letters = letters.Substring(0, "AEIOU".IndexOf(letters[3]) >= 0 ? 3 : 4);
                return SourceName(letters, suffix) ?? letters + suffix;
            }

            /// <summary>
            /// CH1, CHANnel1 give CHAN1; FFT1, MATH1, FUNCtion1 give FUNC1; anything else null.
            /// </summary>
            private static string SourceName(string letters, string suffix)
            {
                if (suffix.Length > 0 && (letters == "CH" || letters.StartsWith("CHAN")))
                    return "CHAN" + suffix;
                if (suffix.Length > 0 && (letters == "FFT" || letters.StartsWith("MATH") || letters.StartsWith("FUNC")))
                    return "FUNC" + suffix;
                return null;
            }
        }
    }
}
