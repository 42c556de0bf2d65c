using System;
using System.Globalization;
using System.Collections;
using System.Linq;
using System.Text;
using System.Threading;
using TelbeRen.ValiFrame.Base;

namespace TelbeRen.ValiFrame.Instruments
{
	public partial class VFAgDso : VFVisaInstrument, 
		IVFRealTimeOscilloscope, 
		IVFOscilloscope,
		IVFInstrument,
		IVFTimeBase,
		IVFTrigger,
		IVFScopeWaveform,
		IVFHistogram,
		IVFMaskTest,
		IVFMarker,
		IVFMeasurement,
		IVFEzjitPlus,
		IVFPatternSearch,
		IVFEqualizer
	{
        #region Mask Commands

        /// <summary>
		/// Sets the mask test run mode.
		/// </summary>
		/// <param name="runMode">The run mode of the mask test.</param>
		/// <param name="units">The units of the mask test. The units are the
		/// time a waveforms has exceeded a failure or the number of waveforms
		/// a failure has occurred.</param>
		public void SetMaskRunMode(MaskRunModeE runMode, double units)
		{
			// Without a connection nothing is sent, and no error is raised.
			if (!Connected)
				return;
			if (runMode == MaskRunModeE.Forever)
				SendCommand(":MTES:RUM  FOR");
			else if (runMode == MaskRunModeE.Time)
				SendCommand(":MTES:RUM  TIME, " + units.ToScpiString());
			else
				SendCommand(":MTES:RUM  WAV, " + units.ToScpiString());
		}

		/// <summary>
		/// Gives the mask test run mode.
		/// </summary>
		/// <param name="runMode">The run mode of the mask test.</param>
		/// <param name="units">The units of the mask test. The units are the
		/// time a waveforms has exceeded a failure or the number of waveforms
		/// a failure has occured.</param>
		/// <returns>If the call was successful true is returned otherwise false.</returns>
		public bool GetMaskRunMode(out MaskRunModeE runMode, out double units )
		{
			if (!Connected)
			{
				runMode = MaskRunModeE.Forever;
				units = 0;
				return false;
			}
			units = 0; string[] result;
			// The reply is split on commas; the first field names the mode and the second holds
			// the count or time.
			result = QueryString(":MTESt:RUMode?").Split(',');
			if (result[0].StartsWith("F"))
				runMode = MaskRunModeE.Forever;
			else if (result[0].StartsWith("T"))
			{
				runMode = MaskRunModeE.Time;
				// Time and waveform modes need a second field in the reply, or parsing fails.
				units = Double.Parse(result[1], CultureInfo.InvariantCulture);
			}
			else
			{
				runMode = MaskRunModeE.Waveforms;
				units = Double.Parse(result[1], CultureInfo.InvariantCulture);
			}
			return true;
		}

		/// <summary>
		/// Enables or disables the feature the mask test will stop on a
		/// failure.
		/// </summary>
		/// <param name="stop">Enables or disables the feature stop on failure.</param>
		public void SetMaskStopOnFailure(bool stop)
		{
			if (!Connected)
				return;
			if (stop)
				SendCommand(":MTES:RUM:SOF ON");
			else
				SendCommand(":MTES:RUM:SOF OFF");
		}

		/// <summary>
		/// Gives the obtain whether or not the mask test will stop upon failure.
		/// </summary>
		/// <returns>If the mask test will stop on failure true is returned.
		/// If there is no connection to the instrument false is returned.</returns>
		public bool GetMaskStopOnFailure()
		{
			if (!Connected)
				return false;
			return QueryBool("Mask Stop on Failure", ":MTES:RUM:SOF?");
		}

		/// <summary>
		/// Gives whether or not the mask test scaling has been bound to the
		/// waveform.
		/// </summary>
		/// <returns>True if the mask is bound to the waveform otherwise false.</returns>
		public bool GetMaskScaleBind()
		{
			if (!Connected)
				return false;
			return QueryBool("Mask Scale Bind", ":MTES:SCAL:BIND?");
		}

		/// <summary>
		/// Sets the mask test scaling such that the mask is bound to the 
		/// waveform.
		/// </summary>
		/// <param name="scaleBind">If true then the mask identifies with the
		/// waveform.</param>
		public void SetMaskScaleBind(bool scaleBind)
		{
			if (!Connected)
				return;
			if (scaleBind)
				SendCommand(":MTES:SCAL:BIND ON");
			else
				SendCommand(":MTES:SCAL:BIND OFF");
		}
 
		/// <summary>
		/// Gets the x-axis value that represents the left edge of the mask
		/// on the screen.
		/// </summary>
		/// <returns>The x-axis value that represents the left edge of the
		/// mask on the screen.</returns>
		public double GetMaskScaleX1()
		{
			if (!Connected)
				return 0;
			return QueryDouble("Mask Scale X1", ":MTES:SCAL:X1?");
		}

		/// <summary>
		/// Sets the x-axis value that represents the left edge of the mask
		/// on the screen. 
		/// </summary>
		/// <param name="scaleX1"></param>
		public void SetMaskScaleX1(double scaleX1)
		{
			if (!Connected)
				return;
			SendCommand(":MTES:SCAL:X1 " + scaleX1.ToScpiString());
		}

		/// <summary>
		/// Gets the x-axis values for columns of masks segments.
		/// </summary>
		/// <returns>The x-axis values for columns of masks segments.</returns>
		public double GetMaskScaleXDelta()
		{
			if (!Connected)
				return 0;
			return QueryDouble("Mask Scale X Delta", ":MTES:SCAL:XDEL?");
		}

		/// <summary>
		/// Set the x-axis values for columns of masks segments.
		/// </summary>
		/// <param name="scaleXDelta"></param>
		public void SetMaskScaleXDelta(double scaleXDelta)
		{
			if (!Connected)
				return;
			SendCommand(":MTES:SCAL:XDEL " + scaleXDelta.ToScpiString());
		}

		/// <summary>
		/// Gets the y-axis value that represents the bottom edge of the mask
		/// on the screen.
		/// </summary>
		/// <returns>The y-axis value that represents the bottom edge of the
		/// mask on the screen.</returns>
		public double GetMaskScaleY1()
		{
			if (!Connected)
				return 0;
			return QueryDouble("Mask Scale Y1", ":MTES:SCAL:Y1?");
		}

		/// <summary>
		/// Sets the y-axis value that represents the bottom edge of the mask
		/// on the screen. 
		/// </summary>
		/// <param name="scaleY1"></param>
		public void SetMaskScaleY1(double scaleY1)
		{
			if (!Connected)
				return;
			SendCommand(":MTES:SCAL:Y1 " + scaleY1.ToScpiString());
		}

		/// <summary>
		/// Gets the y-axis value that represents the top edge of the mask
		/// on the screen.
		/// </summary>
		/// <returns>The y-axis value that represents the top edge of the
		/// mask on the screen.</returns>
		public double GetMaskScaleY2()
		{
			if (!Connected)
				return 0;
			return QueryDouble("Mask Scale Y2", ":MTES:SCAL:Y2?");
		}

		/// <summary>
		/// Sets the y-axis value that represents the top edge of the mask
		/// on the screen. 
		/// </summary>
		/// <param name="scaleY2"></param>
		public void SetMaskScaleY2(double scaleY2)
		{
			if (!Connected)
				return;
			SendCommand(":MTES:SCAL:Y2 " + scaleY2.ToScpiString());
		}

		/// <summary>
		/// Sets the mask test source number.
		/// </summary>
		/// <param name="source">Channel or Function.</param>
		/// <param name="number">The channel or function number.</param>
		public void SetMaskSource(MaskSourceE source, int number)
		{
			if (!Connected)
				return;
			if (source == MaskSourceE.Channel)
				SendCommand(":MTES:SOUR CHAN" + number.ToString());
			else
				SendCommand(":MTES:SOUR FUNC" + number.ToString());
		}

		/// <summary>
		/// Gets the mask test source number.
		/// </summary>
		/// <param name="source">Channel or Function.</param>
		/// <param name="number">The channel or function number.</param>
		public void GetMaskSource(out MaskSourceE source, out int number)
		{
			string result = QueryString(":MTES:SOUR?");
			int statlen = result.Length;
			if (result.StartsWith("CHAN"))
				source = MaskSourceE.Channel;
			else
				source = MaskSourceE.Function;
			// The number is taken from the last two characters of the reply.
			number = int.Parse(result.Substring(statlen - 2));
		}
        
		/// <summary>
		/// Starts the mask test running on the specified scope.
		/// </summary>
		public void MaskTestStart()
		{
			if (!Connected)
				return;
			SendCommand(":MTES:STAR");
		}

		/// <summary>
		/// Stops the mask test from running on the specified scope.
		/// </summary>
		public void MaskTestStop()
		{
			if (!Connected)
				return;
			SendCommand(":MTES:STOP");
		}

		/// <summary>
		/// Gets the the mask title.
		/// </summary>
		/// <returns></returns>
		public string GetMaskTitle()
		{
			if (!Connected)
				return null;
			return QueryString(":MTES:TITL?");
		}

		/// <summary>
		/// Gets the waveform trigger source chosen by the user.
		/// </summary>
		/// <returns></returns>
		public ScopeSourceE GetMaskTriggerSource()
		{
			ScopeSourceE src = ScopeSourceE.None;
			string result = QueryString(":MTES:TRIG:SOUR?");
			// The channel number is read from the last two characters of the reply. Any value
			// other than 1 to 4 leaves the source as None.
			switch (int.Parse(result.Substring(result.Length - 2)))
			{
				case 1: src = ScopeSourceE.Channel1; break;
				case 2: src = ScopeSourceE.Channel2; break;
				case 3: src = ScopeSourceE.Channel3; break;
				case 4: src = ScopeSourceE.Channel4; break;
			}
			return src;
		}

		/// <summary>
		/// Sets the waveform trigger source chosen by the user.
		/// </summary>
		/// <param name="source"></param>
		public void SetMaskTriggerSource(ScopeSourceE source)
		{
			if (!Connected)
				return;
			switch (source)
			{
				case ScopeSourceE.Channel1:
					SendCommand(":MTES:TRIG:SOUR CHAN1");
					break;
				case ScopeSourceE.Channel2:
					SendCommand(":MTES:TRIG:SOUR CHAN2");
					break;
				case ScopeSourceE.Channel3:
					SendCommand(":MTES:TRIG:SOUR CHAN3");
					break;
				case ScopeSourceE.Channel4:
					SendCommand(":MTES:TRIG:SOUR CHAN4");
					break;
			}
		}

        /// <summary>
        /// measures the vertical mask margin using oscilloscope commands
        /// specific to AG/MS Scopes.
        /// </summary>
        public double MeasureVerticalMaskMargin(bool center, int frontRegion, int backRegion)
		{
			double vertPass0 , vertPass1;
			double xDelta = GetMaskScaleXDelta();
			// One step is 1/400 of the mask segment width, so two hundred steps move the mask half
			// a mask width.
			double scaleX1StepSize = xDelta / 400;
			// Get current time scale and position.
			double tbscale = GetTimeBaseScale();
			// The original scale and position are kept and used for all screen limits below, even
			// if the scale is widened next.
			double tbpos = GetTimeBasePosition();
			// If current scale setting isn't at least 1 division per
			// mask width, set it to 1 div per mask width. This prevents
			// the scope from tripping over itself.
			if (tbscale * NumberOfHorizontalDivisions < xDelta)
				SetTimeBaseScale(xDelta / NumberOfHorizontalDivisions);
			// A failing mask is first moved so it is centred on the time base position before the
			// search starts.
			if (GetMaskFailureCount(frontRegion) != 0.0 || GetMaskFailureCount(backRegion) != 0.0)
				// put the mask in the middle of the screen if it is currently failing
				SetMaskScaleX1(tbpos - xDelta / 2);
			// Determine our starting horizontal position. While the mask
			// is failing, move it to the left while monitoring the failure
			// count.
			vertPass1 = GetMaskScaleX1();
			vertPass0 = vertPass1;
			// First phase: the mask is moved left two steps at a time until neither region fails.
			while (GetMaskFailureCount(frontRegion) != 0.0 || GetMaskFailureCount(backRegion) != 0.0)
			{
				// move the mask to the left while it is failing
				vertPass1 -= scaleX1StepSize * 2;
				// After moving half a mask width left without passing, the search restarts from
				// the centre and moves right instead.
				if (vertPass1 < vertPass0 - scaleX1StepSize * 400 / 2)
				{
					// if the mask has been moved 200 steps to the left, then start
					// from the center of the mask and slowly move it right until the
					// mask does not fail
					SetMaskScaleX1(tbpos - xDelta / 2);
					vertPass1 = GetMaskScaleX1();
					vertPass0 = vertPass1;
					while (GetMaskFailureCount(backRegion) != 0.0 || GetMaskFailureCount(frontRegion) != 0.0)
					{
						// move the mask to the right while it is failing
						vertPass1 += scaleX1StepSize * 2;
						SetMaskScaleX1(vertPass1);
						// If moving half a mask width right does not find a passing position
						// either, -1 is returned as the no-margin result.
						if (vertPass1 > vertPass0 + scaleX1StepSize * 400 / 2)
							return -1.0;
                        // An abort request ends the search with -1 and clears the flag, so the
                        // next call starts without it.
                        if (m_Abort)
                        {
                            m_Abort = false;
                            return -1;
                        }
					} // scan right until mask does not fail
					break;
				}
				else
					SetMaskScaleX1(vertPass1);
			} // scan left while the mask fails
			// From here vertPass0 follows the right edge of the passing range and vertPass1 the
			// left edge, both starting at the first passing position.
			vertPass0 = vertPass1;
			// Now that we know that the mask is not failing move the mask to the
			// right in approx. quarter division steps until it comes back
			while (true)
			{
				// Second phase: the mask moves right one step at a time while the back region
				// still passes.
				if (GetMaskFailureCount(backRegion) == 0)
				{
					vertPass0 += scaleX1StepSize;
					// jump the 2* number of mask points width to the right to prevent the failure too close to trigger
					// qualified by +/- 5 scope-divisions around trigger position
					if (vertPass0 > tbpos + 5 * tbscale - xDelta / 2)
					{
						vertPass0 -= xDelta;
						vertPass1 -= xDelta;
						SetMaskScaleX1(vertPass0);
					}
					else
						SetMaskScaleX1(vertPass0);
					continue;
				}
				// The back region failed, so the right edge goes back to the last passing step
				// before the left edge is searched.
				vertPass0 -= scaleX1StepSize;
				SetMaskScaleX1(vertPass1);
				bool leftEdgeReached = false;
				// The mask now moves left one step at a time until the front region fails.
				while (GetMaskFailureCount(frontRegion) == 0)
				{
					vertPass1 -= scaleX1StepSize;
					// Past five divisions left of the trigger both edges move right one mask width
					// and the whole scan repeats from the right edge.
					if (vertPass1 < tbpos - 5 * tbscale)
					{
						vertPass1 += xDelta;
						vertPass0 += xDelta;
						SetMaskScaleX1(vertPass1);
						leftEdgeReached = true;
						break;
					}
					else
						SetMaskScaleX1(vertPass1);
				}
				if (!leftEdgeReached)
					break;
			} // scan right until mask fails
			// The left edge goes back one step to the last position where the front region passed.
			vertPass1 += scaleX1StepSize;
			if (center)
				//center the mask symmetrically
				SetMaskScaleX1(vertPass1 + (vertPass0 - vertPass1) / 2);

			// The margin is the width of the passing range in x-axis units.
			return (vertPass0 - vertPass1);
		}

        #endregion Mask Commands

        #region Automask Commands

        /// <summary>
		/// Moves all traces with the same source to the mask test.
		/// </summary>
		public void MaskCreate()
		{
			if (!Connected)
				return;
			SendCommand(":MTESt:AMASk:CREate");
		}

		/// <summary>
		/// Sets the source for the automask.
		/// </summary>
		/// <param name="source">The source identifier, eg Channel or Function.</param>
		/// <param name="number">The source channel/function identifier.</param>
		public void SetAMasksouce(MaskSourceE source, int number)
		{
			if (!Connected)
				return;
			SendCommand(":MTESt:AMASk:SOURce " + source.ToString() + number.ToString());
		}

		/// <summary>
		/// Gets the source for the automask.
		/// </summary>
		/// <param name="source">The source identifier, eg Channel or Function.</param>
		/// <param name="number">The source channel or function identifier.</param>
		public bool GetAMaskSource(out MaskSourceE source, out int number)
		{
			if (!Connected)
			{
				source = MaskSourceE.Channel;
				number = 0;
				return false;
			}
			string result = QueryString(":MTESt:AMASk:SOURce?");
			if (result.StartsWith("CHAN"))
				source = MaskSourceE.Channel;
			else
				source = MaskSourceE.Function;
			// The number is taken from the last two characters of the reply, as in GetMaskSource.
			number = int.Parse(result.Substring(result.Length - 2));
			return true;
		}

		/// <summary>
		/// Saves the automask setup file.
		/// </summary>
		/// <param name="fileName"></param>
		public void SaveAMaskFile(string fileName)
		{
			if (!Connected)
				return;
			// A null name becomes empty, and embedded quotes are doubled so the name stays a
			// single quoted string argument.
			SendCommand(":MTESt:AMASk:SAVE \"" + (fileName ?? "").Replace("\"", "\"\"") + "\"");
		}

		/// <summary>
		/// Sets the x delta direction for automask.
		/// This is the amount of variation in the horizontal
		/// axis allowed before declaring a failure.
		/// </summary>
		/// <param name="xDelta">The x delta of the mask.</param>
		public void SetAMaskXDelta(double xDelta)
		{
			if (!Connected)
				return;
			SendCommand(":MTESt:AMASk:XDELta " + xDelta.ToScpiString());
		}

		/// <summary>
		/// Gets the x delta direction for automask.
		/// </summary>
		/// <returns></returns>
		public double GetAMaskXDelta()
		{
			if (!Connected)
				return 0;
			return QueryDouble("Automask X axis tolerance", ":MTESt:AMASk:XDELta?");
		}

		/// <summary>
		/// Sets the y delta direction for automask.
		/// </summary>
		/// <param name="yDelta">The y delta direction for the mask.
		/// This is the variation in the vertical axis allowed before
		/// declaring a fail.</param>
		public void SetAMaskYDelta(double yDelta)
		{
			if (!Connected)
				return;
			SendCommand(":MTESt:AMASk:YDELta " + yDelta.ToScpiString());
		}

		/// <summary>
		/// Gets the y delta direction for automask.
		/// </summary>
		public double GetAMaskYDelta()
		{
			if (!Connected)
				return 0;
			return QueryDouble("Automask Y axis tolerance", ":MTESt:AMASk:YDELta?");
		}

		/// <summary>
		/// Turns automask on or off
		/// </summary>
		/// <param name="enable">True/False</param>
		public void SetMaskAuto(bool enable)
		{
			if (!Connected)
				return;
			string enablestr;
			if (enable)
				enablestr = "ON";
			else
				enablestr = "OFF";
			SendCommand(":MTESt:AUTO " + enablestr);
		}

		/// <summary>
		/// Gets the state of automask.
		/// </summary>
		/// <returns></returns>
		public bool GetMaskAuto()
		{
			if (!Connected)
				return false;
			return QueryBool("Automask use file seupt option", ":MTESt:AUTO?");
		}

		/// <summary>
		/// Sets the bit folding type.
		/// </summary>
		/// <param name="foldingBit">The bit folding type.</param>
        [InstrumentOption(OptionName = "E2688A High-Speed Serial Data Analysis")]
		public void SetMaskFoldingBit(MaskFoldingTypeE foldingBit, ScopeSourceE source)
		{
			if (!Connected)
				return;
			// From major software version 5 onward, the folding command also takes the source
			// before the folding type.
			if (Version.Major >= 5)
				SendCommand(":MTESt:FOLDing:BITS " + source.ToString() + ", " + foldingBit.ToString());
			else
				SendCommand(":MTESt:FOLDing:BITS " + foldingBit.ToString());
		}

		/// <summary>
		/// Gets the bit folding type.
		/// </summary>
		/// <param name="foldingBit">The bit folding type.</param>
		/// <returns>If the call was successful true is returned otherwise false.</returns>
		public bool GetMaskFoldingBit(out MaskFoldingTypeE foldingBit)
		{
			if (!Connected)
			{
				foldingBit = MaskFoldingTypeE.ClockRecovery;
				return false;
			}
			string result = QueryString(":MTESt:FOLDing:BITS?");
			// The folding type is told apart by the first letter of the reply; anything not
			// starting with B or T maps to SpecialBit.
			if (result.StartsWith("B"))
				foldingBit = MaskFoldingTypeE.ClockRecovery;
			else if (result.StartsWith("T"))
				foldingBit = MaskFoldingTypeE.RaiseBit;
			else
				foldingBit = MaskFoldingTypeE.SpecialBit;
			return true;
		}

		/// <summary>
		/// Sets the input impedance.
		/// </summary>
		/// <param name="maskImpedance">The impedance value.</param>
		public void SetMaskImpedance(MaskImpedanceE maskImpedance)
		{
			if (!Connected)
				return;
			SendCommand(":MTESt:IMPedance " + maskImpedance.ToString());
		}

		/// <summary>
		/// Gets the input impedance.
		/// </summary>
		/// <param name="impedance">The impedance value.</param>
		/// <returns>If the call was successful true is returned otherwise false.</returns>
		public bool GetMaskImpedance(out MaskImpedanceE impedance)
		{
			if (!Connected)
			{
				impedance = MaskImpedanceE.FiftyOhms;
				return false;
			}
			string strImpedance = QueryString(":MTESt:IMPedance?").Trim();
			if (strImpedance.StartsWith("N"))
				impedance = MaskImpedanceE.FiftyOhms;    // FIFTy => NORMal
			else if (strImpedance.Equals("IMP75"))
				impedance = MaskImpedanceE.SeventyFiveOhms;
			else if (strImpedance.Equals("IMP100"))
				impedance = MaskImpedanceE.OneHundredOhms;
			else if (strImpedance.Equals("IMP110"))
				impedance = MaskImpedanceE.OneHundredTenOhms;
			else
				impedance = MaskImpedanceE.OneMegaOhm;    // 50K => 1M
			return true;
		}

        #endregion Automask Commands
        
		/// <summary>
		/// Returns a pattern extracted from an oscilloscope waveform based on the 
		/// given settings identified in the setup variable.
		/// </summary>
		/// <param name="setup">Provides information on how to extract the 
		/// waveform from the scope and for what source.</param>
		/// <returns>The digitized pattern as string with every character representing a data bit,
		/// either 0 or 1.</returns>
		public string GetDigitizedPattern(VFScopeDigitizeSetup setup)
		{
			// Trigger, sampling and time base are all set before the single acquisition below, so
			// the captured record reflects exactly this setup.
			SetTriggerSweep(setup.TriggerSweep);
			SetTriggerMode(DsoTriggerModeE.Edge);
			VFTriggerEdgeSetup edge;
			edge.Source = ToTriggerSource(setup.TriggerSource);
			edge.Slope = DsoTriggerSlopeE.Positive;
			SetTriggerEdgeMode(edge);
			SetTriggerLevel(setup.TriggerSource, setup.TriggerLevel);
			SetSampling(setup.NrOfSamples, setup.SampleRate);
			SetTimeBasePosition(setup.TriggerOffset);
            // The record is spread over ten divisions, e.g. 10000 samples at 10 GS/s give a 1 µs
            // record and 100 ns per division.
            SetTimeBaseScale(setup.NrOfSamples / setup.SampleRate / NumberOfHorizontalDivisions);
			SetInterpolate(false);
			// Every channel and function is hidden first and only the requested source is shown
			// afterwards, so only that trace stays on screen.
			DisplaySource(ScopeSourceE.Channel1, false);
			DisplaySource(ScopeSourceE.Channel2, false);
			DisplaySource(ScopeSourceE.Channel3, false);
			DisplaySource(ScopeSourceE.Channel4, false);
			DisplaySource(ScopeSourceE.Function1, false);
			DisplaySource(ScopeSourceE.Function2, false);
			DisplaySource(ScopeSourceE.Function3, false);
			DisplaySource(ScopeSourceE.Function4, false);
			DisplaySource(setup.Source, true);
			ClearDisplay();
			// A fixed pause after clearing the display comes before the single acquisition is
			// started.
			Thread.Sleep(500);
			AcquireOnce();
			// The samples are read from index 0 in byte resolution and turned into one character
			// per bit.
			return WaveformToPattern(GetWaveformYData(setup.Source, false, 0, setup.NrOfSamples), setup.Threshold, setup.SampleRate, setup.DataRate);
		}

		/// <summary>
		/// Converts a given waveform to a pattern with respect
		/// to the other paramters provided.
		/// </summary>
		/// <param name="waveform">The waveform to convert.</param>
		/// <param name="threshold">The threshold to use for converting
		/// the waveform to a pattern. If a waveform sample is below this
		/// value a 0 is used, otherwise a 1 is used.</param>
		/// <param name="sampleRate">The sample rate used to obtain the waveform.</param>
		/// <param name="dataRate">The data rate used for the pattern. This parameter
		/// makes sure that no unnecessary hold times are inserted in the resulting
		/// pattern.</param>
		/// <returns></returns>
		public static string WaveformToPattern(System.Collections.Generic.List<double> waveform, double threshold, double sampleRate, double dataRate)
		{
			// A sample equal to the threshold counts as low; only values strictly above it become
			// true.
			bool[] blwaveform = new bool[waveform.Count];
			for (int i = 0; i < waveform.Count; i++)
			{
				if (waveform[i] <= threshold)
					blwaveform[i] = false;
				else
					blwaveform[i] = true;
			}
			// Half a bit period in samples, e.g. 40 GS/s at 10 Gb/s gives 4 samples per bit and
			// minSamples 2. Each bit is later read this far after its boundary.
			int minSamples = (int)Math.Round(sampleRate / dataRate * 0.5);
            // Every level change, rising or falling, as the index of the sample just before the
            // change.
            ArrayList levelChanges = new ArrayList();
            for (int i = 0; i < waveform.Count - 1; i++)
            {
                if (blwaveform[i] != blwaveform[i + 1])
                {
                    // A transition closer than minSamples to the last one kept is dropped, so
                    // short glitches around the threshold do not create extra bits.
                    if (levelChanges.Count <= 0 || i - (int)levelChanges[levelChanges.Count - 1] >= minSamples)
                        levelChanges.Add(i);
                }
            }
            // With no transition at all no bit boundary is known, so an empty pattern is returned
            // even for a constant waveform.
            if (levelChanges.Count < 1)
				return "";
			else
			{
				ArrayList bitBoundaries = new ArrayList();
				// Gaps of at least one and a half bit periods hold repeated bits, e.g. 6 samples
				// at 4 samples per bit.
				int minSamplesForHold = (int)Math.Round(sampleRate / dataRate * 1.5);
				for (int i = 0; i < levelChanges.Count - 1; i++)
				{
					bitBoundaries.Add(levelChanges[i]);
					int sampleDistance = (int)levelChanges[i + 1] - (int)levelChanges[i];
					if (sampleDistance >= minSamplesForHold)
					{
						// Bits hidden in a long run are counted from its length, e.g. a gap of 12
						// samples at 4 per bit gives round(12/4 - 1) = 2 extra bits.
						int numberOfBitsBetweenChanges = (int)Math.Round(sampleDistance / (sampleRate / dataRate) - 1);
						// The inserted boundaries split the gap evenly, e.g. 12 samples into three
						// bits spaced 4 apart, placed at +4 and +8.
						double offsetToUse = (double)sampleDistance / (numberOfBitsBetweenChanges + 1);
						for (int j = 0; j < numberOfBitsBetweenChanges; j++)
						{
							int position = (int)Math.Round((int)levelChanges[i] + (j + 1) * offsetToUse);
							bitBoundaries.Add(position);
						}
					}
				}
				// The last kept transition is appended here because the loop above stops one short
				// of it.
				bitBoundaries.Add((int)levelChanges[levelChanges.Count - 1]);

				StringBuilder strPattern = new StringBuilder();
				// Only the bit after the final boundary is unframed, so the pattern is one character
				// shorter than the boundary list.
				for (int i = 0; i < bitBoundaries.Count - 1; i++)
				{
					// Each bit is read half a bit period after its boundary, near the middle of
					// the bit.
					int positionWithinBit = (int)bitBoundaries[i] + minSamples;
					if (blwaveform[positionWithinBit])
						strPattern.Append("1");
					else
						strPattern.Append("0");      
				}
				return strPattern.ToString();
			}
		}

		/// <summary>
		/// Acquires an oscilloscope waveform based on the settings identified in the
		/// setup parameter. Searches for the pattern provided in the same parameter and 
		/// returns a pass/fail condition. This method does not do any analysis of the 
		/// different bits found, but only returns pass/fail.
		/// </summary>
		/// <param name="setup">The options for how to acquire the waveform 
		/// and what pattern to search for.</param>
		/// <param name="startPosition">The starting position of the pattern if found,
		/// Zero if not found.</param>
		/// <returns>True if pattern found, otherwise false.</returns>
		public bool SearchPattern(VFScopePatternSearchSetup setup, out double startPosition)
		{
			// Unlike GetDigitizedPattern, the sweep is always forced to roll mode here, whatever
			// the setup asks for.
			SetTriggerSweep(DsoTriggerSweepE.RollMode);
			SetTriggerMode(DsoTriggerModeE.Edge);
			VFTriggerEdgeSetup edge;
			edge.Source = ToTriggerSource(setup.TriggerSource);
			edge.Slope = DsoTriggerSlopeE.Positive;
			SetTriggerEdgeMode(edge);
			SetTriggerLevel(setup.TriggerSource, setup.TriggerLevel);
			SetSampling(setup.NrOfSamples, setup.SampleRate);
			SetTimeBasePosition(setup.TriggerOffset);
            SetTimeBaseScale(setup.NrOfSamples / setup.SampleRate / NumberOfHorizontalDivisions);
			SetInterpolate(false);
            DisplaySource(ScopeSourceE.Channel1, false);
			DisplaySource(ScopeSourceE.Channel2, false);
			DisplaySource(ScopeSourceE.Channel3, false);
			DisplaySource(ScopeSourceE.Channel4, false);
			DisplaySource(ScopeSourceE.Function1, false);
			DisplaySource(ScopeSourceE.Function2, false);
			DisplaySource(ScopeSourceE.Function3, false);
			DisplaySource(ScopeSourceE.Function4, false);
            DisplaySource(setup.Source, true);
			ClearDisplay();
			Thread.Sleep(500);
			AcquireOnce();
			System.Collections.Generic.List<double> waveform = GetWaveformYData(setup.Source, false, 0, setup.NrOfSamples);

			// digitize waveform
			bool[] blwaveform = new bool[setup.NrOfSamples];
			for (int i = 0; i < setup.NrOfSamples; i++)
			{
				if (waveform[i] <= setup.Threshold)
					blwaveform[i] = false;
				else
					blwaveform[i] = true;
			}
			// start time, duration and level of each run
			ArrayList runStartTimes = new ArrayList();
			ArrayList runDurations = new ArrayList();
			ArrayList runLevels = new ArrayList();
			// The length of each run counts the sample that starts it, so the counter starts at 1
			// for the first run and restarts at 0 on each change.
			int runLength = 1;
			int runStart = 0;
			for (int i = 1; i < setup.NrOfSamples; i++)
			{
				// bit boundaries
				if (blwaveform[i] != blwaveform[i - 1])
				{
					// The time of the run start relative to the trigger, assuming the trigger sits
					// in the middle of the record. E.g. 1000 samples at 1 GS/s with the run
					// starting at index 600 gives 100 ns plus the trigger offset.
					runStartTimes.Add((runStart - setup.NrOfSamples / 2) / setup.SampleRate + setup.TriggerOffset);
					// Run length in seconds. Only runs ended by a transition are stored, so the
					// final run of the capture is never recorded.
					runDurations.Add(runLength / setup.SampleRate);
					// The level of the run that just ended, paired by index with its length and
					// start time.
					runLevels.Add(blwaveform[i - 1]);
					runLength = 0;
					runStart = i;
				}
				runLength++;
			}
			// convert pattern to digital vector
			bool[] digitalOldPatternToCheckFor = new bool[setup.Pattern.Length];
			int k = 0;
			foreach (char c in setup.Pattern)
			{
				// Any character other than '0' counts as a one bit.
				if (c == '0')
					digitalOldPatternToCheckFor[k] = false;
				else
					digitalOldPatternToCheckFor[k] = true;
				k++;
			}
			// eye pattern edge and levels vectors
			ArrayList patternRunDurations = new ArrayList();
			ArrayList patternRunLevels = new ArrayList();
			runLength = 1;
			for (int i = 1; i < digitalOldPatternToCheckFor.Length; i++)
			{
				if (digitalOldPatternToCheckFor[i] != digitalOldPatternToCheckFor[i - 1])
				{
					// The expected pattern is turned into run lengths in seconds at the data rate,
					// the same form as the captured runs. Its last run is also left out.
					patternRunDurations.Add(runLength / setup.DataRate);
					patternRunLevels.Add(digitalOldPatternToCheckFor[i - 1]);
					runLength = 0;
				}
				runLength++;
			}
			// The upper bound keeps k1 + j1 inside the captured run lists for every expected run.
			for (int k1 = 0; k1 < (runStartTimes.Count - patternRunDurations.Count); k1++)
			{
				bool found = true;
				int j1 = 0;
				// A candidate position must start with a run of the same level as the pattern's
				// first run.
				if ((bool)runLevels[k1] == (bool)patternRunLevels[0])
				{
					foreach (double time in patternRunDurations)
					{
						// The first run may have started before the match begins, so it only needs
						// to be at least as long as expected, less half a bit.
						if (j1 == 0)
						{
							if ((double)runDurations[k1 + j1] < time - 0.5 / setup.DataRate)
							{
								found = false;
								break;
							}
						}
						else if ((double)runDurations[k1 + j1] < time - 0.5 / setup.DataRate ||
							(double)runDurations[k1 + j1] > time + 0.5 / setup.DataRate)
						{
							found = false;
							break;
						}
						j1++;
					}
					// found pattern
					if (found)
					{
						// The reported position is the time of the first matching run's start, not
						// an index.
						startPosition = (double)runStartTimes[k1];
						return true;
					}
				}
			}
			// Zero is returned when nothing matched, so a real match at time zero cannot be told
			// apart by position alone.
			startPosition = 0;
			return false;
		}
		
		#region Waveform methods (implements IVFScopeWaveform)

		/// <summary>
		/// Gets the horizontal X-increment.  That is, the duration between two adjacent
		/// waveform data points.
		/// </summary>
		/// <returns>The increment width between samples along the waveform
		/// X axis.</returns>
		/// <remarks>For time base mode(s), this is in seconds.</remarks>
		public double GetWaveFormXIncrement()
		{
			return QueryDouble("Waveform X-Increment", ":WAVeform:XINCrement?");
		}
		
		/// <summary>
		/// Gets the X-axis origin point - the time at the center
		/// of the display. 
		/// For example:
		/// - For limit test, the time at the center of the limit test mask.
		/// - For time base mode(s), the time at the middle of the display.
		/// </summary>
		/// <returns></returns>
		/// <remarks>For time base mode(s), this is in seconds.</remarks>
		public double GetWaveFormXOrigin()
		{
			return QueryDouble("Waveform X-Origin", ":WAVeform:XORigin?");
		}
        
        /// <summary>
        /// Computes the x data of a the specified source.
        /// </summary>
        /// <param name="source">The source to compute the x data of.</param>
        /// <param name="size">The number of samples to compute.</param>
        /// <returns>A list of x data values.</returns>
        public System.Collections.Generic.List<double> GetWaveformXData(ScopeSourceE source, int size)
        {
            System.Collections.Generic.List<double> xData = new System.Collections.Generic.List<double>(size);
            this.SetWaveformSource(source);
            double xIncrement = this.GetWaveFormXIncrement();
            double xOrigin = this.GetWaveFormXOrigin();
            // Without a connection the queried increment is replaced by 1 ns so the x axis still
            // has usable spacing.
            if (!this.Connected)
                xIncrement = 1 / 1E+09; // ~Approximation for simulations
            // Each x value is the origin plus i times the increment, e.g. origin 0 with 1 ns
            // increments gives 0, 1 ns, 2 ns and so on.
            for (int i = 0; i < size; i++)
                xData.Add((i * xIncrement) + xOrigin);
            return xData;
        }

        public System.Collections.Generic.List<double> GetWaveformYData(ScopeSourceE source, bool highResolution)
        {
            if (!Connected)
                return new System.Collections.Generic.List<double>(new double[5000]);

            SendCommand(":WAVeform:SOURce " + source);
            SetWaveformResolution(highResolution);
            double yInc = QueryDouble("Waveform Y-Increment", ":WAVeform:YINCrement?");
            double yOrig = QueryDouble("Waveform Y-Origin", ":WAVeform:YORigin?");
            int pointsAvailable = QueryInt("Waveform Points", ":WAVeform:POINts?");
            System.Collections.Generic.List<double> waveform = new System.Collections.Generic.List<double>(pointsAvailable);
            // With no points available the empty list is returned before any data read is
            // attempted.
            if (pointsAvailable == 0)
                return waveform;

            // Each data request asks for at most this many samples; the larger limit applies to
            // the 90k series.
            int maxReadoutSamples = 524288; // hard-coded value as defined by Keysight
            if (Is90kScope)
                maxReadoutSamples = 20000000; // hard-coded value as defined by Keysight
            // as defined in low-level Keysight scope get waveform data command, send request for maximum 500.000 samples until all points have been transmitted
            for (int currentReadPosition = 0; currentReadPosition < pointsAvailable; )
            {
                int samplesLeftToRead = pointsAvailable - currentReadPosition;
                // The last chunk requests only the samples still missing, so the total never
                // exceeds pointsAvailable.
                int currentReadSamples = Math.Min(maxReadoutSamples, samplesLeftToRead);
                waveform.AddRange(GetWaveformYDataInternal(highResolution, currentReadPosition, currentReadSamples, yInc, yOrig));
                GC.Collect();
                Thread.Sleep(1);
                currentReadPosition += maxReadoutSamples;
            }
            return waveform;
        }

        public System.Collections.Generic.List<double> GetWaveformYData(ScopeSourceE source, bool highResolution, int startIndex, int size)
        {
            if (!Connected)
                return new System.Collections.Generic.List<double>(new double[size]);

            SendCommand(":WAVeform:SOURce " + source);
            SetWaveformResolution(highResolution);
            double yInc = QueryDouble("Waveform Y-Increment", ":WAVeform:YINCrement?");
            double yOrig = QueryDouble("Waveform Y-Origin", ":WAVeform:YORigin?");
            return GetWaveformYDataInternal(highResolution, startIndex, size, yInc, yOrig);
        }

        private void SetWaveformResolution(bool highResolution)
        {
            if (highResolution)
            {
                // Word format uses two bytes per sample, so the byte order is set to most
                // significant first as well.
                SendCommand(":WAVeform:FORMat WORD");
                SendCommand(":WAVeform:BYTeorder MSBFirst");
            }
            else
                SendCommand(":WAVeform:FORMat BYTE");
        }

        private System.Collections.Generic.List<double> GetWaveformYDataInternal(bool highResolution, int startIndex, int size, double yIncrement, double yOrigin)
        {
            System.Collections.Generic.List<double> yData;
            if (highResolution)
                yData = QueryInt16Array("Waveform Data", ":WAVeform:DATa? " + (startIndex + 1) + "," + size)
                    .ToList()
                    .ConvertAll(x => (x * yIncrement) + yOrigin);
            else
                yData = QueryInt8Array("Waveform Data", ":WAVeform:DATa? " + (startIndex + 1) + "," + size)
                    .ToList()
                    .ConvertAll(x => (x * yIncrement) + yOrigin);
            GC.Collect();
            // A shorter reply is padded by repeating its last value, so the result always has
            // exactly size entries.
            while (yData.Count < size)
                yData.Add(yData.Last());
            return yData;
        }

		/// <summary>
		/// Queries the scope for bandpass filter characteristics: low and high cutoff 
		/// frequencies. The switch that enables filtering can be found on the 
		/// Acquire/Run Time tab.
		/// </summary>
		/// <param name="lowCutOff">The low cutoff frequency.</param>
		/// <param name="highCutOff">The high cutoff frequency.</param>
		public void GetWaveformBandpass(out double lowCutOff, out double highCutOff)
		{
			if (!Connected)
			{
				lowCutOff = 0;
				highCutOff = 0;
				return;
			}
			// The reply holds the low and high cutoff separated by a comma, in that order.
			var strValue = QueryString(":WAVeform:BANDpass?").Split(',');
			lowCutOff = double.Parse(strValue[0], CultureInfo.InvariantCulture);
			highCutOff = double.Parse(strValue[1], CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Specifies the transfer order for WORD format.
		/// </summary>
		/// <param name="byteOrder">The transfer order for WORD format.</param>
		public void SetByteTransferOrder(ByteOrderE byteOrder)
		{
			SendCommand(":WAVeform:BYTeorder " + byteOrder);
		}

        /// <summary>
        /// Gets transfer order for WORD format.
        /// </summary>
        /// <returns>The transfer order for WORD format.</returns>
        public ByteOrderE GetByteTransferOrder()
		{
			string strOrder = QueryString(":WAVeform:BYTeorder?");
			if (strOrder.StartsWith("M"))
				return ByteOrderE.MostSignificantByteFirst;
			else
				return ByteOrderE.LeastSignificantByteFirst;
		}

		/// <summary>
		/// Gets percentage of time buckets that have had minimum and maximum 
		/// values stored.
		/// </summary>
		/// <returns>The percentage of completion of time buckets.</returns>
		public double GetWaveformComplete()
		{
			return QueryDouble("Time Buckets Percentage", ":WAVeform:COMPlete?");
		}

		/// <summary>
		/// Gets the waveform count.
		/// </summary>
		/// <param name="source">The waveform source.</param>
		/// <returns>The count value.</returns>
		public int GetWaveformCount(ScopeSourceE source)
		{
			SetWaveformSource(source);
			return QueryInt("Waveform count", ":WAVeform:COUNt?");
		}

		/// <summary>
		/// Sets the waveform format when transferring waveform data from
		/// the scope to the controller. 
		/// </summary>
		/// <param name="format">The waveform transfer format.</param>
		public void SetWaveformFormat(WaveformFormatE format)
		{
			SendCommand(":WAVeform:FORMat " + format);
		}

		/// <summary>
		/// Gets the number of waveform points available. The computer can transfer
		/// any portion of the waveform using :WAVeform:STARt and :WAVeform:STOP.
		/// </summary>
		/// <returns>The number of waveform points available.</returns>
		public int GetWaveformNoOfPoints()
		{
			return QueryInt("Waveform Number of Points", ":WAVeform:POINts?");
		}

		/// <summary>
		/// Used with segmented memory acquisitions to query the number of 
		/// segments actually captured in memory. It will return the total 
		/// number of segments captured, even if the number is greater than 
		/// what you specified.
		/// </summary>
		/// <returns>The number of segments captured in memory.</returns>
		public int GetWaveformSegmentedCount()
		{
			return QueryInt("Waveform Segmented Count", ":WAVeform:SEGMented:COUNt?");
		}

		/// <summary>
		/// Gets the time tag value for the segment currently being output
		/// to the controller.
		/// </summary>
		/// <returns>A time tag value.</returns>
		public double GetWaveformSegmentedTimeTag()
		{
			return QueryDouble("Waveform Segmented Time Tag", ":WAVeform:SEGMented:TTAG?");
		}
        
		/// <summary>
		/// Selects the waveform source to be used when downloading and reading
		/// waveform data using the ":WAVeform:DATA?" and related commands.
		/// </summary>
		/// <param name="source">The source to use.</param>
		public void SetWaveformSource(ScopeSourceE source)
		{
			SendCommand(":WAVeform:SOURce " + source);
		}

		/// <summary>
		/// Queries the waveform source to be used when downloading and reading
		/// waveform data using the ":WAVeform:DATA?" and related commands.
		/// </summary>
		/// <returns>The query resulting.</returns>
		public ScopeSourceE GetWaveformSource()
		{
		    // Without a connection Channel1 is returned instead of querying.
		    return Connected ? VFUtilities.ParseScpiStringToEnum<ScopeSourceE>(QueryString(":WAVeform:SOURce?")) : ScopeSourceE.Channel1;
		}

        #endregion Waveform methods (implements IVFScopeWaveform)

        #region Equalizer

        /// <summary>
        /// Gets the lane number from the equalzer source.
        /// The source can either be a predefined lane or every lane, 
        /// Which is called "Global" for the scope.
        /// </summary>
        /// <param name="eqSource">The equalizer source.</param>
        /// <returns></returns>
        private string GetLaneIdentifier(EqualizerSourceE eqSource)
        {
            string identifier = ":LANE";
            if (m_Connected)
            {
                // The version check runs only while connected, so a disconnected driver builds
                // lane commands without it.
                if (Version < MiniumVersionForMultiLaneEqualization)
                {
                    throw new NotSupportedException("Multi Lanes Equalization - CTLE/DFE is only supported from Infiniium Scope Software v6.40!");
                }
            }
            switch (eqSource)
            {
                case EqualizerSourceE.Lane1:
                    identifier += 1.ToString();
                    break;
                case EqualizerSourceE.Lane2:
                    identifier += 2.ToString();
                    break;
                case EqualizerSourceE.Lane3:
                    identifier += 3.ToString();
                    break;
                case EqualizerSourceE.Lane4:
                    identifier += 4.ToString();
                    break;
                // Only lanes 1 to 4 map to a lane prefix; any other source, including Global,
                // throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return identifier;
        }

        /// <summary>
        /// Turn CTLE (or Tap 0) on or off.
        /// </summary>
        public void SetEqualizationTapState(bool state, EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            string command = GetLaneIdentifier(eqSource) + ":STATe " + state.ToScpiString();
            SendCommand(command);
        }

        /// <summary>
        /// Defines the peeking eye. This is defined from the CTLE or Block block (typically).
        /// </summary>
        public void SetEqualizerLocation(EqualizerLocationE location, EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            string command = GetLaneIdentifier(eqSource) + ":EQUalizer:LOCation " + location.ToScpiString();
            SendCommand(command);
        }

        /// <summary>
        /// Sets the USB3.1 filter to either 4 or 2 poles.
        /// </summary>
        public void SetEqualCtleUsbFilterType(EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            // Older software has only one equalizer, so the lane argument is ignored and the
            // single-lane command is sent.
            if (Version < MiniumVersionForMultiLaneEqualization)
            {
                SendCommand(":SPR:CTL:NUMP USB31");
                return;
            }
            string command = GetLaneIdentifier(eqSource) + ":EQUalizer:CTLE:NUMPoles USB31 ";
            SendCommand(command);
        }

        /// <summary>
        /// Changes the way the peek eye plot is scaled.
        /// </summary>
        public void SetEqualCtleVerticalMode(VerticalScaleModeE mode, EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            if (Version < MiniumVersionForMultiLaneEqualization)
            {
                SendCommand(":SPR:CTL:VERT " + mode);
                return;
            }
            string command = GetLaneIdentifier(eqSource) + ":VERTical " + mode;
            SendCommand(command);
        }

        /// <summary>
        /// Set the peak eye plot vertical offset.
        /// </summary>
        public void SetEqualCtleVerticalOffset(double offset, EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            if (Version < MiniumVersionForMultiLaneEqualization)
            {
                SendCommand(":SPR:CTL:VERT:OFFS " + offset.ToScpiString());
                return;
            }
            string command = GetLaneIdentifier(eqSource) + ":VERTical:OFFSet " + offset.ToScpiString();
            SendCommand(command);
        }

        /// <summary>
        /// Set the peak eye plot vertical range (or Height).
        /// </summary>
        public void SetEqualCtleVerticalRange(double range, EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            if (Version < MiniumVersionForMultiLaneEqualization)
            {
                SendCommand(":SPR:CTL:VERT:RANG " + range.ToScpiString());
                return;
            }
            string command = GetLaneIdentifier(eqSource) + ":VERTical:RANGe " + range.ToScpiString();
            SendCommand(command);
        }

        /// <summary>
        /// Gets the peak eye plot vertical range (or Height).
        /// </summary>
        public double GetEqualCtleVerticalRange(EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            // On older software the single-lane query is used and the lane argument is ignored.
            if (Version < MiniumVersionForMultiLaneEqualization)
                return QueryDouble("Get CTLE Vertical Range", ":SPR:CTL:VERT:RANG?");

            string command = GetLaneIdentifier(eqSource) + ":VERTical:RANGe?";
            return QueryDouble("Get CTLE Vertical Range", command);
        }

        /// <summary>
        /// Gets the peak eye plot vertical offset.
        /// </summary>
        public double GetEqualCtleVerticalOffset(EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            if (Version < MiniumVersionForMultiLaneEqualization)
                return QueryDouble("Get CTLE Vertical Offset", ":SPR:CTL:VERT:OFFS?");

            string command = GetLaneIdentifier(eqSource) + ":VERTical:OFFSet?";
            return QueryDouble("Get CTLE Vertical Offset", command);
        }

        /// <summary>
        /// Set the CTLE source.
        /// </summary>
        public void SetEqualCtleSource(ScopeSourceE ctleSource, EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            if (Version < MiniumVersionForMultiLaneEqualization)
            {
                SendCommand(":SPR:CTL:SOUR " + ctleSource);
                return;
            }
            string command = GetLaneIdentifier(eqSource) + ":SOUR " + ctleSource;
            SendCommand(command);
        }

        /// <summary>
        /// CTLE zero position.
        /// </summary>
        public void SetEqualCtlePole1(double pole1, EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            // Like the other CTLE setters, older software gets the single-lane command and the
            // lane argument is not used.
            if (Version < MiniumVersionForMultiLaneEqualization)
            {
                SendCommand(":SPR:CTL:P1 " + pole1.ToScpiString());
                return;
            }
            string command = GetLaneIdentifier(eqSource) + ":EQUalizer:CTLE:P1 " + pole1.ToScpiString();
            SendCommand(command);
        }

        /// <summary>
        /// CTLE pole position 1.
        /// </summary>
        public void SetEqualCtlePole2(double pole2, EqualizerSourceE eqSource = EqualizerSourceE.Lane1)
        {
            if (Version < MiniumVersionForMultiLaneEqualization)
            {
                SendCommand(":SPR:CTL:P2 " + pole2.ToScpiString());
                return;
            }
            string command = GetLaneIdentifier(eqSource) + ":EQUalizer:CTLE:P2 " + pole2.ToScpiString();
            SendCommand(command);
        }

        #endregion
    }
}
