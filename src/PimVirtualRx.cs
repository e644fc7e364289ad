/*
 * Simulates a receiver module so acquisition code can run without hardware. It resolves requested
 * IQ and power-acquisition settings into sample rates and point counts, fills result buffers with
 * a constant CW level, small uniform noise, a ten-value test pattern or values read from a text
 * file, and reports hard-coded or XML-derived capabilities. Setup calls store their inputs in
 * fields that the later retrieve calls read, so each flow has to run in order. For IQ that order
 * is PreviewIQ, SetupIQPairs, then RetrieveIQResults; for power acquisition it is
 * SetupSignalPathForPowerAcquistion, then RetrievePowerAcquisitionResults; for list sequences it
 * is InitiateSignalAcquisition, then StartSignalAcquisition and RetrieveSignalAcquisitionResults.
 * Calibration values live in an in-memory dictionary keyed by file number and can be written to or
 * read from files in the current directory.
 */
using HADS;
using HADS.SigAcq;
using HADS.SigGen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.DataSource;
using Agilent.Physics.DataChannel;
using Agilent.Physics.Util;
using LatchType = Agilent.Physics.LatchType;
using TriggerSource = Agilent.Physics.TriggerSource;
using Agilent.SAPhysics.DSPSignal;
using Agilent.ObtPhysics.ModuleDriver.TRxModule.Cal.Receiver;
using Agilent.ObtPhysics.ModuleDriver.TRxModule;
using System.Reflection;
using Agilent.SAPhysics.PhysicsHardwareStatistics;
using Agilent.ObtPhysics.Mpa;
using Agilent.SAPhysics.PowerRanging;
using Agilent.SAPhysics.ListSequence;
using Agilent.SAPhysics.DSPSignal.PowAcq;
using Agilent.SAPhysics.FixedTunedAcquisition;
using Agilent.SAPhysics.PowerAcquisition;
using Agilent.SAPhysics.AssemblyUpdate;

    // Disable "Field is assigned but its value is never used" warning,
    //  which happens because this is shared code that is compiled in multiple modules.
#pragma warning disable 414 

namespace Agilent.ObtPhysics
{
    /// <summary>
    /// Stands in for the receiver behind the PIM, diagnostic, capability and resource-sharing
    /// interfaces. Most interface members return fixed values or do nothing, and only the
    /// acquisition, calibration and list-sequence members keep state between calls.
    /// </summary>
    public class PimVirtualRx : PimObject, IPimReceiver, IPimDiagAccess, ICapability, IPimSharingResources
    {
        #region Members

        /// <summary>
        /// Read by GetCapabilities to decide whether any reference-frequency sources are listed. It
        /// stays at its default of false unless set elsewhere.
        /// </summary>
        private bool m_WillControlReference;
        /// <summary>
        /// The single input reported both by SignalInputs and by every capability container that
        /// GetCapabilities fills.
        /// </summary>
        private SignalInput[] m_SignalInputs = {
		        SignalInput.RF 
	        };

        /// <summary>
        /// Set by Open, cleared by Shutdown and read only through IsOpen.
        /// </summary>
        private bool m_open = false;
        private InsertErrorDelegate m_InsertError;

        /// <summary>
        /// Resolved IQ settings saved by SetupIQPairs. RetrieveIQResults and RetrieveADCResults
        /// read the point count, IF bandwidth and sample period from it, so those calls need
        /// SetupIQPairs to have run first.
        /// </summary>
        protected SacqResolvedSettings m_resolvedSettings;
        /// <summary>
        /// Saved by SetupIQPairs and read by CalculateRanging and RetrieveIQResults to choose the
        /// data source and the front-end path.
        /// </summary>
        protected FixedTunedAcquisitionParameters m_inputs;
        /// <summary>
        /// CalculateRanging writes these three level values and m_MpaPreampLevel. In the modular
        /// front-end path it passes them by ref to the Mpa auto-ranging call.
        /// </summary>
        private double m_InputPower;
        private double m_Peak2avgRatio;
        private double m_MixerLevelOffset;
        private MpaPreampLevel m_MpaPreampLevel;
        /// <summary>
        /// Subtracted from the summed attenuation, together with DefaultMixerLevel, when no modular
        /// front-end setup is given.
        /// </summary>
        private const double LevelHeadroom = 3;
        private const double DefaultMixerLevel = -10;
        /// <summary>
        /// Reported by MaxCaptureSamples and used for both capture-sample maxima in each DIF
        /// container.
        /// </summary>
        private const int maxCaptureSamples = 268435456; // 2^28 = 256M
        // Pachypus has 8MB memory so highest possible size is 4M due to 2 bytes take 1 single precision IQ point 
        private const int maxIQPoints = 4000000;

        /// <summary>
        /// Holds only the value assigned through IsMimoSupported; nothing in this class changes it.
        /// </summary>
        private bool m_IsMimoSupported = false;

        /// <summary>
        /// Built on first use by GetSupportedLatchNames from RegDefs and stays null until then.
        /// </summary>
        private Dictionary<LatchDef, IPimLatchAccess> m_LatchContainer;

        /// <summary>
        /// Number of values SimulateDummyData writes, and the per-decimation multiplier used by
        /// SimulateDummyDataForPowerAcquisition.
        /// </summary>
        private const int SIMULATED_TEST_DATA_SIZE = 10;
        private const double ZERO_DBM = 0.2236068;
        private const double TEN_DBM = 0.707107;
        private const double MINUS_EIGHTY_DBM = 2.23606e-05;
        /// <summary>
        /// Noise density in volts per root hertz. ApplySimulatedNoise multiplies it by the square
        /// root of the IF bandwidth to get the noise amplitude.
        /// </summary>
        private const double NOISE_VOLT_DENSITY = 2e-08;
        /// <summary>
        /// Filled once in the constructor and never replaced; the dummy-data methods copy values
        /// out of it.
        /// </summary>
        private readonly double[] TESTDATA;
        /// <summary>
        /// One generator per instance, so the noise sequence continues across calls on the same
        /// object.
        /// </summary>
        private Random m_RandomNumberGenerator;

        /// <summary>
        /// SetAssemblyHeader compares these ids with the first comma-separated field of an incoming
        /// header to choose slot 0 or slot 1 of m_HeaderString.
        /// </summary>
        private const string m_HardwareIDForWDIF = "16";
        private const string m_HardwareIDForDownConverter = "17";
        private string[] m_HeaderString;

        /// <summary>
        /// Display labels for GetHardwareStatistics, matched to the stored values by position.
        /// </summary>
        private string[] HardwareStatisticsList;
        /// <summary>
        /// The nine counters and two doubles below are written by StoreHardwareStatisticsList in
        /// this order. Only that method reads them.
        /// </summary>
        private int m_CalSwitch;
        private int m_FixedAtten;
        private int m_CouplingSwitch;
        private int m_AttenA2dB;
        private int m_AttenB2dB;
        private int m_Atten6dB;
        private int m_Atten10dB;
        private int m_Atten20dB;
        private int m_Atten30dB;
        private double m_DateTimeRefClockOutput;
        private double m_TempRefClockOutput;
        private string[] m_ListOfThermometers;

        /// <summary>
        /// In-memory calibration tables keyed by file number. The Set methods grow a table when an
        /// index lies past its end, and the Get methods return zeros for missing files or indices.
        /// </summary>
        private Dictionary<int, double[]> CalData;

        /// <summary>
        /// Saved by SetupSignalPathForPowerAcquistion and read by RetrievePowerAcquisitionResults
        /// and SimulateDummyDataForPowerAcquisition.
        /// </summary>
        private PowerAcquisitionParameters m_PowAcqInputs;
        private PowAcqResolvedSettings m_PowAcqResolvedSettings;

        /// <summary>
        /// Config and result objects stored by InitiateSignalAcquisition and used by
        /// StartSignalAcquisition and RetrieveSignalAcquisitionResults.
        /// </summary>
        private SacqListSeqConfig m_Config;
        private SacqListSeqResult m_Result;
        /// <summary>
        /// Callback taken from the sequence config. StartSignalAcquisition invokes it without a
        /// null check, so InitiateSignalAcquisition has to run first.
        /// </summary>
        private EventHandler m_SequencePreparedDelegate;
        /// <summary>
        /// Last state sent through each trigger delegate. The Signal* methods compare against these
        /// so that a callback fires only when the state changes.
        /// </summary>
        private bool m_WaitForTriggerState;
        private bool m_TriggeredState;
        private bool m_WaitingToArmTriggerState;

        /// <summary>
        /// Register definitions that GetSupportedLatchNames turns into latch objects. Several field
        /// entries point at the VersionSlot register alongside a whole-register entry for it, and
        /// each Jtag entry has its own register.
        /// </summary>
        public static LatchDef[] RegDefs = new LatchDef[] {
            new LatchDef("VersionSlot", "Common", "VersionSlot", LatchAccessType.ReadWrite, 0, 32, 1, LatchType.Register),
            new LatchDef("Slot", "Common", "VersionSlot", LatchAccessType.ReadWrite, 0, 5, 1, LatchType.Register),
            new LatchDef("BoardID", "Common", "VersionSlot", LatchAccessType.ReadWrite, 8, 8, 1, LatchType.Register),
            new LatchDef("Rev", "Common", "VersionSlot", LatchAccessType.ReadWrite, 16, 8, 1, LatchType.Register),
            new LatchDef("FpgaMinorVersion", "Common", "VersionSlot", LatchAccessType.ReadWrite, 24, 4, 1, LatchType.Register),
            new LatchDef("FpgaMajorVersion", "Common", "VersionSlot", LatchAccessType.ReadWrite, 28, 4, 1, LatchType.Register),
            new LatchDef("JtagTCK", "Jtag", "JtagTCK", LatchAccessType.ReadWrite, 0, 32, 1, LatchType.Register),
            new LatchDef("JtagTMS", "Jtag", "JtagTMS", LatchAccessType.ReadWrite, 0, 32, 1, LatchType.Register),
            new LatchDef("JtagTDI", "Jtag", "JtagTDI", LatchAccessType.ReadWrite, 0, 32, 1, LatchType.Register),
            new LatchDef("JtagTDO", "Jtag", "JtagTDO", LatchAccessType.ReadWrite, 0, 32, 1, LatchType.Register)
        };

        #endregion

        #region Constructors
        public PimVirtualRx()
        {
            // Five interleaved I/Q pairs at 0, 10 and -80 dBm.
            TESTDATA = new double[SIMULATED_TEST_DATA_SIZE] { ZERO_DBM, 0.0, 0.0, TEN_DBM, MINUS_EIGHTY_DBM, 0.0, 0.0, ZERO_DBM, TEN_DBM, 0.0 };
            // Seeded by default, so noise values differ from run to run.
            m_RandomNumberGenerator = new Random();
            // Initial assembly headers for the two hardware ids. SetAssemblyHeader replaces them
            // and GetAssemblyHeader hands them back.
            m_HeaderString = new string[] { "16,0,E441060107,00031000000,00,0,WDIF,0,0", "17,0,E441060108,00031000000,00,0,DownConverter,0,0" };
            CalData = new Dictionary<int, double[]>();
            // Returned unchanged by GetListOfThermometers.
            m_ListOfThermometers = new string[] { "TEMP_SENSOR", "DC_A_TEMP" };
            // The order matches the fields written by StoreHardwareStatisticsList.
            HardwareStatisticsList = new string[] { "Calibrator Switch Cycles,", "Fixed Atten Cycles,",
                        "AC/DC Switch Cycles,", "2dB #1 Mechanical Atten Cycles,", "2dB #2 Mechanical Atten Cycles,",
                        "6dB #1 Mechanical Atten Cycles,", "10dB #1 Mechanical Atten Cycles,", "20dB #1 Mechanical Atten Cycles,",
                        "30dB #1 Mechanical Atten Cycles,", "Time Of Last Reference Clock Output Alignment,", "Temperature Of Last Reference Clock Output Alignment," };
        }
        #endregion

        #region Methods

        #region PIM specific methods
        /// <summary>
        /// Gets the Model Number.
        /// </summary>
        public override string ModelName
        {
            // Fixed identity strings; they do not depend on configuration.
            get { return "E660RECEIVERSIM"; }
        }

        /// <summary>
        /// Gets the Serial Number.
        /// </summary>
        public override string SerialNumber
        {
            get { return "US00000000SIM"; }
        }

        /// <summary>
        /// Gets the HwDeploymentType.
        /// </summary>
        public override HwDeploymentType Type
        {
            // Reports a real deployment type; simulation is signalled separately by IsSimulation,
            // which always returns true.
            get { return HwDeploymentType.Real; }
        }

        /// <summary>
        /// Open the PIM instance .
        /// </summary>
        public override void Open()
        {
            // Only flips the open flag; no resources are acquired or released here or in Shutdown.
            m_open = true;
        }

        /// <summary>
        /// Initialize the PIM instance.
        /// </summary>
        public override void Initialize()
        {
        }

        /// <summary>
        /// Close the PIM instance.
        /// </summary>
        public override void Shutdown()
        {
            m_open = false;
        }


        #endregion PIM specific methods

        #region IPim methods

        /// <summary>
        /// Stores the error-insertion delegate so callers can read it back. Nothing else in this
        /// class reads it.
        /// </summary>
        public HADS.SigAcq.InsertErrorDelegate InsertError
        {
            get
            {
                return m_InsertError;
            }
            set
            {
                m_InsertError = value;
            }
        }

        /// <summary>
        /// Both flags are fixed at false, so callers never see a version mismatch or missing
        /// calibration data from this simulation.
        /// </summary>
        public override bool FpgaVersionMismatch
        {
            get
            {
                return false;
            }
        }

        public override bool OFCalDataMissingFromEE
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region IIQPairs methods


        /// <summary>
        /// Verifies numeric values are clipped so that non supported values are within the clipped range and no hardware exception would occur.
        /// </summary>
        /// <param name="input">The set of IQPairs inputs requesting to be verified.</param>
        public void AdjustIQInput(FixedTunedAcquisitionParameters input)
        {
            //do nothing;
        }

        /// <summary>
        /// Compute the resolved settings for the specified set of acqusition inputs, based on the capability known to the PIM.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="resolvedSettings"></param>
        /// <returns></returns>
        public void PreviewIQ(FixedTunedAcquisitionParameters config, ref SacqResolvedSettings resolvedSettings)
        {
            // The rate comes from one of three sources in priority order: the period on a file's
            // first line, 1.25 times a nonzero IF bandwidth, or the inverse of the requested
            // sample time.
            double rate, period;
            // Avoid collecting too much data with simulated data sources
            // by limiting the sample rate to match the data

            if (config.DataSourceLocationType == Agilent.Physics.DataSource.LocationType.File && File.Exists(config.DataSourceLocation))
            {
                // The first line of the file is required to be the sample period
                period = GetFileSimulationSamplePeriod(config);
                // The file path applies only when the file exists. A missing file falls through to
                // the IFBW or sample-time path instead of throwing.
                rate = 1 / period;
            }
            else
            {
                if (config.IFBW != 0)
                {
                    // Example: IFBW 10 MHz gives a rate of 12.5 MHz and a period of 80 ns. The 0.8
                    // factor below then reports the IF bandwidth as exactly 10 MHz again.
                    rate = config.IFBW * 1.25;
                    period = 1 / rate;
                }
                else
                {
                    // Taken when IFBW is zero. A zero SampleTime here gives an infinite rate.
                    period = config.SampleTime;
                    rate = 1 / period;
                }
            }

            resolvedSettings.SamplePeriod = period;
            // IF bandwidth is always reported as 0.8 times the resolved rate, which is the inverse
            // of the 1.25 oversampling used above.
            resolvedSettings.IfBandwidth = rate * 0.8;

            // if adcdirect, bit packing must be packed IQ
            if (config.ADCDirect)
            {
                // This writes into the caller's config object, so the chosen packing stays visible
                // after the preview returns.
                config.CaptureBitPacking = CaptureBitPackingEnum.PackedIQ;
            }
            else if (config.CaptureBitPacking == CaptureBitPackingEnum.Best)
            {
                // Only the Best setting is replaced. An explicit packing request is left as it is.
                config.CaptureBitPacking = this.ComputeCaptureBitPacking(rate);
            }
           // Compute number of points
            int points;
            // An explicit point count wins. Otherwise the count is derived from the time. Example:
            // 1 ms at 12.5 MHz gives (int)12500 + 1 = 12501 points.
            if (config.AcquisitionPoints != 0)
            {
                points = config.AcquisitionPoints;
            }
            else
            {
                points = ((int)(config.AcquisitionTime * rate)) + 1;
            }

            // If compression is expected, round to nearest even number of points
            if (config.CaptureBitPacking == CaptureBitPackingEnum.PackedIQ)
            {
                // Adds one when the count is odd, so packed IQ always gets an even count. Example:
                // 12501 becomes 12502.
                points += points & 1;
            }
            // The time is recomputed from the final count, so it can differ slightly from the
            // request. Example: 12501 intervals of 80 ns give 1.00008 ms.
            resolvedSettings.AcquisitionTime = ((points - 1) * period);
            resolvedSettings.NumberOfPoints = points;
        }

        /// <summary>
        /// Reads the sample period as the first whitespace-separated token on the file's first
        /// line. Any parse or read failure is rethrown as a plain Exception that carries only the
        /// inner message.
        /// </summary>
        private double GetFileSimulationSamplePeriod(FixedTunedAcquisitionParameters config)
        {
            // Get Period from beginning of file
            double period = 1;
            if (File.Exists(config.DataSourceLocation))
            {
                try
                {
                    // An empty separator array makes Split break on whitespace, so spaces and tabs
                    // both separate tokens.
                    char[] separator = { };
                    using (StreamReader sr = new StreamReader(config.DataSourceLocation))
                    {
                        // An empty file gives a null line, and the resulting
                        // NullReferenceException is caught and rethrown below.
                        string line = sr.ReadLine();
                        string[] words = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                        period = double.Parse(words[0].Trim());
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("An exception occurred while processing the file:" + e.Message);
                }
            }
            else
            {
                throw new Exception("No file exists at the specified file path");
            }
            return period;
        }

        /// <summary>
        /// This method sets up the hardware for IQPair aquisition.
        /// </summary>
        /// <param name="input">Input parameters to the acquisition.</param>
        /// <param name="resolvedSettings">Settings resolved by PIM PreviewIQ method.</param>
        /// <param name="abortHandler">The abort handler.</param>
        /// <returns>SacqReturnCode: No error {=0}, Error due to an abort request {= 1}, Generic error {=10}.</returns>
        public HADS.SacqReturnCODE SetupIQPairs(FixedTunedAcquisitionParameters input, SacqResolvedSettings resolvedSettings, AbortHandler abortHandler)
        {
            // The settings are stored before the abort check, so an aborted setup still replaces
            // what a later retrieve would read.
            m_resolvedSettings = resolvedSettings;
            m_inputs = input;

            if (abortHandler.abortRequested()) { return SacqReturnCODE.ErrorAbortRequest; }
            // Ranging runs on every setup, whether or not an external switch box is used.
            CalculateRanging();

            if (m_inputs.UseExternalSwitchBox)
            {
                int extInSw = (int)m_inputs.ExternalRxInSwitch;
                // Mpa has to be assigned before an external-switch-box setup, because it is
                // dereferenced here without a check.
                this.Mpa.SetupRx(extInSw, m_MpaPreampLevel);
                this.Mpa.UpdateRxTemperature();
            }

            return SacqReturnCODE.NoError;
        }

        /// <summary>
        /// This method initiates and waits for IQPair aquisition to complete.
        /// </summary>
        /// <param name="acquisitionID"></param>
        /// <param name="abortHandler">The abort handler.</param>
        /// <returns>SacqReturnCode: No error {=0}, Error due to an abort request {= 1}, Generic error {=10}.</returns>
        public HADS.SacqReturnCODE SetupIQAcquisition(ref int acquisitionID, AbortHandler abortHandler)
        {
            // Only checks for an abort and hands out a fixed acquisition id. No acquisition state
            // is created here.
            if (abortHandler.abortRequested())
            {
                acquisitionID = 0;
                return SacqReturnCODE.ErrorAbortRequest;
            }
            else
            {
                acquisitionID = 66; // MAGIC NUMBER; WDIF-only code checks value
            }
            return SacqReturnCODE.NoError;
        }

        /// <summary>
        /// required before retrieving results
        /// </summary>
        /// <param name="acquisitionID"></param>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public HADS.SacqReturnCODE ArmIQAcquisition(int acquisitionID, AbortHandler abortHandler)
        {
            // Arming does nothing besides honoring an abort request.
            if (abortHandler.abortRequested())
            {
                acquisitionID = 0;
                return SacqReturnCODE.ErrorAbortRequest;
            }
            return SacqReturnCODE.NoError; // nothing to do
        }

        /// <summary>
        /// only peripherals need to verify triggers
        /// </summary>
        /// <param name="acquisitionID"></param>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public HADS.SacqReturnCODE VerifyTrigger(int acquisitionID, AbortHandler abortHandler)
        {
            return SacqReturnCODE.NoError; // nothing to do
        }

        /// <summary>
        /// This method retrieves the results from the last IQPair acquisition
        /// </summary>
        /// <param name="acquisitionID"></param>
        /// <param name="result">Output data collection .</param>
        /// <param name="preliminary">Preliminary indicator.</param>
        /// <param name="abortHandler">The abort handler.</param>
        /// <returns>SacqReturnCode: No error {=0}, Error due to an abort request {= 1}, Generic error {=10}.</returns>
        public HADS.SacqReturnCODE RetrieveIQResults(int acquisitionID, SacqIQResult result, bool preliminary, AbortHandler abortHandler)
        {
            if (abortHandler.abortRequested())
            {
                acquisitionID = 0;
                return SacqReturnCODE.ErrorAbortRequest;
            }

            // These three values come from the settings stored by SetupIQPairs. They are filled in
            // even for a preliminary request.
            result.AcquiredPoints = m_resolvedSettings.NumberOfPoints;
            result.ActualIFBW = m_resolvedSettings.IfBandwidth;
            result.ActualSamplePeriod = m_resolvedSettings.SamplePeriod;
 
            // A preliminary request returns the metadata only and leaves the signal buffer
            // untouched.
            if (preliminary)
            {
                return SacqReturnCODE.NoError;
            }

            // Chooses the data source. A dummy source always gets CW, simulated data gets CW only
            // for the CW simulation type, and file data gets noise only for the File simulation
            // type.
            switch (m_inputs.DataSourceLocationType)
            {
                case LocationType.Dummy:
                    this.SimulateSignalGenerator(result.Signal, true, m_resolvedSettings.NumberOfPoints, m_resolvedSettings.IfBandwidth);
                    break;
                case LocationType.SimulatedData:
                    bool cw = m_inputs.DataSourceSimulationType == SimulationType.CW;
                    this.SimulateSignalGenerator(result.Signal, cw, m_resolvedSettings.NumberOfPoints, m_resolvedSettings.IfBandwidth);
                    break;
                case LocationType.File:
                    bool addNoise = m_inputs.DataSourceSimulationType == SimulationType.File;
                    // The file path is the only one that overrides AcquiredPoints, using the
                    // number of complete I/Q pairs actually read.
                    result.AcquiredPoints = this.SimulateFromFile(result.Signal, m_inputs.DataSourceLocation, m_resolvedSettings.NumberOfPoints, m_resolvedSettings.IfBandwidth, addNoise);
                    break;
                default:
                    // Any other location type gets the fixed ten-value test pattern, whatever the
                    // requested point count.
                    this.SimulateDummyData(result.Signal);
                    break;
            }
            return SacqReturnCODE.NoError;
        }

        public SacqReturnCODE RetrieveADCResults(int acquisitionID, SacqADCResult result, bool preliminary, AbortHandler abortHandler)
        {
            if (abortHandler.abortRequested())
            {
                acquisitionID = 0;
                return SacqReturnCODE.ErrorAbortRequest;
            }
            // Fills only the metadata from the stored IQ settings; no ADC samples are produced.
            result.AcquiredPoints = m_resolvedSettings.NumberOfPoints;
            result.ActualIFBW = m_resolvedSettings.IfBandwidth;
            result.ActualSamplePeriod = m_resolvedSettings.SamplePeriod;

            return SacqReturnCODE.NoError;
 
        }

        public bool WaitForCaptureComplete(AbortHandler abortHandler)
        {
            // Capture finishes at once in simulation, so this never blocks and ignores the abort
            // handler.
            return true;
        }

        public ulong MaxCaptureSamples()
        {
            // The value is 2^28, matching the constant's comment.
            return (ulong)maxCaptureSamples;
        }

        /// <summary>
        /// Flags that PIM is simulated
        /// </summary>
        /// <returns></returns>
        public bool IsSimulation
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Capabilites Container
        public SignalInput[] SignalInputs
        {
            get
            {
                return m_SignalInputs;
            }
        }

        public int MaxMeasDataDelay
        {
            get
            {
                // Fixed delay value; it does not depend on any setting.
                return 4094;
            }
        }

        public object CaptureSettings
        {
            get
            {
                return null;
            }
        }

        public double ScaleFactor
        {
            get { return 1; }
        }

        public int DeepCapCnt
        {
            get { return 1; }
        }

        public bool DeepCapEnable
        {
            get { return false; }
        }

        /// <summary>
        /// Only Flat and FftFlat have limits (8 MHz and 160 MHz). Any other filter type returns 0.
        /// </summary>
        public double MaxIFBw(RBWType type)
        {
            double returnValue = 0;

            switch (type)
            {
                case RBWType.Flat:
                    returnValue = 8.0e+6;
                    break;

                case RBWType.FftFlat:
                    returnValue = 1.6e+8;
                    break;
            }
            return returnValue;
        }

        public double MaxSampleRate
        {
            get
            {
                return 30E6; // 30MHz, a number is taken from 89600V
            }
        }

        /// <summary>
        /// These three delegates are invoked by the Signal* helpers during list sequences. When one
        /// is null, the matching helper does nothing.
        /// </summary>
        public FireWaitForTriggerDelegate FireWaitForTriggerMethod
        {
            get;
            set;
        }

        public FireTriggerDelegate FireTriggerMethod
        {
            get;
            set;
        }

        public FireWaitingToArmTriggerDelegate FireWaitingToArmTriggerMethod
        {
            get;
            set;
        }

        /// <summary>
        /// Selects the capture bit packing from the number of bits needed at the given sample rate.
        /// </summary>
        /// <param name="sampleRate"></param>
        /// <returns></returns>
        private CaptureBitPackingEnum ComputeCaptureBitPacking(double sampleRate)
        {
            // Bits needed = 14 + log base 4 of (4e8 / (2 x rate)). Example: 12.5 MHz gives 14 +
            // log4(16) = 16, so PackedIQ. At 1 MHz it gives about 17.8, so None. Rates of 12.5 MHz
            // or more therefore pack.
            double requiredBits = 14.0 + Math.Log(4e8 / (2.0 * sampleRate)) / Math.Log(4.0);
            if (requiredBits <= 16.0)
            {
                return CaptureBitPackingEnum.PackedIQ;
            }
            return CaptureBitPackingEnum.None;
        }

        /// <summary>
        /// Fills the output buffer of the playback settings with a simulated CW signal.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="results"></param>
        /// <param name="captureSegment"></param>
        /// <returns></returns>
        public SacqReturnCODE ReadCaptureData(CapturePlaybackSettings settings, CapturePlaybackResults results, object captureSegment)
        {
            SacqReturnCODE ret = SacqReturnCODE.NoError;
            // A null abort handler is allowed here, unlike in the other acquisition methods.
            if (settings.AbortHandler != null && settings.AbortHandler.abortRequested())
            {
                return SacqReturnCODE.ErrorAbortRequest;
            }

            int valuesPerPoint = 2;
            long length = settings.Length;
            // Length and Offset count I/Q points, and each point takes two buffer values. Example:
            // length 100 and offset 50 copy 200 values starting at output index 100.
            int bufferSize = (int)length * valuesPerPoint;
            int outputIndex = (int)settings.Offset * valuesPerPoint;
            bool overRange = false;
            IQSignal signal = new IQSignal();

            // The data is built in a temporary array of the requested element type and then
            // copied, so OutputBuffer has to be an array of that same type, large enough for
            // offset plus length pairs.
            if (settings.DataType == Agilent.SAPhysics.DSPSignal.DataType.Double)
            {
                double[] data = new double[bufferSize];
                signal.AssignDataBuffer(data, bufferSize);
                // Always a CW level at a fixed 10 MHz noise bandwidth, whatever the capture
                // settings.
                this.SimulateSignalGenerator(signal, true, (int)length, 10e6);
                data.CopyTo((double[])settings.OutputBuffer, outputIndex);
            }
            else
            {
                float[] data = new float[bufferSize];
                signal.AssignDataBuffer(data, bufferSize);
                this.SimulateSignalGenerator(signal, true, (int)length, 10e6);
                data.CopyTo((float[])settings.OutputBuffer, outputIndex);
            }

            // Over-range is never reported, and SamplesRead always equals the requested length.
            results.OverRange = overRange;
            results.SamplesRead = settings.Length;
            return ret;
        }

        #region ICapability Members
        /// <summary>
        /// sets the Hardware Capability Container property.
        /// </summary>
        /// <param name="hwCapabilities"></param>
        /// <param name="hwConstructInfo"></param>
        public void GetCapabilities(ref HWCapabilitiesContainer hwCapabilities, HWConstructInfo hwConstructInfo)
        {
            // Three model numbers fill the container from the assembly's XML and return early.
            // Each of them also sets HadsPath to the executing assembly's directory, and two of
            // them also set fixed frequency limits. Any other model falls through to the
            // hard-coded capabilities below.
            if (hwConstructInfo.InstrumentModelNumber == "E6640A")
            {
                //create/populate the capabilities object(s)
                hwConstructInfo.HadsPath = Path.GetDirectoryName(new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                hwConstructInfo.ModuleIdentifier = "M9430A";
                HWCapablitiesUtility.GetCapabilitiesByParsingXml(System.Reflection.Assembly.GetExecutingAssembly(), ref hwCapabilities, hwConstructInfo);

                hwCapabilities.SignalInputs = SignalInputs;
                hwCapabilities.HwReportedOptions = new string[] { "BTS", "MSS" }; //hardware reported option which may not be in the confirmed assembly.

                return;
            }
            else if (hwConstructInfo.InstrumentModelNumber == "M9420A")
            {
                //create/populate the capabilities object(s)
                hwConstructInfo.HadsPath = Path.GetDirectoryName(new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                hwConstructInfo.ModuleIdentifier = "M9420A";
                HWCapablitiesUtility.GetCapabilitiesByParsingXml(System.Reflection.Assembly.GetExecutingAssembly(), ref hwCapabilities, hwConstructInfo);

                hwCapabilities.SignalInputs = SignalInputs;
                hwCapabilities.MinFreq = 5.5E+7; //5.5 MHz for low band, and this value could change depending on harmonic mixing or external LO setting
                hwCapabilities.MaxFreq = 6.08E+9; //The harmnic numbers for a given LO freq setup can be used to increase the max freq, but 6.08 GHz is the non-harmonic max
                hwCapabilities.HwReportedOptions = new string[] { "BTS", "MSS" }; //hardware reported option which may not be in the confirmed assembly.

                return;
            }
            else if (hwConstructInfo.InstrumentModelNumber == "M9421A")
            {
                //create/populate the capabilities object(s)
                hwConstructInfo.HadsPath = Path.GetDirectoryName(new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                hwConstructInfo.ModuleIdentifier = "M9421A";
                HWCapablitiesUtility.GetCapabilitiesByParsingXml(System.Reflection.Assembly.GetExecutingAssembly(), ref hwCapabilities, hwConstructInfo);

                hwCapabilities.SignalInputs = SignalInputs;
                hwCapabilities.MinFreq = 5.5E+7; //5.5 MHz for low band, and this value could change depending on harmonic mixing or external LO setting
                hwCapabilities.MaxFreq = 6.08E+9; //The harmnic numbers for a given LO freq setup can be used to increase the max freq, but 6.08 GHz is the non-harmonic max
                hwCapabilities.HwReportedOptions = new string[] { "BTS", "MSS" }; //hardware reported option which may not be in the confirmed assembly.

                return;
            }

            // The hard-coded path starts from fixed receiver limits and then adds the DIF, trigger
            // and frequency-reference containers.
            SetHWCapabilities(hwCapabilities);

            // populate the DIF container...
            List<DifCapabilitiesContainer> difCapabilities = new List<DifCapabilitiesContainer>(2);

            // Two DIF entries are built: a swept narrow-band one and a wideband one. Their names
            // also become the trigger container's supported DIF list.
            SweptDifCapabilitiesContainer sweptContainer = new SweptDifCapabilitiesContainer();
            this.SetDifCapabilities(sweptContainer,
                    "DIF10",
                    "NarrowBandIF",
                    10E6,
                    200e6);
            difCapabilities.Add(sweptContainer);

            DifCapabilitiesContainer wdifContainer = new DifCapabilitiesContainer();
            this.SetDifCapabilities(wdifContainer,
                    "WBDIF",
                    "WidebandIF",
                    160e6,
                    200e6);
            difCapabilities.Add(wdifContainer);

            hwCapabilities.SetDifCapabilities(difCapabilities);

            //For triggering... for now simulated with FEC's -

            TriggerSource[] PIM_TriggerSources = {  TriggerSource.Immediate,
                                                  TriggerSource.External0,
                                                  TriggerSource.Video,
                                                  TriggerSource.RfBurst
                                               };

            // These limits come out to about 21.47 s holdoff, 10.74 s delay and 327.7 us glitch
            // mask.
            double MaxHoldoff = 21474836475 / 1000000000.0; //taken from the c/min pim containers.
            double MaxDelay = 10737418235 / 1000000000.0;
            double MaxGlitchMask = 327675 / 1000000000.0;
            double MinTriggerLevel = -3.5;
            double MaxTriggerLevel = 3.5;
            double MinRFBlevel = -100;
            double MaxRFBlevel = 100;

            // The list receives one entry for each trigger source that has a case below.
            List<BaseTriggerCapabilities> trigCapabilities = new List<BaseTriggerCapabilities>(PIM_TriggerSources.Length);

            foreach (TriggerSource type in PIM_TriggerSources)
            {
                BaseTriggerCapabilities capabilities = null;
                switch (type)
                {
                    case TriggerSource.Immediate:
                        // Immediate triggers allow holdoff only; delay, level, slope and glitch
                        // mask are marked unsupported.
                        capabilities = new TriggerCapabilities()
                        {
                            DelaySupported = false,
                            GlitchMaskSupported = false,
                            HoldoffSupported = true,
                            HoldoffMin = 0,
                            HoldoffMax = MaxHoldoff,
                            LevelSupported = false,
                            SlopeSupported = false
                        };
                        trigCapabilities.Add(capabilities);

                        break;

                    // External and video triggers share one capability shape: delay, holdoff, a
                    // level of plus or minus 3.5 and slope, with no glitch mask or period.
                    case TriggerSource.External0:
                    case TriggerSource.Video:
                        capabilities = new ExtFrontTriggerCapabilities()
                        {
                            DelaySupported = true,
                            DelayMin = 0,
                            DelayMax = MaxDelay,
                            GlitchMaskSupported = false,
                            HoldoffSupported = true,
                            HoldoffMin = 0,
                            HoldoffMax = MaxHoldoff,
                            LevelSupported = true,
                            LevelMin = MinTriggerLevel,
                            LevelMax = MaxTriggerLevel,
                            PeriodSupported = false,
                            SlopeSupported = true
                        };
                        trigCapabilities.Add(capabilities);
                        break;

                    case TriggerSource.RfBurst:
                        // RF burst is the only source with a glitch mask. It has no holdoff, and
                        // its level range is plus or minus 100.
                        capabilities = new RFBurstTriggerCapabilities()
                        {
                            DelaySupported = true,
                            DelayMin = 0,
                            DelayMax = MaxDelay,
                            GlitchMaskSupported = true,
                            GlitchMaskMin = 0,
                            GlitchMaskMax = MaxGlitchMask,
                            HoldoffSupported = false,
                            LevelSupported = true,
                            LevelMin = MinRFBlevel,
                            LevelMax = MaxRFBlevel,
                            SlopeSupported = true
                        };
                        trigCapabilities.Add(capabilities);
                        break;

                    default:
                        break;
                }
                // Every source in PIM_TriggerSources has a case above, so capabilities is set before
                // this line. A new source added to the array also needs a case.
                capabilities.TrigerName = type.ToString();
            }
            hwCapabilities.SetTriggerCapabilities(trigCapabilities);

            // A single trigger container lists both DIFs and all four sources, and it takes its
            // name from the first DIF.
            TriggerCapabilitiesContainer trigCapability = new TriggerCapabilitiesContainer();

            // set supportedDifs...
            string[] supportedDifs = new string[difCapabilities.Count];
            for (int i = 0; i < difCapabilities.Count; i++)
            {
                supportedDifs[i] = difCapabilities[i].Name;
            }

            trigCapability.SupportedDIFs = supportedDifs;
            trigCapability.SupportedTriggers = PIM_TriggerSources;

            trigCapability.Name = supportedDifs[0];
            hwCapabilities.AddTrigCapabilitiesContainers(trigCapability);

            FrequencyRefCapabilitiesContainer ref_capability = new FrequencyRefCapabilitiesContainer();
            ref_capability.ExtRefPulseCapable = false;
            ref_capability.IsExtRefLockBWPathWideAvailable = true;
            ref_capability.IsExtRefLockBWPathXWideAvailable = false;
            ref_capability.MaxExtRefFreq = 50e6;
            ref_capability.MinExtRefFreq = 1e6;
            // Reference sources are listed only when the receiver controls the reference.
            // Otherwise an empty array is published. The other reference limits are set either
            // way.
            if (m_WillControlReference)
            {
                ref_capability.RefFreqSource = new FrequencyReferenceType[] { FrequencyReferenceType.Internal, FrequencyReferenceType.ExternalPulse, FrequencyReferenceType.ExternalSingle };
            }
            else
            {
                ref_capability.RefFreqSource = new FrequencyReferenceType[] { };
            }

            ref_capability.RefTimebaseDACBitness = 16;
            hwCapabilities.SetFreqRefCapabilitiesContainer(ref_capability);
        }

        /// <summary>
        /// This method test whether PIM supports MIMO mode
        /// It expects future removed this method as it will be applied globally.
        /// </summary>
        public bool IsMimoSupported
        {
            // A plain flag: whatever is set is returned. No capability is derived from it.
            get { return m_IsMimoSupported; }
            set { m_IsMimoSupported = value; }
        }


        /// <summary>
        /// Sets the hardware CapabilitiesContainer
        /// </summary>
        /// <param name="hwCapability"></param>
        private void SetHWCapabilities(HWCapabilitiesContainer hwCapability)
        {
            // The minimum and maximum external reference frequency are both 10 MHz here, which
            // leaves a single allowed value. The DIF path instead reports a 1–50 MHz range through
            // its own container.
            hwCapability.MinFreq = 5.5E+7;
            hwCapability.MaxFreq = 6.08E+9;
            hwCapability.MaxIFBWFlat = 160.0E+6;
            hwCapability.MinIFBWFlat = 1.0E+6;

            hwCapability.MinExtRefFreq = 1e7;
            hwCapability.MaxExtRefFreq = 1e7;

            // Both attenuator ranges are offset by 10 dB from these bounds, giving -20 to 30 dB in
            // 1 dB steps. The maximum RF input level is attmax itself, 20.
            double attmin = -30.0;
            double attmax = 20.0;

            hwCapability.MaxRFInputLevel = attmax;

            hwCapability.MinMechAtten = attmin + 10.0;
            hwCapability.MaxMechAtten = attmax + 10.0;
            hwCapability.MechAttenStep = 1.0;
            hwCapability.MechAttenPresent = false;

            // Only the electronic attenuator is marked present. Its ceiling follows MaxFreq, so it
            // has to be set after MaxFreq above.
            hwCapability.ElecAttenPresent = true;
            hwCapability.EAttenMaxFreq = hwCapability.MaxFreq;
            hwCapability.ElecAttenMinInDB = attmin + 10.0;
            hwCapability.ElecAttenMaxInDB = attmax + 10.0;
            hwCapability.ElecAttenStepInDB = 1.0;

            hwCapability.RFPreampPresent = false;
            hwCapability.UWPreampPresent = false;
            hwCapability.RFPreselectorHWPresent = false;
            hwCapability.TGPresent = false;
            hwCapability.MinIFGain = 0.0;
            hwCapability.MaxIFGain = 0.0;
            hwCapability.DCInputCoupling = false;
            hwCapability.ACInputCoupling = true;

            // MaxIFBWUnflat is determined with instrument state.
            //   Leave unset so that the default value of 0 is used.
        }


        private void SetDifCapabilities(DifCapabilitiesContainer difCapability, string difName, string difType, double maxBw, double maxSampleRate)
        {
               // Fills one DIF container. The name, type and maximum IF bandwidth come from the
               // arguments, and everything else is fixed.
               difCapability.Name = difName;
                difCapability.IFType = difType;
                difCapability.MaxIFBw = maxBw;
                // Minimum and maximum sample rates are both fixed at 30 MHz, the same value
                // MaxSampleRate reports.
                difCapability.MaxSampleRate = 30.0E6;
                difCapability.MinSampleRate = 30.0E6;
                difCapability.MinIQPoints = 16;
                // IQ points are allowed from 16 up to maxIQPoints, and capture samples from 16 up
                // to 2^28. The 64-bit maximum uses the same value.
                difCapability.MaxIQPoints = maxIQPoints;
                difCapability.MinCaptureSamples = 16;
                difCapability.MaxCaptureSamples = maxCaptureSamples;
                difCapability.MaxCaptureSamples64 = maxCaptureSamples;
                string[] supportedAcquisitionRequests = { "IQPairs" };

                difCapability.SupportedAcquisitionRequests = supportedAcquisitionRequests;
                difCapability.SampleRateEnabled = true;

                difCapability.IFFreq = 3e8;

                difCapability.MaxIFGain = 0;
                difCapability.MinIFGain = 0;
                difCapability.IFGainStep = 0;

                difCapability.CapturePlaybackSupported = false;
            
                // IF Path Capabilities
                difCapability.ExtendIfFlatness = false;
                difCapability.IFWideMax = false;

                // Configuration Supported
                String[] supportedChannelFilterShapes = {
                                                        "None",
                                                        "RaisedCosine",
                                                        "RootCosine",
                                                        "ShortNyquist",
                                                        "RootShortNyquist",
                                                        "Gaussian",
                                                        "Custom"
                                                    };
                difCapability.SupportedChannelFilterShapes = supportedChannelFilterShapes;

                String[] supportedStartupFilters = {
                                                        "Flattop", 
                                                        "Gaussian"
                                                   };
                difCapability.SupportedFilterShapes = supportedStartupFilters;

                // Remaining set to defaults / not supported until instruments support
                difCapability.HardwareCorrectionsSupported = false;
                difCapability.DigitalIQOutputBus = "None";

                // Matches the 1.25 factor PreviewIQ uses to turn IF bandwidth into a sample rate.
                difCapability.OverSampleRatio = 1.25;

                difCapability.ADCDitherHighAvailable = false;

                String[] supportedAccumulatorModes = { "Off" };
                difCapability.SupportedAccumulatorModes = supportedAccumulatorModes;

                difCapability.SyncSupported = false;

                String[] supportedCaptureBitPacking = {"None"
                 }; //$NON-NLS-1$
                difCapability.SupportedCaptureBitPacking = supportedCaptureBitPacking;
                // The center-frequency range is slightly inside the 55 MHz to 6.08 GHz receiver
                // limits set in SetHWCapabilities.
                difCapability.MaxCenterFrequency = 6.079999995E9;
                difCapability.MinCenterFrequency = 5.5000005E7;
        }

        public bool IsOpen
        {
            get
            {
                return this.m_open;
            }
        }

        #endregion

        #region IPimDiagAccess Methods
        public bool SetAssemblyHeader(string headerString)
        {
            // The first comma-separated field picks the slot. A header with any other id is
            // ignored, but the method still returns true.
            string id = headerString.Split(new char[] { ',' })[0];

            if (id.Equals(m_HardwareIDForWDIF))
            {
                m_HeaderString[0] = headerString;
            }
            else if (id.Equals(m_HardwareIDForDownConverter))
            {
                m_HeaderString[1] = headerString;
            }

            return true;
        }

        public bool GetAssemblyHeader(out string[] headerString)
        {
            // The stored array itself is handed out, so a caller that writes into it changes the
            // headers this instance keeps.
            headerString = m_HeaderString;
            return true;
        }

        public string AssemblyHeaderName
        {
            get { return "Receiver"; }
        }

        public List<TargetAssembly> GetAssembliesInformation()
        {
            // Always an empty list; no assemblies are described in simulation.
            return new List<TargetAssembly>();
        }

        public bool SetChassisID(UInt16 usbID, string serialNumber, string description)
        {
            return true;
        }

        public void WriteEECalFileDirect(int fileN, int[] newData)
        {
            // do nothing
        }

        public void ReadEECalFileDirect(int fileN, out int[] newData)
        {
            // do nothing
            newData = null;
        }

        public void ClearCalFile(int fileN)
        {
            // do nothing
        }

        public void ReloadCalData()
        {
            //do nothing
        }

        public void WriteCalFile(int fileN)
        {
            // The file name is the bare file number in the current directory. Nothing is written
            // if that number has no table in memory.
            string filePath = Directory.GetCurrentDirectory() + "\\" + fileN.ToString();
            if (CalData.ContainsKey(fileN))
            {
                PimVirtualModuleUtility.WriteCalFile(filePath, CalData[fileN]);
            }
        }

        public void ReadCalFile(int fileN)
        {
            string filePath = Directory.GetCurrentDirectory() + "\\" + fileN.ToString();
            if (File.Exists(filePath))
            {
                // A successful read replaces any in-memory table for this number, or adds one. A
                // missing file leaves memory unchanged.
                PimVirtualModuleUtility.ReadCalFile(filePath, out double[] values);

                if (CalData.ContainsKey(fileN))
                {
                    CalData[fileN] = values;
                }
                else
                {
                    CalData.Add(fileN, values);
                }
            }
        }

        public bool SetCalFileValue(int fileN, int index, double value)
        {
            if (CalData.ContainsKey(fileN))
            {
                // An index past the end grows the table to index + 1. The old values are copied
                // and the gap stays zero. Example: 3 values with index 5 gives length 6, and
                // indices 3 and 4 are 0.
                if (CalData[fileN].Length < index + 1)
                {
                    double[] newValues = new double[index + 1];
                    CalData[fileN].CopyTo(newValues, 0);
                    newValues[index] = value;
                    CalData.Remove(fileN);
                    CalData.Add(fileN, newValues);
                }
                else
                {
                    CalData[fileN][index] = value;
                }
            }
            else
            {
                // An unknown file number creates a new table just long enough for the index, with
                // every other entry zero.
                double[] newValues = new double[index + 1];
                newValues[index] = value;
                CalData.Add(fileN, newValues);
            }
            return true;
        }

        public bool SetCalFileRangeValue(int fileN, int startindex, int endindex, double[] values)
        {
            if (CalData.ContainsKey(fileN))
            {
                // Growth here is to endindex + 1 values, but SetRangeValues writes only startindex
                // up to endindex - 1. Example: start 2, end 5 writes indices 2–4 into a table of
                // length 6.
                if (CalData[fileN].Length < endindex + 1)
                {
                    double[] newValues = new double[endindex + 1];
                    CalData[fileN].CopyTo(newValues, 0);
                    CalData.Remove(fileN);
                    CalData.Add(fileN, newValues);
                    this.SetRangeValues(fileN, startindex, endindex, values);
                }
                else
                {
                    this.SetRangeValues(fileN, startindex, endindex, values);
                }
            }
            else
            {
                // An unknown file starts as a zeroed table before the range is written.
                double[] newValues = new double[endindex + 1];
                CalData.Add(fileN, newValues);
                this.SetRangeValues(fileN, startindex, endindex, values);
            }
            return true;
        }

        public bool GetCalFileValue(int fileN, int index, out double value)
        {
            if (CalData.ContainsKey(fileN))
            {
                // An index past the end, or an unknown file, yields 0 and still returns true, so
                // callers cannot tell a stored zero from a missing value.
                if (CalData[fileN].Length > index)
                {
                    value = CalData[fileN][index];
                }
                else
                {
                    value = 0;
                }
            }
            else
            {
                value = 0;
            }
            return true;
        }

        public bool GetCalFileRangeValue(int fileN, int startindex, int endindex, out double[] values)
        {
            // The range is end-exclusive. A known file's values come from the utility, which
            // replaces this preallocated array through its out parameter.
            values = new double[endindex - startindex];
            if (CalData.ContainsKey(fileN))
            {
                    PimVirtualModuleUtility.GetRangeValues(CalData[fileN], startindex, endindex, out values);
            }
            else
            {
                for (int i = startindex; i < endindex; i++)
                {
                    values[i - startindex] = 0;
                }
            }
            return true;
        }

        public IDictionary<int, string> GetAlignments(bool userOnly)
        {
            Dictionary<int, string> alignments = new Dictionary<int, string>();
            // Two fixed alignment names are returned, whatever the value of userOnly.
            alignments.Add(1, "FirstReceiverCal");
            alignments.Add(2, "SecondReceiverCal");

            return alignments;
        }

        public IDictionary<int, AlignmentInstanceInformation> GetAlignmentInfos(bool userOnly)
        {
            Dictionary<int, AlignmentInstanceInformation> alignments = new Dictionary<int, AlignmentInstanceInformation>();
            alignments.Add(1, new AlignmentInstanceInformation()
            {
                AlignmentID = Enum.GetValues(typeof(CalIDs_Receiver)).Length + 1,//	ID for the alignment
                AlignmentGroup = "Corrections",//	used when grouping all alignments
                IsAlignNowAll = false,//	whether the alignment should run when 'align now all' is invoked
                IsPowerUpAlign = false,//	whether the alignment should run when PowerUp alignments are invoked
                IsFactoryOnly = false,//	whether the alignment is intended for factory environment use
                ValidTemperatureChange = 65.0,//	the maximum temperature difference that allows previous data to be used
                ValidTimeChange = TimeSpan.MaxValue,//	the maximum time difference that allows previous data to be used
                AlignmentName = "TemperatureCorrections",//	name of the alignment
                Pim = this,//	reference to IPim object
                Setup = 0,//	setup number is not applicable
            });

            return alignments;
        }

        public bool RunSingleAlignment(int calId, int setup)
        {
            // No alignment is ever run in simulation.
            return false;
        }

        public void GetTimeandTemperatureOfAlignment(int calId, out double temperature, out DateTime time)
        {
            // Sentinel values that mean no alignment has been recorded.
            temperature = -999.0;
            time = DateTime.MinValue;
        }

        public bool IsFpgaReprogramable(int boardIndex)
        {
            return true;
        }

        public void FpgaReprogram(int boardIndex, string srcFile)
        {
            // do nothing
        }

        public bool FpgaReprogram(string hardwareId, string srcFile)
        {
            return true;
        }

        public string GetFPGAVersionCode(int boardIndex)
        {
            return "00.00.00.00";
        }

        public string GetFpgaFileExtension()
        {
            return "xsvf";
        }
        #endregion

        #region IPimAccess Methods
        public IPimLatchAccess GetLatch(string latchName)
        {
            // GetSupportedLatchNames has to run first, because it builds m_LatchContainer. The
            // lookup key is built from the name alone, and an unknown name throws
            // KeyNotFoundException.
            return m_LatchContainer[new LatchDef(latchName)];
        }

        public IEnumerable<int> GetSupportedCalFiles()
        {
            return null;
        }

        public IEnumerable<string> GetSupportedLatchNames()
        {
            // The latches are built once, on first call, from RegDefs.
            if (m_LatchContainer == null)
            {
                PimVirtualModuleUtility.GetLatches(ref m_LatchContainer, RegDefs);
            }
            return from k in m_LatchContainer.Keys select k.Name;
        }

        public IDictionary<string, double> GetAllTestPoints()
        {
            Dictionary<string, double> abusMeasDict = new Dictionary<string, double>();
            // Node names come back as one comma-joined string. Each name is measured once, and a
            // repeated name would make Add throw.
            string[] abusNodeNames = PimVirtualModuleUtility.GetABusNodeNames(typeof(ReceiverABusNode)).Split(',');
            for (int i = 0; i < abusNodeNames.Length; i++)
            {
                // The extra arguments to MeasureABus are fixed; only the name and the first
                // returned value matter.
                abusMeasDict.Add(abusNodeNames[i], this.MeasureABus(abusNodeNames[i], 800, 1, 0, 1)[0]);
            }

            return abusMeasDict;
        }

        public double MeasureTestPoint(string Name)
        {
            return this.MeasureABus(Name, 800, 1, 0, 1)[0];
        }

        public double GetTemperatorSensorShadowValue(string thermometerName)
        {
            return 20;
        }
        #endregion
        #endregion

        #region Public Hidden methods in Pim

        public ArrayList GetHardwareStatistics()
        {
            // Reads the stored statistics as comma-separated text and pairs each value with the
            // label at the same position, prefixed with "Receiver ".
            string[] strStatistics = PimVirtualModuleUtility.GetHardwareStatisticsList(Directory.GetCurrentDirectory()+"\\ReceiverHardwareStatistics.txt").Split(',');
            ArrayList statisticsList = new ArrayList();
            for (int i = 0; i < strStatistics.Length; i++)
            {
                statisticsList.Add("Receiver " + HardwareStatisticsList[i] + strStatistics[i]);
            }
            return statisticsList;
        }

        public void StoreHardwareStatistics()
        {
            // Writes next to the file GetHardwareStatistics reads, in the current working
            // directory.
            string FileName = Directory.GetCurrentDirectory() + "\\ReceiverHardwareStatistics.txt";
            this.StoreHardwareStatisticsList(FileName);
        }

        public void DefaultHardwareStatistics(ResetHardwareStats arg)
        {
            // Not implemented...
        }

        #endregion

        #region IPROG methods
        public Hashtable GetCalFileMap(int pimCalFileOffsetMinimum, string prefix)
        {
            return null;
        }

        public List<int> GetCalFileIds(int pimCalFileOffsetMinimum, string prefix)
        {
            return null;
        }

        public int GetCalFileSize(int calFileNumber)
        {
            return 0;
        }

        public void SetValueInCalibration(string cmd, double input)
        {
            return;
        }

        public double GetValueInCalibration(string cmd)
        {
            return 0.0;
        }

        public void ClearCalOverrides()
        {
            return;
        }

        public string GetAlignmentFileHistoryName()
        {
            return "AlignmentHistory_M9430A_US00000SIM.txt";
        }
        #endregion

        #region Module Test
        public bool RunSelfTest(string logFileName, bool closeLog)
        {
            //not supported for E660
            return false;
        }
        #endregion

        #region Protected methods

        public void SimulateDummyData(DSPSignal destination)
        {
            // Copies the ten test values directly, starting at the buffer offset. They form five
            // I/Q pairs whatever the requested point count. The element type is checked so that
            // float buffers get converted values.
            int destinationIndex = destination.Data.Offset;

            for (int index = 0; index < SIMULATED_TEST_DATA_SIZE; index++)
            {
                if (destination.Data.DataType == Agilent.SAPhysics.DSPSignal.DataType.Double)
                {
                    destination.Data.Buffer.SetValue(TESTDATA[index], destinationIndex + index);
                }
                else
                {
                    destination.Data.Buffer.SetValue((float)TESTDATA[index], destinationIndex + index);
                }
            }
        }

        public void SimulateSignalGenerator(DSPSignal destination, bool cw, int numberOfPoints, double ifBandwidth)
        {
            double scale = 1e-8;
            double outputVoltage = 1e-8;

            if (cw)
            {
                scale = 0.0707107;
                outputVoltage = scale;
            }

            int destinationIndex = destination.Data.Offset;

            for (int index = 0; index < numberOfPoints; index++)
            {
                if (destination.Data.DataType == Agilent.SAPhysics.DSPSignal.DataType.Double)
                {
                    destination.Data.Buffer.SetValue(scale, destinationIndex + index * 2);
                    destination.Data.Buffer.SetValue(outputVoltage, destinationIndex + (index * 2 + 1));
                }
                else
                {
                    destination.Data.Buffer.SetValue((float)scale, destinationIndex + index * 2);
                    destination.Data.Buffer.SetValue((float)outputVoltage, destinationIndex + (index * 2 + 1));
                }

            }

            // Noise is always added to the generated signal over the same number of pairs.
            this.ApplySimulatedNoise(destination, ifBandwidth, numberOfPoints);
        }

        /// <summary>
        /// Supports two text layouts and returns the number of complete I/Q pairs read. A missing
        /// file or any parse error falls back to the ten-value test pattern.
        /// </summary>
        public int SimulateFromFile(DSPSignal destination, string filePath, int numberOfPoints, double ifBandwidth, bool addNoise)
        {
            int pointsRead = 0;
            if (File.Exists(filePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(filePath))
                    {
                        int destinationIndex = destination.Data.Offset;

                        string line = sr.ReadLine();
                        char[] separator = { };
                        string[] words = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);

                        // If using the reference file from the SA ServersideUnitTestAutomationPins directory
                        if (words.Length > 1)
                        {
                            // A first line with several tokens holds the whole record: the first
                            // token is skipped and the rest are I/Q values in order. At most 2 x
                            // numberOfPoints values are copied, and an odd count drops the last
                            // half-pair from the returned total.
                            int pointsAcquired = Math.Min(numberOfPoints * 2, words.Length - 1);
                            for (int i = 0; i < pointsAcquired; ++i)
                            {
                                if (destination.Data.DataType == Agilent.SAPhysics.DSPSignal.DataType.Double)
                                {
                                    destination.Data.Buffer.SetValue(double.Parse(words[i + 1]), destinationIndex + i);
                                }
                                else
                                {
                                    destination.Data.Buffer.SetValue(float.Parse(words[i + 1]), destinationIndex + i);
                                }
                            }
                            pointsRead = pointsAcquired / 2;
                        }
                        else
                        {
                            // Otherwise the first line holds only the period, and each following
                            // line gives one point. Reading stops at numberOfPoints or at end of
                            // file.
                            while (pointsRead < numberOfPoints && (line = sr.ReadLine()) != null)
                            {
                                // Blank lines are skipped and not counted as points.
                                if (!line.Equals(""))
                                {
                                    words = line.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                    if (destination.Data.DataType == Agilent.SAPhysics.DSPSignal.DataType.Double)
                                    {
                                        destination.Data.Buffer.SetValue(double.Parse(words[0]), destinationIndex + (pointsRead * 2));
                                    }
                                    else
                                    {
                                        destination.Data.Buffer.SetValue(float.Parse(words[0]), destinationIndex + (pointsRead * 2));
                                    }

                                    // Q is the second token on the same line when there is one.
                                    // Otherwise it is read from the next line on its own.
                                    if (words.Length == 2)
                                    {
                                        if (destination.Data.DataType == Agilent.SAPhysics.DSPSignal.DataType.Double)
                                        {
                                            destination.Data.Buffer.SetValue(double.Parse(words[1]), destinationIndex + (pointsRead * 2 + 1));
                                        }
                                        else
                                        {
                                            destination.Data.Buffer.SetValue(float.Parse(words[1]), destinationIndex + (pointsRead * 2 + 1));
                                        }
                                    }
                                    else
                                    {
                                        // If that next line is missing, Trim throws, and the catch
                                        // below replaces the data with the dummy pattern.
                                        line = sr.ReadLine();
                                        if (destination.Data.DataType == Agilent.SAPhysics.DSPSignal.DataType.Double)
                                        {
                                            destination.Data.Buffer.SetValue(double.Parse(line.Trim()), destinationIndex + (pointsRead * 2 + 1));
                                        }
                                        else
                                        {
                                            destination.Data.Buffer.SetValue(float.Parse(line.Trim()), destinationIndex + (pointsRead * 2 + 1));
                                        }
                                    }
                                    ++pointsRead;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After a failure, pointsRead keeps whatever was counted before the exception,
                    // even though the buffer start is overwritten with dummy data.
                    PhysicsTrace.TraceException("SimulateFromFile", ex);
                    this.SimulateDummyData(destination);
                }
            }
            else
            {
                // A missing file is reported through the error builder and not thrown, so the
                // acquisition still completes, with 0 points read.
                HadsErrorBuilder.Instance.insertError(ReportEnumType.INSTRUMENT_SPECIFIC, "IQPairsAlgorithm.SimulateFromFile() - No file exists at specified file path");
                this.SimulateDummyData(destination);
            }

            // Noise covers the full requested count even when fewer points were read, so the
            // unread tail receives noise only.
            if (addNoise)
            {
                this.ApplySimulatedNoise(destination, ifBandwidth, numberOfPoints);
            }

            return pointsRead;
        }

        #endregion

        #region Private methods

        private void ApplySimulatedNoise(DSPSignal destination, double ifBandwidth, int numberOfPoints)
        {
            // The noise scale grows with the square root of the bandwidth. Example: 10 MHz gives
            // sqrt(1e7) x 2e-8, about 6.3e-5 V, so each sample shifts by at most about 4.5e-5.
            double vn = System.Math.Sqrt(ifBandwidth) * NOISE_VOLT_DENSITY;
            int destinationIndex = destination.Data.Offset;
            // The buffer is cast to a double or float array, so it has to be a plain array of the
            // declared data type.
            if (destination.Data.DataType == Agilent.SAPhysics.DSPSignal.DataType.Double)
            {
                double[] buffer = (double[])destination.Data.Buffer;
                for (int i = 0; i < numberOfPoints * 2; i++)
                {
                    buffer[destinationIndex++] += GenerateRandomNoise(vn);
                }
            }
            else
            {
                float[] buffer = (float[])destination.Data.Buffer;
                for (int i = 0; i < numberOfPoints * 2; i++)
                {
                    buffer[destinationIndex++] += (float)GenerateRandomNoise(vn);
                }
            }
        }

        private double GenerateRandomNoise(double noiseVoltage)
        {
            // u1 is uniform in [-1, 1). The sign is split off and then multiplied back, so the
            // result is uniform between -0.7071 and +0.7071 times the noise voltage.
            double u1 = 2 * (this.m_RandomNumberGenerator.NextDouble() - .5);
            double negativeOrPositive = 0.0;

            if (u1 < 0)
            {
                negativeOrPositive = -1.0;
                u1 = Math.Abs(u1);
            }
            else
            {
                negativeOrPositive = 1.0;
            }

            return 0.7071 * noiseVoltage * u1 * negativeOrPositive;
        }

        private double[] MeasureABus(string Name, int SamplePeriod, int Averages, int Ignore, int Points)
        {
            double[] VoltageFreqArray = {
                -5.3, 5.4, 5.4, 5.4, -5.3, 6.5, -5.3, 15.0, 15.0, 15.0, -15.0, -15.0, -15.0,
                3.6, 3.6, 3.6, 50.0, 3.6, 12.0, 3.3, 12.0, 3.3, 3.3, 12.0, 3.0, 5.0, 5.0,
                15.0, 3.3, 5.0, 4.8, 0.0, 1.2, -15.0, 3.3, 3.3, 5.0, 5.0, -3.3, 50.0, 40.0 };
            // Only the node name affects the result. The fixed value table and the node enum are
            // passed to the utility, which picks the value for that name.
            return PimVirtualModuleUtility.MeasureABusValue(Name, VoltageFreqArray, typeof(ReceiverABusNode));
        }

        /// <summary>
        /// This method stores various settings of the hardware in the given file
        /// </summary>
        /// <param name="FileName">Filename to save hardware setting in</param>
        private void StoreHardwareStatisticsList(string FileName)
        {
            try
            {
                using FileStream fs = File.OpenWrite(FileName);
                // Each counter writes the first two of its four BitConverter bytes, and the two
                // doubles write all eight. That gives 9 x 2 + 2 x 8 = 34 bytes in the order of
                // HardwareStatisticsList.
                fs.Write(BitConverter.GetBytes(this.m_CalSwitch), 0, 2);
                fs.Write(BitConverter.GetBytes(this.m_FixedAtten), 0, 2);
                fs.Write(BitConverter.GetBytes(this.m_CouplingSwitch), 0, 2);
                fs.Write(BitConverter.GetBytes(this.m_AttenA2dB), 0, 2);
                fs.Write(BitConverter.GetBytes(this.m_AttenB2dB), 0, 2);
                fs.Write(BitConverter.GetBytes(this.m_Atten6dB), 0, 2);
                fs.Write(BitConverter.GetBytes(this.m_Atten10dB), 0, 2);
                fs.Write(BitConverter.GetBytes(this.m_Atten20dB), 0, 2);
                fs.Write(BitConverter.GetBytes(this.m_Atten30dB), 0, 2);
                fs.Write(BitConverter.GetBytes(this.m_DateTimeRefClockOutput), 0, 8);
                fs.Write(BitConverter.GetBytes(this.m_TempRefClockOutput), 0, 8);
                fs.Close();
            }
            catch (Exception ex)
            {
                // Any write failure is wrapped with the original exception as the inner exception.
                throw new Exception("Exception caught store hardware statistics.", ex);
            }
        }

        /// <summary>
        /// returns a string array of valid thermometer names
        /// </summary>
        /// <returns></returns>
        public string[] GetListOfThermometers()
        {
            // The array itself is returned, not a copy.
            return m_ListOfThermometers;
        }

        private void SetRangeValues(int fileN, int startindex, int endindex, double[] values)
        {
            // endindex is exclusive, and values is read from index 0. values needs at least
            // endindex - startindex entries and the table at least endindex.
            for (int i = startindex; i < endindex; i++)
            {
                CalData[fileN][i] = values[i - startindex];
            }
        }

        #endregion

        #region Enums
        // These values are taken from watchropigrw logs.
        public enum ReceiverABusNode
        {
            N5_3VA_R,
            P5_4VA_A,
            P5_4VA_R,
            P5_4VA_S,
            N5_3VA_A,
            P6_5VA_R,
            N5_3VA_S,
            P15VA_R,
            P15VA_A,
            P15VA_S,
            N15VA_R,
            N15VA_S,
            N15VA_A,
            P3_6VA_R,
            P3_6VA_S,
            P3_6VA_A,
            TEMP_SENSOR,
            P3_6VA_REF,
            P12V_PXI,
            P3_3V_PXI,
            Current_12V_PXI_2,
            Current_3_3V_PXI_1,
            Current3_3V_PXI_2,
            Current12V_PXI_1,
            DC_P3_3VD_2LO_PLL,
            DC_P5VA_2LO_VCCCP_PLL,
            DC_P5VA_2LO_VCC1_PLL,
            DC_P15VA_DIV3,
            DC_P3_3VD_FPGA,
            DC_FROM_PWR,
            DC_P4_8VA_RF_DEC,
            DC_GND,
            DC_P1_2VD_FPGA,
            DC_N15VA_DIV3,
            DC_P3_3VD_1LO_PLL,
            DC_P3_3VA_1LO_PLL,
            DC_P5VA_1LO_CP,
            DC_2LO_PWR,
            DC_N3_3VA,
            DC_A_TEMP
        }
        #endregion
        #region Power Acquisition

        public bool PreviewPowerAcquisition(PowerAcquisitionParameters parameters,
           bool previewOnly,
           out PowAcqResolvedSettings resolvedSettings)
        {
            // Returns true when the chosen path keeps evenly spaced samples. Both the BW-limit
            // path and the no-decimation path return false.
            bool evenSamples = true;
            double acquisitionBW, sampleRate;
            int decimation;

            PowerAcquisitionParameters input = parameters;
            RBWType filterShape = input.FilterShape;
            acquisitionBW = input.AcquisitionBW;
            int points = input.AcquisitionPoints;
            // Guards the interval count so that one or zero points still divide by one interval.
            int pointsminus1 = points > 1 ? points - 1 : 1;

            double acquisitionTime = input.AcquisitionTime;
            double maxIFBW = 200e6;
            double oversample = 1.25;
            double oversample8 = 4.0;
            double maxBw = 160e6;

            // tempRate is the output point rate. numerator is how many of those fit into the 200
            // MHz maximum rate, and dacRate is that many times tempRate. Example: 101 points in 1
            // ms gives tempRate 1e5, numerator 2000, dacRate 2e8 and origCalcBw 1.6e8.
            double tempRate = pointsminus1 / acquisitionTime;
            int numerator = (int)Math.Floor(maxIFBW / tempRate);
            double dacRate = numerator * tempRate;
            double origCalcBw = dacRate / oversample;
            FilterShapeSelect filterType = FilterShapeSelect.NONE;
            sampleRate = dacRate;
            decimation = numerator;
            double alpha = 0.5;
            int resultPoints;

            // A bandwidth above 160 MHz is clamped to 160 MHz at the full 200 MHz rate with no
            // decimation.
            if (acquisitionBW > maxBw)
            {
                evenSamples = false;
                sampleRate = maxIFBW;
                acquisitionBW = maxBw;
                decimation = 1;
            }
            else
            {
                // A zero numerator, for example from a zero acquisition time giving an infinite
                // tempRate, falls back to the same full-rate settings.
                if (numerator <= 0)
                {
                    evenSamples = false;
                    sampleRate = maxIFBW;
                    acquisitionBW = maxBw;
                    decimation = 1;
                }
                else
                {
                    double filterOversample;
                    // Flat, Gaussian and any unknown shape use a Gaussian filter with 4x
                    // oversampling. Only FftFlat uses a flattop filter at 1.25x.
                    switch (filterShape)
                    {
                        case RBWType.Flat:
                            filterType = FilterShapeSelect.GAUSSIAN;
                            filterOversample = oversample8;
                            break;
                        case RBWType.Gaussian:
                            filterType = FilterShapeSelect.GAUSSIAN;
                            filterOversample = oversample8;
                            break;
                        case RBWType.FftFlat:
                            filterType = FilterShapeSelect.FLATTOP;
                            filterOversample = oversample;
                            break;
                        default:
                            filterType = FilterShapeSelect.GAUSSIAN;
                            filterOversample = oversample8;
                            break;
                    }
                    // A bandwidth wider than dacRate/1.25 is clamped to that value with no channel
                    // filter.
                    if (acquisitionBW > origCalcBw)
                    {
                        evenSamples = false;
                        filterType = FilterShapeSelect.NONE;
                        sampleRate = dacRate;
                        acquisitionBW = origCalcBw;
                    }
                    else
                    {
                        double filterBwInv = acquisitionBW * filterOversample;
                        // A Flat request whose 4x-oversampled bandwidth exceeds dacRate keeps the
                        // Gaussian filter at dacRate when bw/0.387 still fits. Example: 60 MHz
                        // gives 240 MHz > 200 MHz but about 155 MHz < 200 MHz.
                        if (filterShape == RBWType.Flat && filterBwInv > dacRate && acquisitionBW / 0.387 < dacRate)
                        {
                            evenSamples = true;
                            sampleRate = dacRate;
                        }
                        else
                        {
                            if (filterBwInv > dacRate)
                            {
                                // Otherwise an oversampled bandwidth above dacRate switches to
                                // raised cosine at dacRate. Example: 100 MHz at a dacRate of 200
                                // MHz gives alpha = 1 - 0.5 = 0.5.
                                evenSamples = true;
                                filterType = FilterShapeSelect.RAISEDCOS;
                                sampleRate = dacRate;
                                double newBw = acquisitionBW / dacRate;
                                alpha = 1.0 - newBw;
                            }
                            else
                            {
                                // The normal path decimates just enough to cover the oversampled
                                // bandwidth. Example: 1 MHz FftFlat needs 1.25 MHz / 1e5 = 12.5,
                                // rounded up to 13, giving a sample rate of 1.3 MHz.
                                decimation = (int)Math.Ceiling(acquisitionBW * filterOversample / tempRate);
                                if (decimation < 1) { decimation = 1; }
                                sampleRate = decimation * pointsminus1 / acquisitionTime;
                            }
                        }
                    }
                }
            }

            // Time and sample count are recomputed from the final decimation. Example: 13 x 100 /
            // 1.3e6 = 1 ms and 13 x 101 = 1313 samples. In the clamped paths decimation is 1, so
            // the time becomes intervals / 200 MHz.
            acquisitionTime = decimation * pointsminus1 / sampleRate;
            resultPoints = decimation * points;

            resolvedSettings.AcquisitionBW = acquisitionBW;
            resolvedSettings.AcquisitionTime = acquisitionTime;
            resolvedSettings.AcquisitionPoints = points;
            resolvedSettings.SampleRate = sampleRate;
            resolvedSettings.Samples = resultPoints;
            resolvedSettings.Decimation = decimation;
            resolvedSettings.ChanFilterShape = filterType;
            resolvedSettings.ChanFilterBW = acquisitionBW;
            resolvedSettings.ChanFilterAlpha = alpha;
            return evenSamples;
        }

        public SacqReturnCODE SetupSignalPathForPowerAcquistion(PowerAcquisitionParameters inputs,
                                                        PowAcqResolvedSettings resolvedSettings,
                                                        AbortHandler abortHandler)
        {
            // Stored before the abort check, and read later by the retrieve call.
            m_PowAcqResolvedSettings = resolvedSettings;
            m_PowAcqInputs = inputs;

            //  Check for aborts/errors.
            if (abortHandler.abortRequested()) { return SacqReturnCODE.ErrorAbortRequest; }

            return SacqReturnCODE.NoError;
        }

        public SacqReturnCODE SetupAcquisitionHWForPowerAcquisition(int acquisitionID, AbortHandler abortHandler)
        {
            if (abortHandler.abortRequested())
            {
                acquisitionID = 0;
                return SacqReturnCODE.ErrorAbortRequest;
            }
            return SacqReturnCODE.NoError; // nothing to do
        }

        public SacqReturnCODE ArmPowerAcquisition(int acquisitionID, AbortHandler abortHandler)
        {
            if (abortHandler.abortRequested())
            {
                acquisitionID = 0;
                return SacqReturnCODE.ErrorAbortRequest;
            }
            return SacqReturnCODE.NoError; // nothing to do
        }

        public SacqReturnCODE RetrievePowerAcquisitionResults(int acquisitionID, SacqBucketResult result, AbortHandler abortHandler)
        {
            if (abortHandler.abortRequested())
            {
                acquisitionID = 0;
                return SacqReturnCODE.ErrorAbortRequest;
            }
            // Unlike the IQ path, there is no Dummy case here, so a dummy location gets the
            // constant power pattern below.
            switch (m_PowAcqInputs.DataSourceLocationType)
            {
                case LocationType.SimulatedData:
                    bool cw = m_PowAcqInputs.DataSourceSimulationType == SimulationType.CW;
                    this.SimulateSignalGenerator(result.Signal, cw, m_PowAcqResolvedSettings.Samples, m_PowAcqResolvedSettings.ChanFilterBW);
                    break;
                case LocationType.File:
                    bool addNoise = m_PowAcqInputs.DataSourceSimulationType == SimulationType.File;
                    // For file data the stored sample count is replaced with the pairs actually
                    // read.
                    m_PowAcqResolvedSettings.Samples = this.SimulateFromFile(result.Signal, m_PowAcqInputs.DataSourceLocation, m_PowAcqResolvedSettings.Samples, m_PowAcqResolvedSettings.ChanFilterBW, addNoise);
                    break;
                default:
                    this.SimulateDummyDataForPowerAcquisition(result.Signal);
                    break;
            }
            return SacqReturnCODE.NoError;
        }

        public void SimulateDummyDataForPowerAcquisition(DSPSignal destination)
        {

            int destinationIndex = destination.Data.Offset;
            // Writes 10 x Decimation copies of one test value. Example: decimation 13 fills 130
            // buffer values.
            for (int index = 0; index < SIMULATED_TEST_DATA_SIZE * m_PowAcqResolvedSettings.Decimation; index++)
            {
                destination.Data.Buffer.SetValue(TESTDATA[3], destinationIndex + index);
            }
        }

        /// <summary>
        /// Return trigger adjustments.  The PIM is expected to return a best estimate of the time, in seconds, between the
        /// start of a capture and the ability to service a request from a peripheral to trigger that acquisition.  The value
        /// must be rounded down.
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <param name="segment">Peripheral's reference to the segment (obtained from the PIM earlier) in which the capture data
        /// will be stored.</param>
        /// <param name="settings">Peripheral's reference to the settings object (obtained from the PIM earlier) that describes
        /// the capture and playback and which will need this adjustment later.</param>
        /// <param name="trigOffset0"></param>
        /// <param name="trigOffset1"></param>
        public void GetTriggerAdjustments(int channelIndex, object segment, object settings, out double trigOffset0, out double trigOffset1)
        {
            // No trigger latency is modeled; both offsets are always zero.
            trigOffset0 = trigOffset1 = 0;
        }

        #endregion //PowerAcquistion
        #region List Sequence
        public void StartSignalAcquisition(int acqID, AbortHandler abortHandler)
        {
            // The three states are cleared first, so the next changes in this sequence are
            // reported as changes to listeners.
            SignalTriggeredState(false);
            SignalWaitForTriggerState(false);
            SignalWaitingToArmTriggerState(false);

            // Tells the caller the sequence is prepared. This requires InitiateSignalAcquisition
            // to have stored a non-null callback.
            m_SequencePreparedDelegate(null, null);

            // Pulses waiting-to-arm on and off, so listeners see both transitions even though
            // nothing is armed.
            SignalWaitingToArmTriggerState(true);
            SignalWaitingToArmTriggerState(false);

            // count the number of acquisitions
            int triggerCount = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);

            // if any of the acquisitions have non-immediate triggers defined, wait in the armed loop
            for (int i = 0; i < triggerCount; i++)
            {
                // One acquisition with a trigger other than Immediate or FreeRun is enough to
                // enter the wait-for-trigger state, and the scan stops there.
                if (m_Config.Acquisitions[i].TriggerConfig.TriggerType != TriggerSource.Immediate && m_Config.Acquisitions[i].TriggerConfig.TriggerType != TriggerSource.FreeRun)
                {
                    SignalWaitForTriggerState(true);
                    return;
                }
            }
        }

        public void CheckCaptureMemoryUsage(ListSequenceParameters parameters, object listSeqConfig_obj)
        {
            ulong capturedMemory = 0;
            SacqListSeqConfig config = (listSeqConfig_obj as SacqListSeqConfig);
            // The budget is 1 GiB less 4 KiB (1073737728 samples).
            ulong availableMemory = 1024 * 1024 * 1024 - 4 * 1024;
            for (int i = 0; i < config.NumAcquisitions; i++)
            {
                int numberOfAcqPoints = config.Acquisitions[i].AdjustedPoints;
                //capture memory is consumed in powers of 2 for each measurement
                capturedMemory += (ulong)(Math.Pow(2, Math.Ceiling(Math.Log(numberOfAcqPoints, 2))));
                // Each acquisition's points are rounded up to a power of two before adding.
                // Example: 1000 points take 1024. The exception names the first acquisition,
                // counted from one, that overflows the budget.
                if (capturedMemory > availableMemory)
                {
                    throw new Exception(String.Format("Sequence requires more capture memory than is available at acquisition {0}.", i+1));
                }
            }

        }

        public void FreeCaptureMemorySegment(object segment)
        {
            throw new NotSupportedException();
        }

        public object AllocateCaptureMemorySegment(int numberOfAcqPoints)
        {
            throw new NotSupportedException();
        }

        public SacqReturnCODE RetrieveSignalAcquisitionResults(int acqID, AbortHandler abortHandler)
        {
            SacqReturnCODE ret = SacqReturnCODE.NoError;
            int acqCount = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
            // if any of the acquisitions have non-immediate triggers defined, signal that the trigger occurred
            for (int i = 0; i < acqCount; i++)
            {
                // Mirrors the check in StartSignalAcquisition: leaves the wait state and fires the
                // triggered callback once when any acquisition uses a real trigger.
                if (m_Config.Acquisitions[i].TriggerConfig.TriggerType != TriggerSource.Immediate && m_Config.Acquisitions[i].TriggerConfig.TriggerType != TriggerSource.FreeRun)
                {
                    SignalWaitForTriggerState(false);
                    SignalTriggeredState(true);
                    break;
                }
            }

            // next is a running index over all power accumulations in every acquisition. Example:
            // 2 accumulations then 3 fill DefaultData[0..4].
            int next = 0;

            // this signals that we're done acquiring data so the forms code can unwedge itself
            m_Result.ActualIFType = IFTypes.Narrow;
            m_Result.ADCOverRange = false;

            for (int i = 0; i < acqCount; ++i)
            {
                SacqListSeqAcqResult acqres = m_Result.Acquisitions[i];
                SacqListSeqAcqConfig acqconfig = m_Config.Acquisitions[i];
                acqres.PreviewOnly = false;
                acqres.AcquiredPoints = acqconfig.AcquisitionPoints;
                // Bandwidth and period come from the same IFBW-or-sample-rate rule. Example: IFBW
                // 0 and rate 10 MHz give 8 MHz and 100 ns.
                acqres.ActualIFBW = PreviewIfBandwidth(acqconfig.IFBW, acqconfig.SampleRate);
                acqres.ActualSamplePeriod = 1.0 / ComputeSampleRate(acqconfig.IFBW, acqconfig.SampleRate);
                for (int j = 0; j < m_Config.Acquisitions[i].NumPowerAccumulations; j++)
                {
                    double actualIFBW = PreviewIfBandwidth(m_Config.Acquisitions[i].PowerAccumulations[j].IFBW, m_Config.Acquisitions[i].PowerAccumulations[j].SampleRate);
                    m_Result.Acquisitions[i].PwrAccResults[j].ActualIFBW = actualIFBW;
                    double sampleRate = ComputeSampleRate(m_Config.Acquisitions[i].PowerAccumulations[j].IFBW,
                            m_Config.Acquisitions[i].PowerAccumulations[j].SampleRate);
                    double actualSamplePeriod = 1.0 / sampleRate;
                    m_Result.Acquisitions[i].PwrAccResults[j].ActualSamplePeriod = actualSamplePeriod;
                    // Every accumulation reports the same fixed power value.
                    m_Result.Signal.DefaultData[next] = -20.0;
                    next++;
                    m_Result.Acquisitions[i].PwrAccResults[j].ADCOverRange = false;
                }
                acqres.ADCOverRange = false;
            }

            return ret;
        }

        public SacqReturnCODE SetupListSequenceHardware(ListSequenceParameters m_Inputs, 
                                                        object sacqListSeqConfig, 
                                                        SacqListSeqResult sacqListSeqResult, 
                                                        AbortHandler abortHandler)
        {
            throw new NotSupportedException();
        }

        public SacqReturnCODE InitiateSignalAcquisition(ref int acqID, SacqBaseConfig config, SacqBaseResult result, AbortHandler abortHandler)
        {
            SacqReturnCODE ret = SacqReturnCODE.NoError;

            // The do/while(false) runs once, so any failure inside the try ends with a single
            // pim-specific error code.
            do
            {
                try
                {
                    // The result buffer is sized from the config before the config is cast, so a
                    // bad config type is caught only afterwards.
                    result.SetDataBufferSize(config);

                    // If either object has a different type, the as-cast gives null and the next
                    // dereference throws, which the catch turns into ErrorPimSpecific.
                    m_Config = config as SacqListSeqConfig;
                    m_Result = result as SacqListSeqResult;

                    // Only acquisitions present in both the count and the array get result slots,
                    // and each accumulation gets its own result object.
                    int acqCount = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);

                    // allocate results
                    m_Result.Acquisitions = new SacqListSeqAcqResult[acqCount];

                    for (int i = 0; i < acqCount; i++)
                    {
                        m_Result.Acquisitions[i] = new SacqListSeqAcqResult();
                        m_Result.Acquisitions[i].PwrAccResults = new SacqListSeqPwrAccResult[m_Config.Acquisitions[i].NumPowerAccumulations];

                        for (int j = 0; j < m_Result.Acquisitions[i].PwrAccResults.Length; j++)
                        {
                            m_Result.Acquisitions[i].PwrAccResults[j] = new SacqListSeqPwrAccResult();
                        }
                    }

                    // Saved for StartSignalAcquisition, which calls it without a null check.
                    m_SequencePreparedDelegate = m_Config.SequencePreparedMethod;
                }
                catch (Exception)
                {
                    ret = SacqReturnCODE.ErrorPimSpecific;
                }

            } while (false);

            return ret;
        }

        public SacqReturnCODE SetupSignalAcquisition(int acqID, AbortHandler abortHandler)
        {
            return SacqReturnCODE.NoError;
        }

        private double ComputeSampleRate(double requestedIFBW, double requestedSampleRate)
        {
            double sampleRate;

            // take the minimum of acqdir reported sample rates for this deploymentType and the bw being requested
            if (requestedIFBW != 0)
            {
                // A nonzero IFBW wins and gives 1.25 times IFBW. Otherwise the requested rate is
                // used as it is.
                sampleRate = 1.25 * requestedIFBW;
            }
            else
            {
                sampleRate = requestedSampleRate;
            }
            return sampleRate;
        }

        private double PreviewIfBandwidth(double requestedBw, double requestedSampleRate)
        {
            double bw = 0.0;

            // take the minimum of acqdir reported sample rates for this deploymentType and the bw being requested
            if (requestedBw != 0)
            {
                bw = requestedBw;
            }
            else
            {
                // With no IFBW, the bandwidth is 0.8 times the requested rate, the inverse of the
                // factor above.
                bw = requestedSampleRate * 0.8;
            }
            return bw;
        }

        private void SignalWaitForTriggerState(bool newState)
        {
            // When the delegate is null the stored state is not updated either, so a delegate
            // assigned later sees the next change relative to the old state.
            if (FireWaitForTriggerMethod != null && newState != m_WaitForTriggerState)
            {
                FireWaitForTriggerMethod(this, new WaitForTriggerEventArgs(newState));
                m_WaitForTriggerState = newState;
            }
        }

        private void SignalTriggeredState(bool newState)
        {
            if (FireTriggerMethod != null && newState != m_TriggeredState)
            {
                // Only a change to true raises the callback. A change back to false is recorded
                // silently.
                if (newState != false)
                {
                    FireTriggerMethod(this, new EventArgs());
                }

                m_TriggeredState = newState;
            }
        }

        private void SignalWaitingToArmTriggerState(bool newState)
        {
            if (FireWaitingToArmTriggerMethod != null && newState != m_WaitingToArmTriggerState)
            {
                FireWaitingToArmTriggerMethod(this, new WaitingToArmTriggerEventArgs(newState));
                m_WaitingToArmTriggerState = newState;
            }
        }



        #endregion //List Sequence
        #region ICSApplicationPIM Members

        public void ReleaseResources()
        {
        }

        #endregion

        public Agilent.ObtPhysics.Mpa.IMpa Mpa
        {
            get;
            set;
        }
               
        private void CalculateRanging()
        {
            ModularFrontEndSetup frontEndSetup = m_inputs.FrontEndSetup as ModularFrontEndSetup;
            if (frontEndSetup == null)
            {
                // With no modular front end, the attenuation used is the sum of the mechanical and
                // electronic attenuators, each counted as 0 when bypassed. Example: 10 + 6 - 3 -
                // 10 gives an input power of 3.
                double equiv = (m_inputs.MechanicalAttenuatorBypass ? 0.0 : m_inputs.MechAttenuation) + (m_inputs.ElecAttBypass ? 0.0 : m_inputs.ElecAttenuation);

                m_InputPower = equiv - LevelHeadroom + DefaultMixerLevel;
                m_Peak2avgRatio = 0.0;
                m_MixerLevelOffset = 0.0;
                if (m_inputs.UseExternalSwitchBox)
                {
                    // The preamp level is taken from the inputs without auto-ranging in this path.
                    this.m_MpaPreampLevel = m_inputs.ExternalRxPreampLevel;
                }
            }
            else
            {
                // A modular setup supplies the levels directly. With an external switch box, the
                // Mpa may adjust all four values in place.
                m_InputPower = m_inputs.FrontEndSetup.InputPower;
                m_Peak2avgRatio = frontEndSetup.PeakToAveragePowerRatio;
                m_MixerLevelOffset = frontEndSetup.MixerLevelOffset;

                if (m_inputs.UseExternalSwitchBox)
                {
                    if (Mpa.GetRxPreampAutoRange(m_inputs.CenterFrequency, ref m_InputPower, ref m_Peak2avgRatio, ref m_MixerLevelOffset, ref m_MpaPreampLevel))
                    {
                        // The adjusted values are only traced; they stay in the fields either way.
                        System.Diagnostics.Trace.WriteLine(string.Format("preampLevel {0}, inputPower {1}, peak2avgRatio {2}, mixerLevelOffset {3}",
                             m_MpaPreampLevel, m_InputPower, m_Peak2avgRatio, m_MixerLevelOffset));
                    }
                }
            }
        }
        #endregion

        # region code move from HADS assert


        public string GetWdifTrigger1User()
        {
            // Always empty, so no trigger user is ever reported.
            return string.Empty;
        }

        #region IFixedTunedReceivers
        public double GetDanlValue(double Frequency, double PeakPower, SignalInput signalInput)
        {
            // Always the same noise-level value, whatever the frequency, power or input.
            return -145;
        }
        #endregion

        public int GetZeroIndexModuleNumber()
        {
            throw new NotSupportedException();
        }

        public void GetPeakPowerLimits(SignalInput sigInput, bool useMpa, out double min, out double max)
        {
            // The lower peak-power limit is -50 in both cases. Only the upper limit rises, from 33
            // to 45, when the Mpa path is used.
            min = -50;
            if (useMpa)
            {
                max = 45;
            }
            else
            {
                max = 33;
            }
        }

        #region ITRxPim Members

        public void SetupVsa(VsaSetup vsaSettings, ReceiverTriggerInSetting trigIn)
        {
            //implement in clients and MX410
        }
        #endregion

        #region IBurstSonogram Members

        public void SetTestFreq(double centerFreq, double offset, bool useOffset)
        {
            //implement in client
        }

        public double CalcPowerFromFftData(double offset, double span, RxChannleFilterSetting filterSetup, int fftSize = 512, bool detectPeakValue = false)
        {
            return 0;// implement in client
        }

        public double ReadPower(ref bool overload)
        {
            //implement in client
            return 0;
        }

        public void ReadMagnitudeData(ref bool overload, int fftSize)
        {
            //implement in client
        }

        public void GetRawFftData(ref double[] RawFftData)
        {
            //implement in client
            for (int i = 0; i < RawFftData.Length; i++)
            {
                // The caller's array keeps its length and is filled with zeros.
                RawFftData[i] = 0;
            }
        }

        public void SetupVSATrigger(ReceiverTriggerInSetting trigIn)
        {
            //nothing to do
        }
        public void ConfigurePowerDuration(double PwrDuration)
        {
            //implement in client
        }

        #endregion

        #region IVectorSignalAnalysis Members

        public void ConfigSpectrumAcquisition(SpecAcqSettings specAcqSettings, ref int specBins)
        {
            //implement in client
            return; 
        }

        public void ConfigureChanFilter(Agilent.SAPhysics.PowerServo.AcquisitionMode AcqMode, RxChannleFilterSetting filtSettings)
        {
            //implement in client
        }

        public void ReadPowerSpectrum(ref double[] spectrumData, ref bool overload, ref double fStart, ref double fDelta)
        {
            //not used in Orion
        }

        public void ConfigIqAcquisition(IQAcqSetting setting, ref int numSamples)
        {
            //implement in client
            return;

        }

        public void GetIqData(int numSamples,
            Agilent.SAPhysics.PowerServo.IQUnitsEnum m_IqUnits, 
            ref double[] iqDataOut, ref bool overload)
        {
            
        }
        
        public void ConfigureFFTAcquisition(FFTAcqSetting fftsetting)
        {
            //not used in Orion
        }


        public void ConfigurePowerAcquisition(PwrAcqSetting pwrSettings)
        {
            //dummy value
            return;
        }
        # endregion




        #region IConfigureTuning Members

        public void SaveAcquisitionStates()
        {
            //implement in cllients
        }

        public void RecallAcquisitionStates()
        {
            //implement in client
        }

        #endregion

        #region ITriggerStatus Members

        public SacqReturnCODE WaitArm(bool signalWaitingArmState, Agilent.SAPhysics.PowerServo.TriggerTimeoutMode timeOutmMde, double timeOut)
        {
            return SacqReturnCODE.NoError;
        }

        public SacqReturnCODE WaitTrigger(bool signalWaitingArmState, Agilent.SAPhysics.PowerServo.TriggerTimeoutMode timeOutmMde, double timeOut, AbortHandler abortHandler)
        {
            return SacqReturnCODE.NoError;
        }

        public SacqReturnCODE WaitDone(bool signalWaitingArmState, Agilent.SAPhysics.PowerServo.TriggerTimeoutMode timeOutmMde, double timeOut, AbortHandler abortHandler)
        {
            return SacqReturnCODE.NoError;
        }

        public bool IsInTriggerMode(int chanIndex)
        {
            return false;
        }

        #endregion

        #region ITRxPim Members

        public double SymbolRate
        {
            get;
            set;
        }

        public Agilent.SAPhysics.PowerServo.IFFilterType IFFilterType
        {
            get { return Agilent.SAPhysics.PowerServo.IFFilterType.Unknown; }
        }

        public bool HwOptionIsAvailable(string hwOptionName)
        {
            // Every option name is reported as available.
            return true;
        }

        public bool IsExtRefMissing
        {
            get { return false; }
        }

        public bool NoiseFigure { get; set; }

        public void ResetTranceiver()
        {
            return;
        }

        #region ISync
        public Agilent.SAPhysics.PowerServo.PeerToPeerPort[] getVsaAvailablePeerToPeerPorts()
        {
            // Peer-to-peer streaming is not available in simulation; each of these members throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
        public void PrepareMaster(PhysicsPeerToPeerDigitizerArgs args,int PortIndex)
        {
            throw new NotSupportedException();
        }

        public void Prepareslave()
        {
            throw new NotSupportedException();
        }
        public int StartAsync(int PeerVisaSessionId, short PeerSpace, ulong PeerOffset, long Length , int PortIndex)
        {
            throw new NotSupportedException();
        }

        public bool Wait(int timeoutMs, int PortIndex)
        {
            throw new NotSupportedException();
        }

        public void Stop(int PortIndex)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region IVsaVideoBw Members
        public Keysight.M9000.PowerSpectralEngine.Adapters.ISteppedSpectrumAdapter DataAdapter
        {
            // No spectrum adapter exists here, so callers receive null.
            get { return null; }
        }
        #endregion

		#region IStepSweepReceiver Members

		public SacqReturnCODE SetupSweep(Agilent.SAPhysics.SteppedBuckets.SteppedBucketsParameters inputs, Agilent.Physics.AbortHandler abortHandler)
		{
			// Sweep setup succeeds without doing anything.
			return SacqReturnCODE.NoError;
		}

		#endregion


        #endregion

        #endregion
        public void SetupReceiverTrigOutput(SacqTriggerConfig trigConfig)
        {
        }

        public void ClearFeldsparMark1()
        {
        }

        public void SetValue(string key, string value)
        {
        }

        public string GetValue(string key)
        {
            // No key-value store exists, so every key reads back as empty.
            return string.Empty;
        }

        public void AbortIQPairRequest()
        {
        }
    }
#pragma warning restore 414 
}
