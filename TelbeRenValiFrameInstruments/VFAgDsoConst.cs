using System;
namespace TelbeRen.ValiFrame.Instruments
{
	/// <summary>
	/// <para>
	/// This subsystem is used to program parameters associated with the Agilent Infiniium digital
	/// storage oscilloscopes (DSOs) and digital serial analyzers (DSAs).
	/// </para>
	/// </summary>
	public static class VFAgDsoConst
	{
		/// <summary>
		/// Define the amount of values and should be close to the upper limit of a possible value. 
		/// </summary>
		public const double LargestExpectedNumber = (1000.0 * 1000 * 1000);
		
		/// <summary>
		/// Define the amount of hits needed until the oscilloscope shows all data.
		/// </summary>
		public const int OfflineHitsNumber = 10000;

		/// <summary>
		/// If a SCPI Query returns this, the value is officially not read.
		/// </summary>
		public const string NotReadString = "not read";
		
		/// <summary>
		/// Separator for oscilloscope display text.
		/// </summary>
		public const string CommaAndSpace = ", ";
	}

	/// <summary>
	/// This defines the waveform file format to be used.
	/// </summary>
	public enum WaveformFileFormatE
	{
		/// <summary>
		/// Binary float format. The native waveform file type.
		/// </summary>
		BIN,

		/// <summary>
		/// ASCII comma-separated file format.
		/// </summary>
		CSV,

		/// <summary>
		/// Binary integer format.
		/// </summary>
		INT,

		/// <summary>
		/// ASCII tab-seperated file format.
		/// </summary>
		TSV,

		/// <summary>
		/// ASCII text format.
		/// </summary>
		TXT,

		/// <summary>
		/// HDF5 file. Only available in Infiniium version 3.5 or greater files. Output only.
		/// </summary>
		H5,

		/// <summary>
		/// HTTP input file.
		/// </summary>
		H5IN,

		/// <summary>
		/// Matlab file.
		/// </summary>
		MAT,
	}

	/// <summary>
	/// This specifies what area of the memory waveform will be transferred to the PC.
	/// </summary>
	public enum WaveformViewRangeE
	{
		/// <summary>
		/// All available (all) memory.
		/// </summary>
		ALL,
		/// <summary>
		/// Main range.
		/// </summary>
		MAIN,
		/// <summary>
		/// in zoomed window.
		/// </summary>
		WINDow,
		/// <summary>
		/// In zoomed graticule
		/// </summary>
		CGRade,
	}

	/// <summary>
	/// This specifies which source will be used as the EQ source. This parameter is a set only parameter
	/// that is used to distinguish the source being used for the equalization for the special ACQuire
	/// recovery modes.
	/// </summary>
	public enum DFEQualizerSourceE
	{
		/// <summary>
		/// :MEASure:SCOPe:EQUalize 
		/// Specifies that the Equalization source will be chan1 - chan4.
		/// </summary>
		Channel,

		/// <summary>
		/// :MEASure:SCOPe:EQUalize DIFF
		/// Specifies that the Equalization source will be diff1 - diff4.
		/// </summary>
		Diff, // differential

		/// <summary>
		/// :MEASure:SCOPe:EQUalize CMMode
		/// Specifies that the Equalization source will be comm1 - comm4.
		/// </summary>
		CommonMode, // common mode

		/// <summary>
		/// :MEASure:SCOPe:EQUalize FUNCtion
		/// Specifies that the Equalization source will be func1 - func16.
		/// </summary>
		Function,

		/// <summary>
		/// :MEASure:SCOPe[:EQUalize] WMEMory
		/// Specifies that the Equalization source will be wmem1 - wmem4.
		/// </summary>
		WMemory,

		/// <summary>
		/// :MEASure:SCOPe[:EQUalize] Equalized
		/// Specifies that the Equalization source will be eq1 and eq2.
		/// </summary>
		Equalized, // eqxxxx
	}

	/// <summary>
	/// Sets the state of the acquisition (acquire) system. In the stopped state, new acquisitions do not
	/// take place. In 90000 X-Series scopes (V08.60 and above) ARM is not a settable state.
	/// </summary>
	public enum AcquisitionStateE
	{
		/// <summary>
		/// ARM waiting to acquire a trigger. In V08.60 or greater this can no longer be set by user.
		/// ON and RES are new options for V08.60 or greater.
		/// In V08.70 or greater, SINGLE+RUN=ARM. The difference between ARM and RUN is 
		/// that ResearchMode includes FFT and Math functions to run all time
		/// between trigger O/O ResearchMode means more processing power and
		/// the trigger O/O jitter on the software output voltage could be a few
		/// ns instead of the 40 ps when FFT/Math waveforms are not enabled.
		/// </summary>
		ARM,

		///	<summary>
		///	TRIG All channels and requested points have been acquired.
		///	</summary>
		TRIG,

		///	<summary>
		///	ATRIG Armed for immediate acquisition without waiting for a trigger
		///	</summary>
		ATRIG,

		///	<summary>
		///	ADONE
		///	</summary>
		ADONE
	}

	/// <summary>
	/// This enumerates the direction of the edge used for clock recovery.
	/// </summary>
	public enum ClockRecoveryEdgeDirectionE
	{
		///	<summary>
		///	Specifies that rising edges will be used for clock recovery.
		///	</summary>
		RISing,

		///	<summary>
		///	Specifies that falling edges will be used for clock recovery.
		///	</summary>
		FALLing,

		///	<summary>
		///	Specifies that rising and falling edges will be used for clock recovery.
		///	</summary>
		BOTH,
	}

	///	<summary>
	///	This query outputs the value of the jitter measurement time scale. The time scale can show
	///	measurement points in seconds or in units of interval. The shortest time interval per measurement
	///	point is 1 unit interval. The scaling unit can be changed before or after making the measurement.
	///	</summary>
	public enum MeasurementTimeUnitE
	{
		/// <summary>
		/// For time unit in seconds.
		/// </summary>
		SECond,

		/// <summary>
		/// For unit interval scaling.
		/// </summary>
		UNITinterval,
	}
}// namespace TelbeRen.ValiFrame.Instruments
