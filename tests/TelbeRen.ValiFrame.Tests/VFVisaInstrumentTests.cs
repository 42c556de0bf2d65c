/*
 * Exercises the shared behaviour of VFVisaInstrument through a minimal subclass connected to a
 * StandIn that answers from framework-answers.txt. The tests cover the identity read on connect,
 * settings written under one SCPI spelling and read under another, and keyed queries. They also
 * cover big-endian binary blocks, error reporting, and the empty or default answers given while
 * not connected. The last test checks that VFLogger.Instance writes each entry to its file and
 * raises its event.
 */
using System;
using System.IO;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using TelbeRen.ValiFrame.Logging;
using Xunit;

namespace TelbeRen.ValiFrame.Tests
{
    public class VFVisaInstrumentTests
    {
        /// <summary>
        /// Passes only a name on to VFVisaInstrument, so every behaviour under test comes from the
        /// base class.
        /// </summary>
        private class Instrument : VFVisaInstrument
        {
            public Instrument()
                : base("test instrument")
            {
            }
        }

        private static Instrument Connect(StandIn standIn)
        {
            Instrument instrument = new Instrument();
            instrument.Connect(standIn.Address, TimeSpan.FromSeconds(5));
            return instrument;
        }

        [Fact]
        public void ConnectReadsTheIdentityAndASettingReadsBackUnderItsOtherSpelling()
        {
            using (StandIn standIn = new StandIn("framework-answers.txt"))
            {
                Instrument instrument = Connect(standIn);
                // Model and Revision come from the identity reply read during Connect.
                Assert.Equal("MODEL1000", instrument.Model);
                Assert.Equal("01.02.03", instrument.Revision);

                new ScpiParameter<double>(instrument, ":CHANnel1:SCALe").Set(0.25);
                // Set sent the long form ":CHANnel1:SCALe" and this reads the short form, so
                // StandIn must treat both spellings as one setting.
                Assert.Equal(0.25, instrument.QueryDouble("Scale", ":CHAN1:SCAL?"));
                // QueryString returns the raw reply with its newline, which QueryDouble does not
                // keep once it has parsed the number.
                Assert.Equal("0.25\n", instrument.QueryString(":CHAN1:SCAL?"));
            }
        }

        [Fact]
        public void AQueryWithAKeyArgumentReadsTheValueSetForThatKey()
        {
            using (StandIn standIn = new StandIn("framework-answers.txt"))
            {
                Instrument instrument = Connect(standIn);
                // Two commands joined by a semicolon go out in one send, and each query below
                // picks its value by the channel key in the short spelling.
                instrument.SendCommand(":TRIGger:LEVel CHANnel1, 0.5;:TRIGger:LEVel CHANnel2, -0.2");
                Assert.Equal(0.5, instrument.QueryDouble("Level", ":TRIG:LEV? CHAN1"));
                Assert.Equal(-0.2, instrument.QueryDouble("Level", ":TRIG:LEV? CHAN2"));
            }
        }

        [Fact]
        public void ABlockOfBigEndianInt16IsReadAsValuesAndTheReplyAfterItStaysInStep()
        {
            using (StandIn standIn = new StandIn("framework-answers.txt"))
            {
                Instrument instrument = Connect(standIn);
                Assert.Equal(new short[] { 1, -2, -32768, 32767 }, instrument.QueryInt16Array("Data", ":WAVeform:DATa? 1,4"));
                // The same block read as bytes shows the big-endian order: 1 is 00 01, -2 is FF
                // FE, -32768 is 80 00 and 32767 is 7F FF, giving 0, 1, -1, -2, -128, 0, 127, -1.
                Assert.Equal(new sbyte[] { 0, 1, -1, -2, -128, 0, 127, -1 }, instrument.QueryInt8Array("Data", ":WAVeform:DATa? 1,4"));
                // Reading 1 here shows both block reads consumed their whole reply, leaving
                // nothing behind to be taken as the *OPC? answer.
                Assert.Equal(1, instrument.QueryInt("OPC", "*OPC?"));
                // A plain reply where a block is expected throws VFInstrumentException.
                Assert.Throws<VFInstrumentException>(() => instrument.QueryInt16Array("Data", "*OPC?"));
            }
        }

        [Fact]
        public void AnInstrumentErrorAfterACommandIsThrownWithTheErrorText()
        {
            using (StandIn standIn = new StandIn("framework-answers.txt"))
            {
                Instrument instrument = Connect(standIn);
                instrument.SendCommand(":RUN");
                // The -113 error read after :FOO is thrown with its quoted text in the message.
                VFInstrumentException error = Assert.Throws<VFInstrumentException>(() => instrument.SendCommand(":FOO"));
                Assert.Contains("'-113,\"Undefined header\"", error.Message);
                // A later command passes, so the earlier error is not reported a second time.
                instrument.SendCommand(":RUN");
                // IsAssignableFrom checks that VFInstrumentException derives from
                // ApplicationException.
                Assert.IsAssignableFrom<ApplicationException>(Assert.Throws<VFInstrumentException>(() => instrument.QueryDouble("Bad", ":BAD:COMMand?")));
            }
        }

        [Fact]
        public void WhileNotConnectedCommandsDoNothingAndQueriesAnswerEmptyOrZero()
        {
            using (StandIn standIn = new StandIn("framework-answers.txt"))
            {
                // Never connected: the commands below return without error, and the queries give
                // empty, zero, false or the given default.
                Instrument instrument = new Instrument();
                instrument.SendCommand(":RUN");
                instrument.SendCommandWithoutErrorQuery(":DIG");
                instrument.ClearErrorQueue();
                Assert.Equal("", instrument.QueryString("*IDN?"));
                Assert.Equal(0, instrument.QueryDouble("", ":ACQ:SRAT?"));
                Assert.Equal(0, instrument.QueryInt("", ":ACQ:POIN?"));
                Assert.False(instrument.QueryBool("", ":DISP?"));
                Assert.Empty(instrument.QueryUInt8Array("", ":DISP:DATA? PNG"));
                // AC is passed as the default because it differs from the enum's zero value DC, so
                // the check shows that the given default is returned and not default(T).
                Assert.Equal(CouplingEcho.AC, new ScpiParameter<CouplingEcho>(instrument, ":INP", CouplingEcho.AC).Get());
                Assert.Equal("offline", VisaInstrument.ScpiQuery.Create(instrument, ":ACQ:SRAT:TESTLIMITS", "offline").Invoke());
                Assert.Equal("Unknown", instrument.Revision);
                // Nothing reached StandIn, so no call below used the connection while offline.
                Assert.Equal("", standIn.Received);
            }
        }

        private enum CouplingEcho
        {
            DC,
            AC
        }

        [Fact]
        public void TheLoggerWritesEachEntryToItsFileAndRaisesItsEvent()
        {
            // A new folder named by a Guid keeps runs apart; it does not exist beforehand, so
            // reading the file below also shows that the logger created it.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "log.txt");
            VFLogEntry raised = null;
            // VFLogger.Instance is shared, so the handler keeps only the entry with this message.
            EventHandler<VFLogEntryEventArgs> handler = (sender, e) => { if (e.LogEntry.Message == "disk full") raised = e.LogEntry; };
            VFLogger.Instance.NewLogEntryInsert += handler;
            try
            {
                VFLogger.Instance.Filename = file;
                VFLogger.Instance.Warning("disk full");
                Assert.Equal(VFLogSeverityE.Warning, raised.Severity);
                // Fields in the file are separated by tabs, with the severity name before the
                // message.
                Assert.Contains("\tWarning\tdisk full", File.ReadAllText(file));
                Assert.True(VFLogSeverityE.Info < VFLogSeverityE.Warning && VFLogSeverityE.Warning < VFLogSeverityE.Critical);
                // DebugWarning and Progress both rank below Warning.
                Assert.True(VFLogSeverityE.DebugWarning < VFLogSeverityE.Warning && VFLogSeverityE.Progress < VFLogSeverityE.Warning);
            }
            finally
            {
                // Unsubscribed in finally, since the singleton would otherwise keep the handler
                // and its captured variable for later tests.
                VFLogger.Instance.NewLogEntryInsert -= handler;
            }
        }
    }
}
