/*
 * Drives an oscilloscope's equalizer settings (CTLE and DFE), waveform-memory loading, disk
 * commands and vertical autoscaling. Each equalizer getter and setter compares Version with
 * MiniumVersionForMultiLaneEqualization. Older firmware gets a fixed ":SPR…" or
 * ":SPRocessing:DFEQualizer…" command. Newer firmware gets the header that GetLaneIdentifier
 * returns for the requested source, followed by an ":EQUalizer…" path. AutoScale saves which
 * channels, functions and CTLE are displayed and shows only the chosen source. It then alternates
 * SetScaleAndOffset with the histogram-based MeasureAmplitudeAndOffset until the amplitude
 * settles, applies the final scale and restores the saved display. SetScale, SetOffset, GetScale
 * and GetOffset send the CTLE source to the equalizer's vertical range and offset, differential
 * channels to their display scale and offset, and other sources to their plain scale and offset.
 */
using System;
using System.Linq;
using TelbeRen.ValiFrame.Base;
using System.Threading;

namespace TelbeRen.ValiFrame.Instruments
{
  public partial class VFAgDso : VFVisaInstrument, IVFRealTimeOscilloscope
  {
    /// <summary>
    /// Each member carries its display text in a Model attribute; unknown is 0, so a
    /// default-initialised SeriesE holds unknown.
    /// </summary>
    public enum SeriesE
    {
      [Model("unknown")]
      unknown = 0,

      [Model("Offline Scope")]
      OfflineFirmware,

      [Model("9000 Series")]
      _9000_Series,

      [Model("90000 Series")]
      _90000_Series,

      [Model("80000 Series")]
      _80000_Series,

      [Model("50000 Series")]
      _50000_Series,

      [Model("V Series")]
      _V_Series,

      [Model("Q90000 Series")]
      _Q90000_Series,

      [Model("X90000 Series")]
      _X90000_Series,

      [Model("Z Series")]
      _Z_Series,

      [Model("S Series")]
      _S_Series,
      
      [Model("UXR Junior")]
      _UXR_Junior_Series,
      
      [Model("UXR Senior")]
      _UXR_Senior_Series
    }

    /// <summary>
    /// Each member carries its revision text in a Revision attribute; the members have no explicit
    /// values, so they are numbered from 0 in declaration order.
    /// </summary>
    public enum RevisionE
    {
      [Revision("06.40.01001")]
      _6_40_01001,
      [Revision("06.40.01101")]
      _6_40_01101,
      [Revision("06.40.01201")]
      _6_40_01201,

      [Revision("06.50.01004")]
      _6_50_01004,
      [Revision("06.50.01104")]
      _6_50_01104,

      [Revision("06.55.00401")]
      _6_55_00401,
      [Revision("06.55.00702")]
      _6_55_00702,

      [Revision("10.10.04601")]
      _10_10_04601,
      [Revision("10.11.04711")]
      _10_11_04711,
      [Revision("10.11.05004")]
      _10_11_05004,
      [Revision("10.12.05302")]
      _10_12_05302,
      [Revision("10.20.00503")]
      _10_20_00503,
      [Revision("10.25.00702")]
      _10_25_00702
    }

    /// <summary>
    /// The version check picks the command tree on every call. On newer firmware the lane header
    /// comes first, so the command is the header, then ":EQUalizer:CTLE:P3 ", then the value
    /// formatted by ToScpiString.
    /// </summary>
    public void SetEqualCtlePole3(double pole3, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerCtle)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        SendCommand(":SPR:CTL:P3 " + pole3.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource) + ":EQUalizer:CTLE:P3 ";
        SendCommand(cmdHeader + pole3.ToScpiString());
      }
    }

    /// <summary>
    /// Same two-branch pattern as the pole setter, using the DCG keyword in both trees.
    /// </summary>
    public void SetEqualCtleDcGain(double dcGain, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerCtle)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        SendCommand(":SPR:CTL:DCG " + dcGain.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource) + ":EQUalizer:CTLE:DCG ";
        SendCommand(cmdHeader + dcGain.ToScpiString());
      }
    }

    /// <summary>
    /// Same two-branch pattern, using the ACG keyword in both trees.
    /// </summary>
    public void SetEqualCtleAcGain(double acGain, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerCtle)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        SendCommand(":SPR:CTL:ACG " + acGain.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource) + ":EQUalizer:CTLE:ACG ";
        SendCommand(cmdHeader + acGain.ToScpiString());
      }
    }

    public void SetEqualCtleDataRate(double dataRate, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerCtle)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // The older tree uses the keyword RAT, while the lane-based tree at the next branch uses
        // RATE.
        SendCommand(":SPR:CTL:RAT " + dataRate.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource) + ":EQUalizer:CTLE:RATE ";
        SendCommand(cmdHeader + dataRate.ToScpiString());
      }
    }

    /// <summary>
    /// The pole count is checked first; the lane is looked up only on firmware with lanes.
    /// </summary>
    public void SetEqualCtleNumberOfPoles(int nPoles, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerCtle)
    {
      // For example, nPoles 4 throws here, so nothing is sent, whatever the firmware version.
      if (nPoles != 2 && nPoles != 3)
      {
        throw new ArgumentException("Currently only 2 or 3 poles are supported!");
      }

      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // The count is appended to the literal POLE, so 3 sends ":SPR:CTL:NUMP POLE3".
        SendCommand(":SPR:CTL:NUMP POLE" + nPoles.ToString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource) + ":EQUalizer:CTLE:NUMP POLE";
        SendCommand(cmdHeader + nPoles.ToString());
      }
    }

    public void SetEqualCtleZero(double zero, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerCtle)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // The older tree calls this setting ZER, while the lane-based tree addresses it as Z1.
        SendCommand(":SPR:CTL:ZER " + zero.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource) + ":EQUalizer:CTLE:Z1 ";
        SendCommand(cmdHeader + zero.ToScpiString());
      }
    }

    /// <summary>
    /// Has no version check, so it always uses lane headers. Both headers are looked up before
    /// anything is sent.
    /// </summary>
    public void SetCtleCopyTo(EqualizerSourceE eqDes, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerCtle)
    {
      var copyInput = GetLaneIdentifier(eqSource);
      var copyOutput = GetLaneIdentifier(eqDes);
      // TrimStart removes every leading colon from the destination header, so it follows ":COPY "
      // as an argument and not as a rooted command path.
      SendCommand(copyInput + ":COPY " + copyOutput.TrimStart(':'));
    }

    public void SetCtleState(bool ctleState, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerCtle)
    {
      // Passes one flag for both the CTLE state and the equalization tap state.
      SetCtleState(ctleState, ctleState, eqSource);
    }

    public void SetCtleState(bool ctleState, bool equalizationTapState, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerCtle)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Older firmware only toggles the CTLE display; equalizationTapState is ignored on this
        // branch.
        SendCommand(":SPR:CTL:DISP " + ctleState.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:CTLE:STAT " + ctleState.ToScpiString());
        // The tap state is set after the CTLE state, through a separate call that uses the same
        // lane.
        SetEqualizationTapState(equalizationTapState, eqSource);
      }
    }

    public bool GetEqualCtleDisplay(EqualizerSourceE eqSource = EqualizerSourceE.EqualizerCtle)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // The first argument is descriptive text that goes along with the query; the command
        // itself is the second argument.
        return QueryBool("Get CTLE Display", ":SPR:CTL:DISP?");
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        return QueryBool("Get CTLE Display", cmdHeader + ":EQUalizer:CTLE:STATe? ");
      }
    }

    public bool GetDfeState(EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        return QueryBool("DFE State", ":SPRocessing:DFEQualizer:STATe?");
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        var cmd = cmdHeader + ":EQUalizer:DFE:STATe?";
        // The descriptive text includes the lane header, so messages from different lanes can be
        // told apart.
        return QueryBool("DFE State " + cmdHeader, cmd);
      }
    }

    public void SetDfeState(bool dfeState)
    {
      // Uses the same flag for both the DFE state and the tap state, with the defaults
      // EqualizeTail location and EqualizerDfe source.
      SetDfeState(dfeState, dfeState);
    }

    public void SetDfeState(bool dfeState, bool equalizationTapState, EqualizerLocationE equalizerLocation = EqualizerLocationE.EqualizeTail, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Older firmware only switches the DFE; the tap state and equalizer location are ignored
        // on this branch.
        SendCommand(":SPRocessing:DFEQualizer:STATe " + dfeState.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:STATe " + dfeState.ToScpiString());

        // On lane-based firmware three commands go out in order: DFE state, tap state, then
        // location, all for the same eqSource.
        SetEqualizationTapState(equalizationTapState, eqSource);
        SetEqualizerLocation(equalizerLocation, eqSource);
      }
    }

    public void SetDfeSource(DFEQualizerSourceE mode, int channel = 0, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      // Builds the source keyword from mode and channel. For example, Channel with 2 gives
      // "CHANnel2", and Diff with the default 0 gives "DIFF0". Any other mode gives "EQUalized",
      // and channel is ignored.
      var dfeQualizerSource = "";
      switch (mode)
      {
        case DFEQualizerSourceE.Channel: dfeQualizerSource = "CHANnel" + channel.ToString(); break;
        case DFEQualizerSourceE.Diff: dfeQualizerSource = "DIFF" + channel.ToString(); break;
        case DFEQualizerSourceE.CommonMode: dfeQualizerSource = "COMMonmode" + channel.ToString(); break;
        case DFEQualizerSourceE.Function: dfeQualizerSource = "FUNCtion" + channel.ToString(); break;
        case DFEQualizerSourceE.WMemory: dfeQualizerSource = "WMEMory" + channel.ToString(); break;
        default: dfeQualizerSource = "EQUalized"; break;
      }

      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        SendCommand(":SPRocessing:DFEQualizer:SOURce " + dfeQualizerSource);
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        // Here ":SOURce" sits directly under the lane header, not under ":EQUalizer:DFE" as the
        // other DFE settings do.
        SendCommand(cmdHeader + ":SOURce " + dfeQualizerSource);
      }
    }

    public string GetDfeSource(EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        return QueryString(":SPRocessing:DFEQualizer:SOURce?");
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        // Reads the source from the same place SetDfeSource writes it in each branch, and returns
        // the instrument's text as is.
        return QueryString(cmdHeader + ":SOURce?");
      }
    }

    public int GetDfeNTaps(EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // QueryInt turns the reply into the tap count.
        return QueryInt("Number of TAPs", ":SPRocessing:DFEQualizer:NTAPs?");
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        return QueryInt("Number of TAPs", cmdHeader + ":EQUalizer:DFE:NTAPs?");
      }
    }

    public void SetDfeNTaps(int nTaps, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        SendCommand(":SPRocessing:DFEQualizer:NTAPs " + nTaps.ToString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:NTAPs " + nTaps.ToScpiString());
      }
    }

    public void SetDfeTapValue(int tap, double value, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // The tap index and the value go out as one comma-separated argument. Tap 1 gives
        // ":SPRocessing:DFEQualizer:TAP 1," followed by the ToScpiString form of value.
        SendCommand(":SPRocessing:DFEQualizer:TAP " + tap.ToString() + "," + value.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP " + tap.ToString() + "," + value.ToScpiString());
      }
    }

    public double GetDfeTapValue(int tap, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // The tap index is the query's parameter, so each call reads exactly one tap.
        return QueryDouble("DFE taps", ":SPRocessing:DFEQualizer:TAP? " + tap.ToString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        return QueryDouble("DFE taps", cmdHeader + ":EQUalizer:DFE:TAP? " + tap.ToString());
      }
    }

    public void SetDfeEyeWidth(double eyeWidth, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Same two-branch pattern; the WIDTh keyword is the same in both trees.
        SendCommand(":SPRocessing:DFEQualizer:TAP:WIDTh " + eyeWidth.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP:WIDTh " + eyeWidth.ToScpiString());
      }
    }

    public void SetDfeMaxTapValue(double maxTapValue, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // The older tree uses MAX, while the lane-based tree uses MAXV.
        SendCommand(":SPRocessing:DFEQualizer:TAP:MAX " + maxTapValue.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP:MAXV " + maxTapValue.ToScpiString());
      }
    }

    public void SetDfeMinTapValue(double minTapValue, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // The older tree uses MIN, while the lane-based tree uses MINV.
        SendCommand(":SPRocessing:DFEQualizer:TAP:MIN " + minTapValue.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP:MINV " + minTapValue.ToScpiString());
      }
    }

    public void SetDfeNormalizeGain(double setting, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Same two-branch pattern, using the NORMalize keyword in both trees.
        SendCommand(":SPRocessing:DFEQualizer:TAP:NORMalize " + setting.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP:NORMalize " + setting.ToScpiString());
      }
    }

    public void SetDfeDelay(double delay, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Sets the tap delay that GetDfeDelay reads back through the same path.
        SendCommand(":SPRocessing:DFEQualizer:TAP:DELay " + delay.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP:DELay " + delay.ToScpiString());
      }
    }

    public double GetDfeDelay(EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Reads the delay as a double from the same path SetDfeDelay writes.
        return QueryDouble("DFE Delay", ":SPRocessing:DFEQualizer:TAP:DELay?");
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        return QueryDouble("DFE Delay", cmdHeader + ":EQUalizer:DFE:TAP:DELay?");
      }
    }

    public double GetDfeGain(EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Reads the gain that SetDfeGain writes, from the same path in each branch.
        return QueryDouble("DFE gain", ":SPRocessing:DFEQualizer:TAP:GAIN?");
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        return QueryDouble("DFE gain", cmdHeader + ":EQUalizer:DFE:TAP:GAIN?");
      }
    }

    public void SetDfeGain(double gain, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        SendCommand(":SPRocessing:DFEQualizer:TAP:GAIN " + gain.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP:GAIN " + gain.ToScpiString());
      }
    }

    public void SetDfeUpperTarget(double uTarget, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // The upper and lower targets are set separately, each with its own UTARget or LTARget
        // keyword.
        SendCommand(":SPRocessing:DFEQualizer:TAP:UTARget " + uTarget.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP:UTARget " + uTarget.ToScpiString());
      }
    }

    public double GetDfeUpperTarget(EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Reads back the value SetDfeUpperTarget writes.
        return QueryDouble("DFE Upper Target", ":SPRocessing:DFEQualizer:TAP:UTARget?");
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        return QueryDouble("DFE Upper Target", cmdHeader + ":EQUalizer:DFE:TAP:UTARget? ");
      }
    }

    public void SetDfeLowerTarget(double lTarget, EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Counterpart of SetDfeUpperTarget using LTARget.
        SendCommand(":SPRocessing:DFEQualizer:TAP:LTARget " + lTarget.ToScpiString());
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP:LTARget " + lTarget.ToScpiString());
      }
    }

    public double GetDfeLowerTarget(EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Reads back the value SetDfeLowerTarget writes.
        return QueryDouble("DFE Lower Target", ":SPRocessing:DFEQualizer:TAP:LTARget?");
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        return QueryDouble("DFE Lower Target", cmdHeader + ":EQUalizer:DFE:TAP:LTARget? ");
      }
    }

    public void SetDfeAutomatic(EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Sent without an argument, so the instrument runs its automatic tap setup.
        SendCommand(":SPRocessing:DFEQualizer:TAP:AUTomatic");
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP:AUTomatic");
      }
    }

    public void SetDfeAutoDelay(EqualizerSourceE eqSource = EqualizerSourceE.EqualizerDfe)
    {
      if (Version < MiniumVersionForMultiLaneEqualization)
      {
        // Argument-free command that starts automatic delay setup, separate from the automatic tap
        // setup above.
        SendCommand(":SPRocessing:DFEQualizer:TAP:DELay:AUTomatic");
      }
      else
      {
        var cmdHeader = GetLaneIdentifier(eqSource);
        SendCommand(cmdHeader + ":EQUalizer:DFE:TAP:DELay:AUTomatic");
      }
    }

    public void LoadWaveFormFile(string path, int waveformMemory)
    {
      // Does nothing when not connected, so no exception is raised for a missing connection.
      if (!Connected)
        return;
      // A null path becomes empty, and each embedded double quote is doubled so the path stays one
      // quoted argument. For example, memory 2 with path a"b sends ":WMEMory2:LOAD "a""b"".
      SendCommand(":WMEMory" + waveformMemory.ToString() + ":LOAD \"" + (path ?? "").Replace("\"", "\"\"") + "\"");
    }

    public void SetWaveFormDisplayState(bool state, int waveformMemory)
    {
      if (!Connected)
        return;
      // The flag is sent as 1 or 0 for the given waveform memory number.
      SendCommand(":WMEMory" + waveformMemory.ToString() + ":DISPlay " + (state ? "1" : "0"));
    }

    static readonly double m_InvalidValue = 9.99999e+37;

    public void AutoScale(ScopeSourceE source, double expectedSwing, bool includeHardwareChannels, double expectedOffset = 0, double desiredHeight = 0.9)
    {
      if (!Connected)
        return;

      // Queried once; the answer decides whether the CTLE display is saved, switched and restored
      // below.
      bool equalizationOptionInstalled = IsEqualizationOptionInstalled();
      // Captured before any recursive calls and used for the save and restore loops.
      int savedNumberOfChannels = m_NumberOfChannels;

      // For a differential source, the source is first switched to single-ended. The two physical
      // channels of its pair are then autoscaled with includeHardwareChannels false, so the
      // recursion goes only one level deep. After that the source is switched back to
      // differential.
      if (includeHardwareChannels)
      {
        GetChannel(source).SetDifferential(false);

        // Pairing rules: on a 2-channel scope, Channel1 or Channel2 pairs 1 with 2. Otherwise
        // Channel1 or Channel3 pairs 1 with 3, and every other source falls to the last branch,
        // which scales 2 and 4. For example, Channel4 on a 4-channel scope autoscales Channel2 and
        // Channel4.
        if (m_NumberOfChannels == 2 && (source == ScopeSourceE.Channel1 || source == ScopeSourceE.Channel2))
        {
          AutoScale(ScopeSourceE.Channel1, expectedSwing, false, expectedOffset, desiredHeight);
          AutoScale(ScopeSourceE.Channel2, expectedSwing, false, expectedOffset, desiredHeight);
        }
        else if (source == ScopeSourceE.Channel1 || source == ScopeSourceE.Channel3)
        {
          AutoScale(ScopeSourceE.Channel1, expectedSwing, false, expectedOffset, desiredHeight);
          AutoScale(ScopeSourceE.Channel3, expectedSwing, false, expectedOffset, desiredHeight);
        }
        else
        {
          AutoScale(ScopeSourceE.Channel2, expectedSwing, false, expectedOffset, desiredHeight);
          AutoScale(ScopeSourceE.Channel4, expectedSwing, false, expectedOffset, desiredHeight);
        }

        GetChannel(source).SetDifferential(true);
        // The differential signal is expected to span twice the single-ended swing; for example,
        // 0.4 becomes 0.8.
        expectedSwing *= 2;
      }

      try
      {
        // Get current display state of channels and functions
        bool[] displaySettings = new bool[9];
        for (int i = 0; i < savedNumberOfChannels; ++i)
        {
          displaySettings[i] = GetChannel(i + 1).GetDisplay();
        }
        for (int i = 0; i < 4; ++i)
        {
          displaySettings[i + 4] = GetFunction(i + 1).GetDisplay();
        }
        if (equalizationOptionInstalled)
        {
          displaySettings[8] = GetEqualCtleDisplay();
        }

        // Select source
        GetChannel(ScopeSourceE.Channel1).SetDisplay(source == ScopeSourceE.Channel1);
        GetChannel(ScopeSourceE.Channel2).SetDisplay(source == ScopeSourceE.Channel2);
        if (savedNumberOfChannels > 2)
        {
          GetChannel(ScopeSourceE.Channel3).SetDisplay(source == ScopeSourceE.Channel3);
        }
        if (savedNumberOfChannels > 3)
        {
          GetChannel(ScopeSourceE.Channel4).SetDisplay(source == ScopeSourceE.Channel4);
        }
        GetFunction(ScopeSourceE.Function1).SetDisplay(source == ScopeSourceE.Function1);
        GetFunction(ScopeSourceE.Function2).SetDisplay(source == ScopeSourceE.Function2);
        GetFunction(ScopeSourceE.Function3).SetDisplay(source == ScopeSourceE.Function3);
        GetFunction(ScopeSourceE.Function4).SetDisplay(source == ScopeSourceE.Function4);
        if (equalizationOptionInstalled)
        {
          // The single-flag SetCtleState also sets the tap state, so both follow whether the
          // source is CtleEqualizer.
          SetCtleState(source == ScopeSourceE.CtleEqualizer);
        }

        // Autoscale
        // Prepare initial guess
        double minimumVScale = 1;    // [V]
        // The check relies on Channel1 to Channel4 being contiguous in ScopeSourceE. Only hardware
        // channels query the probe amplifier, and InfiniiMode3A raises the value to 1.5.
        if (source >= ScopeSourceE.Channel1 && source <= ScopeSourceE.Channel4 && GetChannel(source).GetProbeAmplifierType() == VFDsoProbeAmplifierE.InfiniiMode3A)
        {
          minimumVScale = 1.5;
        }

        // Set up autoscale parameters
        double guessedScale = expectedSwing;
        double guessedOffset = expectedOffset;
        bool algorithmUseMinimumVoltScaleFlag = true;
        double measuredAmplitude = 0;
        double measuredOffset = 0;
        const int _minimumLoopsForGoodAutoscaleMeasurement = 2;
        const int _minimumLoopsForPooredAutoscaleMeasurement = 4;
        int _algorithmLoops = _minimumLoopsForGoodAutoscaleMeasurement;
        // A large offset compared with the swing needs more passes before stopping. For example,
        // swing 0.1 with offset 2 gives 2 > 1, so at least 4 loops are run.
        if (Math.Abs(expectedOffset) > 10 * Math.Abs(expectedSwing))
        {
          _algorithmLoops = _minimumLoopsForPooredAutoscaleMeasurement;
        }

        // Run search
        for (int iteration = 0; iteration < 10; iteration++)
        {
          // Kept so the stop test can compare this pass's amplitude with the previous one.
          double previousMeasuredAmplitude = measuredAmplitude;

          // Set scale and offset, compensate device errors
          SetScaleAndOffset(source, guessedScale, guessedOffset);

          // Measure vertically
          bool measurementValid = MeasureAmplitudeAndOffset(source, true, out measuredAmplitude, out measuredOffset);

          // Set minimum scale
          if (!measurementValid && algorithmUseMinimumVoltScaleFlag)
          {
            guessedScale = minimumVScale;
            guessedOffset = 0;                                            // Better to measure the signal peaks than missing them with an offset
          }
          algorithmUseMinimumVoltScaleFlag = false;

          // Calculate guessed scale, compensating for letterbox effect
          if (measuredAmplitude <= 0)
          {
            guessedScale *= 2;
          }
          else if (measuredAmplitude <= 0.5 * guessedScale)
          {
            guessedScale = measuredAmplitude * 4 / NumberOfVerticalDivisions;
          }
          else
          {
            guessedScale = measuredAmplitude * 2 / NumberOfVerticalDivisions;
          }
          // Clamps the scale between 0.01 V/div and minimumVScale, so 0.004 becomes 0.01 and 2.0
          // becomes 1 (or 1.5 for InfiniiMode3A).
          guessedScale = Math.Max(Math.Min(guessedScale, minimumVScale), 0.01);
          guessedOffset = measuredOffset;

          // If amplitude is small, autoscale again
          if (iteration + 1 >= _algorithmLoops && measurementValid)
          {
            if (measuredAmplitude >= 0.75 * previousMeasuredAmplitude)
            {
              // We are either stable or oscillating (when measuring a clock with amplitude slightly above
              // 8 divisions) between two scalings. If we are stable we end the loop. If we are oscillating
              // we don't care too much about the exact scaling since we are happy that the signal
              // is within +/- 0.5 divs. Something is better than nothing.
              break;
            }
          }
        }

        // Set final vertical scale
        guessedScale = measuredAmplitude / NumberOfVerticalDivisions / desiredHeight;
        guessedOffset = measuredOffset;
        guessedScale = Math.Max(Math.Min(guessedScale, minimumVScale), 0.01);

        // Clear display
        ClearDisplay();

        // Set final scaling
        SetScaleAndOffset(source, guessedScale, guessedOffset);

        // Reset display
        SetHistogramDisplay(false);
        for (int i = 0; i < savedNumberOfChannels; ++i)
        {
          GetChannel(i + 1).SetDisplay(displaySettings[i]);
        }
        for (int i = 0; i < 4; ++i)
        {
          GetFunction(i + 1).SetDisplay(displaySettings[i + 4]);
        }
        if (equalizationOptionInstalled)
        {
          // Restores the saved CTLE display, and with it the tap state, through the single-flag
          // overload.
          SetCtleState(displaySettings[8]);
        }

        // Takes one acquisition at the final settings.
        AcquireOnce();
      }
      catch (Exception ex)
      {
        Log.Internal(ex);
        throw new VFInstrumentException("Auto-scaling failed; probably the signal connection is wrong or the signal amplitude is too low", ex);
      }
    }


    /// <summary>
    /// Stacks two waveforms on screen. Each one is scaled so that its amplitude plus margin spans 4
    /// divisions, and its offset is shifted by half its amplitude in opposite directions.
    /// </summary>
    public void AutoScaleTwoWaveforms(ScopeSourceE sourceA, ScopeSourceE sourceB, double margin = 0.05)
    {
      ScopeSourceE[] sources = new ScopeSourceE[2] { sourceA, sourceB };

      for (int i = 0; i < 2; i++)
      {
        // Select source
        DisplaySource(sources[i], true);
        // (i + 1) % 2 selects the other source, so only the one being measured is shown.
        DisplaySource(sources[(i + 1) % 2], false);

        // Measure peak-to-peak
        double measuredAmplitude;
        double measuredOffset;
        // Measures without a new acquisition, using whatever hits are already on screen.
        MeasureAmplitudeAndOffset(sources[i], false, out measuredAmplitude, out measuredOffset);

        // Upper waveform is aligned downwards while lower waveform is aligned upwards
        SetScale(sources[i], (1 + margin) * measuredAmplitude / 4);
        double guessedOffset;
        if (i == 0)
        {
          // With measured offset 0.2 V and amplitude 0.8 V, the first source gets offset −0.2 and
          // the second 0.6.
          guessedOffset = measuredOffset - measuredAmplitude / 2;
        }
        else
        {
          guessedOffset = measuredOffset + measuredAmplitude / 2;
        }
        SetOffset(sources[i], guessedOffset);
      }

      // The histogram used for measuring is switched off once both waveforms are placed.
      SetHistogramDisplay(false);

      // sourceB is still displayed from the second pass, so showing sourceA again leaves both on
      // screen.
      DisplaySource(sourceA, true);
    }

    /// <summary>
    /// Measures a source's vertical extent from a histogram and reports whether the signal stayed
    /// clear of the screen edges. It returns false, with zeros, when no hits appear after 5
    /// attempts.
    /// </summary>
    protected bool MeasureAmplitudeAndOffset(ScopeSourceE source, bool reAcquire, out double measuredAmplitude, out double measuredOffset)
    {
      const double analysisWidth = 5; // [horizontal divisions]
      const double analysisHeight = 5; // [vertical divisions]
      const double saturationFactor = 3.9;    // Saturation factor [vertical divisions]
      double guessedPosition = GetTimeBasePosition();    // [s]
      double guessedScale = GetTimeBaseScale();    // [s/horizontal division]
      double guessedOffset = GetOffset(source);    // [V]
      double guessedVoltScale = GetScale(source); // [V/vertical division]

      // The histogram window is ±5 divisions around the current offset, upper value first. For
      // example, offset 0 at 0.1 V/div gives +0.5 to −0.5 V. Horizontally it is ±5 divisions
      // around the timebase position.
      SetHistogramVerticalLimits(guessedOffset + guessedVoltScale * analysisHeight, guessedOffset - guessedVoltScale * analysisHeight);
      SetHistogramHorizontalLimits(guessedPosition - analysisWidth * guessedScale, guessedPosition + analysisWidth * guessedScale);
      SetHistogramAxis(HistogramAxisE.VerticalMode);

      SetHistogramDisplay(true);

      // Measure vertically
      int attempts = 0;
      // Tries up to 5 times for a non-empty histogram. Without reAcquire, each attempt rereads the
      // same hits with no delay.
      while (true)
      {
        ++attempts;
        if (reAcquire)
        {
          // Stopping, then clearing and waiting, means the histogram counts only hits from the
          // single acquisition that follows.
          StopAcquiring();
          // Clear screen and wait a while, in this way
          // hits are accumulated from a blank screen
          ClearDisplay();
          Thread.Sleep(400);

          // Accumulate new hits
          AcquireOnce();
          Thread.Sleep(500);
        }

        if (GetHistogramHits() > 0)
        {
          break;
        }
        else if (attempts >= 5)
        {
          measuredAmplitude = 0;
          measuredOffset = 0;
          return false;
        }
      }

      double minimum = GetHistogramMin();
      double maximum = GetHistogramMax();

      // Validate measurement
      measuredAmplitude = maximum - minimum;
      // For example, minimum −0.3 and maximum 0.5 give amplitude 0.8 and offset 0.1. These values
      // are returned even when the result is false.
      measuredOffset = (maximum + minimum) / 2;
      // A signal past 3.9 divisions from the offset counts as clipped. At offset 0 and 0.1 V/div,
      // values below −0.39 or above 0.39 make the result false.
      bool clipsOnLowerScreenEdge = minimum < guessedOffset - saturationFactor * guessedVoltScale;
      bool clipsOnUpperScreenEdge = maximum > guessedOffset + saturationFactor * guessedVoltScale;
      if (clipsOnUpperScreenEdge | clipsOnLowerScreenEdge)
      {
        return false;
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Sets scale and offset and checks them by reading back. On a mismatch or exception it doubles
    /// the scale, capped at the coarse value, for up to 10 tries. After the tenth failure it
    /// returns without raising an error.
    /// </summary>
    protected void SetScaleAndOffset(ScopeSourceE source, double voltsPerDiv, double offset)
    {
      try
      {
        // The coarse scale is 0.5 on UXR Senior and 1.0 otherwise, or 1.5 for an InfiniiMode3A
        // probe on a hardware channel.
        double coarseScale = IsUxrSenior ? 0.5 : 1.0;
        if (source >= ScopeSourceE.Channel1 && source <= ScopeSourceE.Channel4 && GetChannel(source).GetProbeAmplifierType() == VFDsoProbeAmplifierE.InfiniiMode3A)
        {
          coarseScale = 1.5;
        }

        // First check if scale and offset internally are within tolerance, at most 10 iterations
        for (int i = 0; i < 10; i++)
        {
          try
          {
            // The offset is applied while the coarse scale is set, and only then is the target
            // scale applied.
            SetScale(source, coarseScale);
            SetOffset(source, offset);
            SetScale(source, voltsPerDiv);
            double newOffset = GetOffset(source);
            double newScale = GetScale(source);
            bool ok = true;
            // Relative tolerances: 10 % when the target is at least 25 mV/div, otherwise 25 %. The
            // same split applies to the offset by its absolute value. For example, a target of
            // 0.05 that reads back 0.052 is off by 4 % and passes.
            double scaleTolerance = 0.25;
            if (voltsPerDiv >= 0.025) scaleTolerance = 0.1;
            double offsetTolerance = 0.25;
            if (Math.Abs(offset) >= 0.025) offsetTolerance = 0.1;
            if (Math.Abs((newScale - voltsPerDiv) / voltsPerDiv) > scaleTolerance)
            {
              ok = false;
            }
            // The offset is compared only when it exceeds a quarter division, which also keeps the
            // division by offset away from zero. For example, 0.01 V at 0.05 V/div is not checked.
            if (Math.Abs(offset) > voltsPerDiv / 4 && Math.Abs((newOffset - offset) / offset) > offsetTolerance)
            {
              // If applied offset is big, check also offset; otherwise use default allowed offset deviation
              ok = false;
            }
            if (ok)
            {
              // Within tolerance, we can return
              return;
            }
          }
          catch (Exception)
          {
            // Let us see if this helps the next iteration
          }
          // Increase scale to see if the setting works a few times
          voltsPerDiv = Math.Min(voltsPerDiv * 2, coarseScale);
          SetScale(source, voltsPerDiv);
        }
      }
      catch (Exception ex)
      {
        // Catches failures outside the inner try, such as the probe query or the SetScale after a
        // failed try. The message reports voltsPerDiv as it stands, possibly already doubled.
        throw new Exception("Cannot set channel to scale=" + voltsPerDiv.ToString() + "V and offset=" + offset.ToString() + "V", ex);
      }
    }

    protected void SetScale(ScopeSourceE scopeSource, double scale)
    {
      if (scopeSource == ScopeSourceE.CtleEqualizer)
      {
        // The CTLE equalizer takes a full-screen range, so V/div is multiplied by
        // NumberOfVerticalDivisions.
        SetEqualCtleVerticalRange(scale * NumberOfVerticalDivisions);
      }
      else
      {
        var myChannel = GetSource(scopeSource);
        // Differential channels are scaled through their display scale; other sources use their
        // plain scale.
        if (myChannel.GetDifferential())
        {
          myChannel.SetDisplayScale(scale);
        }
        else
        {
          myChannel.SetScale(scale);
        }
      }
    }

    protected void SetOffset(ScopeSourceE scopeSource, double offset)
    {
      if (scopeSource == ScopeSourceE.CtleEqualizer)
      {
        // The CTLE source takes its offset through the equalizer vertical offset.
        SetEqualCtleVerticalOffset(offset);
      }
      else
      {
        var myChannel = GetSource(scopeSource);
        // Mirrors SetScale: differential sources use the display offset.
        if (myChannel.GetDifferential())
        {
          myChannel.SetDisplayOffset(offset);
        }
        else
        {
          myChannel.SetOffset(offset);
        }
      }
    }

    protected double GetScale(ScopeSourceE scopeSource)
    {
      if (scopeSource == ScopeSourceE.CtleEqualizer)
      {
        // Inverse of SetScale for CTLE: the full range divided by the number of divisions gives
        // V/div.
        return GetEqualCtleVerticalRange() / NumberOfVerticalDivisions;
      }
      var myChannel = GetSource(scopeSource);
      if (myChannel.GetDifferential())
      {
        return myChannel.GetDisplayScale();
      }
      return myChannel.GetScale();
    }

    public double GetOffset(ScopeSourceE scopeSource)
    {
      // Reads back through the same paths SetOffset writes, so the round trip compares like with
      // like.
      if (scopeSource == ScopeSourceE.CtleEqualizer)
      {
        return GetEqualCtleVerticalOffset();
      }
      var myChannel = GetSource(scopeSource);
      if (myChannel.GetDifferential())
      {
        return myChannel.GetDisplayOffset();
      }
      return myChannel.GetOffset();
    }

    public void SetHorizontalScale(double scale)
    {
      // Applies the scale to each view that is shown: the main timebase, the real-time eye, both,
      // or neither.
      if (QueryBool("Display main waveform", ":DISP:MAIN?"))
      {
        SetTimeBaseScale(scale);
      }

      if (QueryBool("Display real-time eye", ":MTES:FOLD?"))
      {
        SetMaskEyeHorizontalScaleInternal(scale);
      }
    }


    internal void CreateDirectory(string dirName)
    {
      // The same quoting rule as LoadWaveFormFile: null becomes empty and embedded quotes are
      // doubled.
      SendCommand(string.Format(":DISK:MDIRectory \"{0}\"", (dirName ?? "").Replace("\"", "\"\"")));
    }

    internal void DeleteFile(string fileName)
    {
      SendCommand(string.Format(":DISK:DELete \"{0}\"", (fileName ?? "").Replace("\"", "\"\"")));
    }

    internal string ListDirectory(string dirName)
    {
      // Returns the instrument's reply as is; no parsing is done here.
      return QueryString(string.Format(":DISK:DIRectory? \"{0}\"", (dirName ?? "").Replace("\"", "\"\"")));
    }

    public void SaveScreen(string fileName)
    {
      // Sends the image save command with the file name quoted the same way as the other disk
      // commands.
      SendCommand(string.Format(":DISK:SAVE:IMAGE \"{0}\"", (fileName ?? "").Replace("\"", "\"\"")));
    }

    /// <summary>
    /// A single readonly object shared by every VFAgDso instance, since it is static.
    /// </summary>
    public static readonly object m_ConnectLocker = new object();
  }
}
