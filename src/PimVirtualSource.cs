/*
 * Implements the internal source interfaces without driving hardware: most members return fixed
 * values, do nothing or throw NotSupportedException, while a few keep working state in memory or
 * in files under the current directory. Open and Shutdown flip the open flag that
 * InitiateSignalGeneration checks. That call stores the play parameters and abort handler, which
 * SetupSignalGeneration and StartSignalGeneration then read, and CleanupSignalGeneration drops the
 * handler. Arb IDs, calibration arrays, assembly headers, latch definitions and calibration
 * overrides each live in their own fields, filled and read by matching setters and getters, while
 * hardware statistics and calibration files go to disk through PimVirtualModuleUtility.
 */
using Agilent.SAPhysics;
using Agilent.SAPhysics.AssemblyUpdate;
using Agilent.SAPhysics.CRFSArbMemoryConfigure;
using Agilent.SAPhysics.CRFSPlay;
using Agilent.SAPhysics.PhysicsHardwareStatistics;
using Agilent.SAPhysics.PowerServo;
using HADS.SigGen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Agilent.ObtPhysics.Mpa;
using Agilent.ObtPhysics.PimInterfaces;
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.Common;
using Agilent.ObtPhysics.ModuleDriver.TRxModule;
using Agilent.SAPhysics.Common.CalAndAlignment;
using Agilent.SAPhysics.DSPSignal;

namespace Agilent.ObtPhysics
{
    public class PimVirtualSource : PimObject, IPimSource, IPimDiagAccess, IPimSharingResources, ICapability
    {
        #region fields
        /// <summary>
        /// Set by Open and cleared by Shutdown; InitiateSignalGeneration refuses to start while it
        /// is false, and IsOpen exposes it.
        /// </summary>
        private bool m_isOpen = false;

        /// <summary>
        /// Names of the analog bus test points. GetAllTestPoints turns the member names into its
        /// dictionary keys, and MeasureABus keeps a value table with one entry per member, 19 in
        /// each, so adding or removing a member means changing that table too.
        /// </summary>
        public enum SourceABusNode
        {
            SourceTemp,
            P33VD_FPGA,
            P12VD_FPGA,
            P10V_SCALED,
            N10V_SCALED,
            I_CM_A,
            I_CM_B,
            Q_CM_A,
            Q_CM_B,
            Q_P,
            Q_N,
            I_P,
            I_N,
            P4V_REF,
            N4V_REF,
            P5V_SCALED,
            N33VAF,
            DET_RFIO,
            TEMP_RFIO
        }

        /// <summary>
        /// Stored by InitiateSignalGeneration and polled by SetupSignalGeneration and
        /// StartSignalGeneration. CleanupSignalGeneration sets it back to null, so those two calls
        /// need a fresh InitiateSignalGeneration after cleanup.
        /// </summary>
        private AbortHandler m_CurrentAbortHandler;
        /// <summary>
        /// Used as a set of loaded arb IDs: every entry is added with the value 1, and only the
        /// keys are ever read.
        /// </summary>
        private Dictionary<string, double> m_arbSequence = new Dictionary<string, double>();
        /// <summary>
        /// Play parameters from the last successful InitiateSignalGeneration; StartSignalGeneration
        /// reads only the first time step and the external switch box options from it.
        /// </summary>
        private CRFSPlayParameters m_param;
        /// <summary>
        /// Stays null until GetSupportedLatchNames fills it from RegDefs, so GetLatch depends on
        /// that call having run first.
        /// </summary>
        private Dictionary<LatchDef, IPimLatchAccess> m_LatchContainer;

        /// <summary>
        /// Definitions used to build m_LatchContainer: five entries refer to the VersionSlot
        /// register in the Common group and four to separate Jtag registers, all read-only.
        /// </summary>
        public static LatchDef[] RegDefs = new LatchDef[]
        {
            new LatchDef("VersionSlot", "Common", "VersionSlot", LatchAccessType.ReadOnly, 0, 32),
            new LatchDef("Slot", "Common", "VersionSlot", LatchAccessType.ReadOnly, 0, 5),
            new LatchDef("Rev", "Common", "VersionSlot", LatchAccessType.ReadOnly, 16, 8),
            new LatchDef("FpgaMinorVersion", "Common", "VersionSlot", LatchAccessType.ReadOnly, 24, 4),
            new LatchDef("FpgaMajorVersion", "Common", "VersionSlot", LatchAccessType.ReadOnly, 28, 4),
            new LatchDef("JtagTCK", "Jtag", "JtagTCK", LatchAccessType.ReadOnly, 0, 32),
            new LatchDef("JtagTMS", "Jtag", "JtagTMS", LatchAccessType.ReadOnly, 0, 32),
            new LatchDef("JtagTDI", "Jtag", "JtagTDI", LatchAccessType.ReadOnly, 0, 32),
            new LatchDef("JtagTDO", "Jtag", "JtagTDO", LatchAccessType.ReadOnly, 0, 32),
        };

        #endregion

        #region Properties

        public override string ModelName { get { return "E660SOURCESIM"; } }

        public override string SerialNumber { get { return "US00000000SIM"; } }

        public override HwDeploymentType Type
        {
            get { return HwDeploymentType.Source; }
        }

        public override void Open()
        {
            m_isOpen = true;
        }

        public override void Initialize()
        {
        }

        public override void Shutdown()
        {
            m_isOpen = false;
        }

        

        public override bool FpgaVersionMismatch { get { return false; } }

        public override bool OFCalDataMissingFromEE { get { return false; } }

        /// <summary>
        /// Multi-port adapter used by StartSignalGeneration when the parameters ask for the
        /// external switch box; it must be assigned before such a start.
        /// </summary>
        public Mpa.IMpa Mpa { get; set; }

        #endregion

        #region CRFSPlay

        /// <summary>
        /// SetAssemblyHeader compares the first comma-separated header field with these IDs: "14"
        /// selects slot 0 of m_HeaderString and "15" selects slot 1.
        /// </summary>
        private const string m_HardwareIDForBBG = "14";

        private const string m_HardwareIDForModulator = "15";

        /// <summary>
        /// Initial headers, one per hardware ID, in the slot order SetAssemblyHeader uses; each
        /// begins with its own ID, so splitting on commas recovers it.
        /// </summary>
        private string[] m_HeaderString = new string[] { "14,0,E441060105,00031000000,00,0,BBG,0,0", "15,0,E441060106,00031000000,00,0,Modulator,0,0" };

        public void PreviewStepSettleTimes(CRFSPlayParameters config, float[] sourceSettleTimes)
        {
            // Every entry of the caller's array is given a 1 ms settle time.
            for (int i = 0; i < sourceSettleTimes.Length; i++ )
            {
                sourceSettleTimes[i] = 0.001f;
            }
        }

        /// <summary>
        /// Fails with NOT_INITIALIZED, leaving the stored parameters and handler untouched, when
        /// the source is not open or either argument is null. On success it clears both status
        /// flags, then stores the parameters and handler that the later Setup and Start calls
        /// depend on.
        /// </summary>
        public SigGenReturnCode InitiateSignalGeneration(CRFSPlayParameters config, AbortHandler abortHandler)
        {
            SigGenReturnCode r = SigGenReturnCode.NO_ERROR;
            if (!m_isOpen || config == null || abortHandler == null)
            {
                r = SigGenReturnCode.NOT_INITIALIZED;
                return r;
            }

            StatusReporter.SetSourceWaitingForTrigger(false);
            StatusReporter.SetSourceInControlStream(false);
            m_param = config;
            m_CurrentAbortHandler = abortHandler;
            return r;
        }

        /// <summary>
        /// Returns ABORTED_NOT_FOUND if an abort was requested, otherwise NO_ERROR. It needs the
        /// handler stored by InitiateSignalGeneration.
        /// </summary>
        public SigGenReturnCode SetupSignalGeneration()
        {
            if (m_CurrentAbortHandler.abortRequested())
            {
                return SigGenReturnCode.ABORTED_NOT_FOUND;
            }
            return SigGenReturnCode.NO_ERROR;
        }

        /// <summary>
        /// After the abort check it marks the source as in the control stream, applies the first
        /// time step to the external switch box when one is used, waits about 1 ms and clears the
        /// flag again before returning NO_ERROR.
        /// </summary>
        public SigGenReturnCode StartSignalGeneration()
        {
            if (m_CurrentAbortHandler.abortRequested())
            {
                return SigGenReturnCode.ABORTED_NOT_FOUND;
            }
            StatusReporter.SetSourceInControlStream(true);
            // Only step 0 is used; TimeStepData must hold at least one entry or the indexing
            // throws.
            var step = m_param.TimeStepData[0];

            if (m_param.UseExternalSwitchBox)
            {
                // The setting mixes per-step values (amplitude correction, output state,
                // frequency, amplitude) with per-play options (GPS out, TDD mode). Mpa refreshes
                // its transmit temperature, turns the setting into a correction result, and
                // SetupTx applies that result.
                var externalSetting = new MpaTxUserSetting();
                externalSetting.TxAmpCorrection = step.ExternalTxAmpCorrection;
                externalSetting.TxOutOn = step.ExternalTxOutOn;
                externalSetting.UseGpsOut = m_param.UseExternalGpsOut;
                externalSetting.TddMode = m_param.ExternalSwitchBoxTddMode;

                externalSetting.Frequency = step.Frequency;
                externalSetting.Amplitude = step.Amplitude;
                Mpa.UpdateTxTemperature();
                MpaTxResult cachedTxResult;
                Mpa.GetTxCorrection(externalSetting, out cachedTxResult);

                Mpa.SetupTx(cachedTxResult);
            }

            // The in-control-stream flag stays set across the switch box setup and this short
            // sleep, and is cleared on the next line.
            System.Threading.Thread.Sleep(1);
            StatusReporter.SetSourceInControlStream(false);
            return SigGenReturnCode.NO_ERROR;
        }

        /// <summary>
        /// Drops only the abort handler; m_param stays until the next successful
        /// InitiateSignalGeneration.
        /// </summary>
        public void CleanupSignalGeneration()
        {
            m_CurrentAbortHandler = null;
        }

        public void SwTrigger()
        {
        }

        #endregion


        #region Arb

        public ulong LoadArb(CRFSArbMemoryConfigureParameters parameters)
        {
            return 0;
        }

        public ulong LoadArbSequence(CRFSArbMemoryConfigureParameters parameters)
        {
            return 0;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the ID is already present, so an ID has to be
        /// deleted before it is initiated again.
        /// </summary>
        public bool InitiateArbWaveform(CRFSArbMemoryConfigureParameters parameters)
        {
            m_arbSequence.Add(parameters.ID, 1);
            return true;
        }

        /// <summary>
        /// Shares m_arbSequence with InitiateArbWaveform, so a waveform and a sequence cannot hold
        /// the same ID at the same time.
        /// </summary>
        public bool InitiateArbSequence(CRFSArbMemoryConfigureParameters parameters)
        {
            m_arbSequence.Add(parameters.ID, 1);
            return true;
        }

        /// <summary>
        /// Returns false without change for an unknown ID, true after removing a known one.
        /// </summary>
        public bool DeleteArb(string id)
        {
            if (m_arbSequence.ContainsKey(id))
            {
                m_arbSequence.Remove(id);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The IDs are copied into a list before Clear because the returned sequence must still
        /// hold them once the dictionary is emptied; an empty store yields an empty sequence.
        /// </summary>
        public IEnumerable<string> DeleteAllArb()
        {
            List<string> ids = new List<string>();
            foreach (KeyValuePair<string, double> entry in m_arbSequence)
            {
                ids.Add(entry.Key);
            }
            m_arbSequence.Clear();
            return ids.AsEnumerable<string>();
        }

        public bool ContainsArb(string id)
        {
            return m_arbSequence.ContainsKey(id);
        }

        /// <summary>
        /// Reports every ID as present, including IDs never passed to InitiateArbSequence, unlike
        /// ContainsArb, which checks m_arbSequence.
        /// </summary>
        public bool ContainsArbSequence(string id)
        {
            return true;
        }

        public ulong GetFreeBytesInArbMemory()
        {
            return 0;
        }

        /// <summary>
        /// Returns null, so callers must check before enumerating.
        /// </summary>
        public Dictionary<string, ulong> ViewCurrentMemoryContent()
        {
            return null;
        }

        #endregion

        #region AC Pim

        public bool IsOpen { get { return m_isOpen; } }

        #endregion

        #region FWUpdate

        /// <summary>
        /// Example: "15,0,E441060106,..." splits to a first field of "15", which replaces
        /// m_HeaderString[1]. A header whose first field matches neither ID is ignored, yet the
        /// method still returns true; a header with no comma is compared whole.
        /// </summary>
        public bool SetAssemblyHeader(string headerString)
        {
            var headerFields = headerString.Split(',');
            var id = headerFields[0];
            if (id.Equals(m_HardwareIDForBBG))
            {
                m_HeaderString[0] = headerString;
            }
            else if (id.Equals(m_HardwareIDForModulator))
            {
                m_HeaderString[1] = headerString;
            }
            return true;
        }

        /// <summary>
        /// Hands out the stored array itself, not a copy, so a caller that writes into it changes
        /// what later calls return.
        /// </summary>
        public bool GetAssemblyHeader(out string[] headerString)
        {
            headerString = m_HeaderString;
            return true;
        }

        public string AssemblyHeaderName 
        { 
            get 
            {
                return "Source";
            } 
        }

        #endregion
        public List<TargetAssembly> GetAssembliesInformation()
        {
            return new List<TargetAssembly>();
        }


        #region Chassis ID
        public bool SetChassisID(ushort usbID, string serialNumber, string description)
        {
            return true;
        }

        #endregion


        #region ICAL

        /// <summary>
        /// Cached calibration values per file number. The setters create or grow the arrays on
        /// demand, and ReadCalFile replaces a whole array from disk.
        /// </summary>
        private Dictionary<int, double[]> CalData = new Dictionary<int, double[]>();

        public void WriteEECalFileDirect(int fileN, int[] newData)
        {

        }

        public void ReadEECalFileDirect(int fileN, out int[] newData)
        {
            newData = null;
        }

        public void ClearCalFile(int fileN)
        {

        }

        public void ReloadCalData()
        {

        }

        /// <summary>
        /// The file name is the number plus 10000 in the current directory, e.g. file 5 maps to
        /// "&lt;current dir&gt;\10005". Nothing is written for a file number with no cached data.
        /// </summary>
        public void WriteCalFile(int fileN)
        {
            string filePath = Directory.GetCurrentDirectory() + "\\" + (fileN + 10000).ToString();
            if (CalData.ContainsKey(fileN))
            {
                PimVirtualModuleUtility.WriteCalFile(filePath, CalData[fileN]);
            }
        }

        /// <summary>
        /// Uses the same naming as WriteCalFile. A missing file leaves the cache unchanged, while
        /// an existing one replaces any cached array for that number as a whole.
        /// </summary>
        public void ReadCalFile(int fileN)
        {
            string filePath = Directory.GetCurrentDirectory() + "\\" + (fileN + 10000).ToString();
            if (File.Exists(filePath))
            {
                PimVirtualModuleUtility.ReadCalFile(filePath, out double[] calValue);
                if (CalData.ContainsKey(fileN))
                {
                    CalData[fileN] = calValue;
                }
                else
                {
                    CalData.Add(fileN, calValue);
                }
            }
        }

        /// <summary>
        /// Creates or grows the array so that index fits. For example, a cached array of length 3
        /// and index 5 give a new array of length 6 with the old three values copied, slots 3 and 4
        /// zero and slot 5 set. An unknown file number gets a fresh array of index + 1 zeros with
        /// only index set. Always returns true.
        /// </summary>
        public bool SetCalFileValue(int fileN, int index, double value)
        {
            if (CalData.ContainsKey(fileN))
            {
                if (CalData[fileN].Length < index + 1)
                {
                    double[] newArray = new double[index + 1];
                    CalData[fileN].CopyTo(newArray,0);
                    newArray[index] = value;
                    CalData.Remove(fileN);
                    CalData.Add(fileN, newArray);
                }
                else
                {
                    CalData[fileN][index] = value;
                }
            }
            else
            {
                double[] calValue = new double[index + 1];
                calValue[index] = value;
                CalData.Add(fileN, calValue);
            }
            return true;
        }
        /// <summary>
        /// Writes the half-open range [startindex, endindex) from values, starting at values[0].
        /// The caller must ensure the file's array is long enough and that values holds at least
        /// endindex - startindex entries.
        /// </summary>
        private void SetRangeValues(int fileN, int startindex, int endindex, double[] values)
        {
            for (int i = startindex; i < endindex; i++)
            {
                CalData[fileN][i] = values[i - startindex];
            }
        }
        /// <summary>
        /// The array is grown to endindex + 1 even though the last index written is endindex - 1.
        /// Example: start 2 and end 5 on an uncached file create a length-6 array and write
        /// values[0], values[1] and values[2] to slots 2, 3 and 4.
        /// </summary>
        public bool SetCalFileRangeValue(int fileN, int startindex, int endindex, double[] values)
        {
            if (CalData.ContainsKey(fileN))
            {
                if (CalData[fileN].Length < endindex + 1)
                {
                    double[] newArray = new double[endindex + 1];
                    CalData[fileN].CopyTo(newArray, 0);
                    CalData.Remove(fileN);
                    CalData.Add(fileN, newArray);
                    SetRangeValues(fileN, startindex, endindex, values);
                }
                else
                {
                    SetRangeValues(fileN, startindex, endindex, values);
                }
            }
            else
            {
                double[] calValue = new double[endindex+1];
                CalData.Add(fileN, calValue);
                SetRangeValues(fileN, startindex, endindex, values);
            }
            return true;
        }

        /// <summary>
        /// Reads 0 for an unknown file number or an index past the array's end. The return value is
        /// always true, so callers cannot tell a stored zero from a missing one.
        /// </summary>
        public bool GetCalFileValue(int fileN, int index, out double value)
        {
            if (CalData.ContainsKey(fileN))
            {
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

        /// <summary>
        /// The zero-filled array of length endindex - startindex is the result for an unknown file;
        /// for a cached file, the utility's out parameter replaces it. Example: start 4 and end 7
        /// on an unknown file return three zeros.
        /// </summary>
        public bool GetCalFileRangeValue(int fileN, int startindex, int endindex, out double[] values)
        {
            values = new double[endindex - startindex];
            if (CalData.ContainsKey(fileN))
            {
                PimVirtualModuleUtility.GetRangeValues(CalData[fileN],startindex,endindex,out values);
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

        /// <summary>
        /// Returns the same two IDs and names as GetAlignmentInfos for either userOnly value; keep
        /// both in step when changing either.
        /// </summary>
        public IDictionary<int, string> GetAlignments(bool userOnly)
        {
            Dictionary<int, string> alignments = new Dictionary<int,string>();
            alignments.Add(1, "FirstSourceCal");
            alignments.Add(2, "SecondSourceCal");
            return alignments;
        }

        public IDictionary<int, AlignmentInstanceInformation> GetAlignmentInfos(bool userOnly)
        {
            Dictionary<int, AlignmentInstanceInformation> alignmentInfos = new Dictionary<int, AlignmentInstanceInformation>();
            alignmentInfos.Add(1, 
                new AlignmentInstanceInformation() 
                {AlignmentID = 1, AlignmentName = "FirstSourceCal"});
            alignmentInfos.Add(2,
                new AlignmentInstanceInformation()
                { AlignmentID = 2, AlignmentName = "SecondSourceCal" });
            return alignmentInfos;
        }

        /// <summary>
        /// Runs nothing and reports failure for any ID and setup.
        /// </summary>
        public bool RunSingleAlignment(int calId, int setup)
        {
            return false;
        }

        public void GetTimeandTemperatureOfAlignment(int calId, out double temperature, out DateTime time)
        {
            temperature = -999;
            time = DateTime.MinValue;
        }

        #endregion

        #region Fpga

        public bool IsFpgaReprogramable(int boardIndex)
        {
            return true;
        }

        public void FpgaReprogram(int boardIndex, string srcFile)
        {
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

        #region Latch 
        /// <summary>
        /// Builds a key LatchDef from the name alone and indexes m_LatchContainer. An unknown name
        /// throws KeyNotFoundException, and the container is null until GetSupportedLatchNames has
        /// run.
        /// </summary>
        public IPimLatchAccess GetLatch(string latchName)
        {
            return m_LatchContainer[new LatchDef(latchName)];
        }

        /// <summary>
        /// Returns null rather than an empty sequence, so callers must check before enumerating.
        /// </summary>
        public IEnumerable<int> GetSupportedCalFiles()
        {
            return null;
        }

        /// <summary>
        /// Fills m_LatchContainer from RegDefs on the first call only, then returns the name of
        /// each definition.
        /// </summary>
        public IEnumerable<string> GetSupportedLatchNames()
        {
            if (m_LatchContainer == null)
            {
                PimVirtualModuleUtility.GetLatches(ref m_LatchContainer, RegDefs);
            }
            return m_LatchContainer.Keys.Select<LatchDef, string>(k => k.Name);
        }

        #endregion

        #region ABus

        /// <summary>
        /// Measures each enum member once and keys the result by its name; each reading is the
        /// first element of MeasureABus's array.
        /// </summary>
        public IDictionary<string, double> GetAllTestPoints()
        {
            Dictionary<string, double> testPoints = new Dictionary<string, double>();
            // The utility returns the member names as one comma-separated string, which is split
            // back into names here.
            string[] pointNames = PimVirtualModuleUtility.GetABusNodeNames(typeof(SourceABusNode)).Split(',');
            for (int p = 0; p < pointNames.Length; p++)
            {
                testPoints.Add(pointNames[p], MeasureABus(pointNames[p], 800, 1, 0, 1)[0]);
            }
            return testPoints;
        }

        public double MeasureTestPoint(string Name)
        {
            return MeasureABus(Name, 800, 1, 0, 1)[0];
        }

        /// <summary>
        /// Passes a fixed value table plus the enum type to the utility, which returns the reading
        /// for Name. The sample period, averages, ignore count and point count do not affect the
        /// result.
        /// </summary>
        private double[] MeasureABus(string Name, int SamplePeriod, int Averages, int Ignore, int Points)
        {
            // One value per SourceABusNode member: 19 entries for 19 members.
            double[] values = new double[] { 50, 33, 12, 10, -10, 1, 2, 3, 4, 5, 6, 7, 8, 4, -4, 5, -33, 10, 40 };
            return PimVirtualModuleUtility.MeasureABusValue(Name, values, typeof(SourceABusNode));
        }

        #endregion

        #region Hardware Statistics

        public double GetTemperatorSensorShadowValue(string thermometerName)
        {
            return 20;
        }

        /// <summary>
        /// Writes a fixed binary record. Each of the nine switch and attenuator counters takes two
        /// bytes from the start of its int's four-byte form (the low-order bytes on little-endian
        /// hosts), then each of the two doubles takes eight bytes: 9 × 2 + 2 × 8 = 34 bytes. Any
        /// failure is rethrown as a general Exception with the original as the inner exception.
        /// </summary>
        private void StoreHardwareStatisticsList(string FileName)
        {
            try
            {
                using (FileStream f = File.OpenWrite(FileName))
                {
                    f.Write(BitConverter.GetBytes(m_CalSwitch), 0, 2);
                    f.Write(BitConverter.GetBytes(m_FixedAtten), 0, 2);
                    f.Write(BitConverter.GetBytes(m_CouplingSwitch), 0, 2);
                    f.Write(BitConverter.GetBytes(m_AttenA2dB), 0, 2);
                    f.Write(BitConverter.GetBytes(m_AttenB2dB), 0, 2);
                    f.Write(BitConverter.GetBytes(m_Atten6dB), 0, 2);
                    f.Write(BitConverter.GetBytes(m_Atten10dB), 0, 2);
                    f.Write(BitConverter.GetBytes(m_Atten20dB), 0, 2);
                    f.Write(BitConverter.GetBytes(m_Atten30dB), 0, 2);
                    f.Write(BitConverter.GetBytes(m_DateTimeRefClockOutput), 0, 8);
                    f.Write(BitConverter.GetBytes(m_TempRefClockOutput), 0, 8);
                    f.Close();

                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception caught store hardware statistics.", ex);
            }
        }

        #region Fix Atten
        /// <summary>
        /// This and the other counter fields below keep their initial values, because no member of
        /// the class changes them, so every stored record holds the same numbers.
        /// </summary>
        private int m_FixedAtten = 1;
        #endregion

        #region Calibration Switch

        private int m_CalSwitch = 0;
        #endregion

        #region Output Cal/Coupling Switch

        private int m_CouplingSwitch = 3;

        #endregion

        #region 2 x 2dB Atten

        private int m_AttenA2dB = 3;

        private int m_AttenB2dB = 7;

        #endregion

        #region Mechanical Atten and Substitute Switches
        private int m_Atten6dB = 4;
        private int m_Atten10dB = 9;
        private int m_Atten20dB = 12;
        private int m_Atten30dB = 32;
        #endregion

        /// <summary>
        /// Time and temperature of the last reference clock output alignment, written as the last
        /// two eight-byte fields of the statistics record.
        /// </summary>
        private double m_DateTimeRefClockOutput = 0;
        private double m_TempRefClockOutput = 20;

        /// <summary>
        /// Eleven labels in the same order as the fields StoreHardwareStatisticsList writes. Each
        /// ends in a comma, so a label and its value read as one comma-separated pair.
        /// </summary>
        private string[] HardwareStatisticsList = new string[]{"Calibrator Switch Cycles,", "Fixed Atten Cycles,", 
                        "AC/DC Switch Cycles,", "2dB #1 Mechanical Atten Cycles,", "2dB #2 Mechanical Atten Cycles,", 
                        "6dB #1 Mechanical Atten Cycles,", "10dB #1 Mechanical Atten Cycles,", "20dB #1 Mechanical Atten Cycles,", 
                        "30dB #1 Mechanical Atten Cycles,","Time Of Last Reference Clock Output Alignment,","Temperature Of Last Reference Clock Output Alignment,"};
        
        /// <summary>
        /// Reads the statistics file through the utility, splits its text on commas and pairs field
        /// i with label i, each prefixed by "Source ". Example: a first field of 0 gives "Source
        /// Calibrator Switch Cycles,0".
        /// </summary>
        public ArrayList GetHardwareStatistics()
        {
            //Get Hardware Statistics List from file
            string filename = Directory.GetCurrentDirectory() + "\\SourceHardwareStatistics.txt";
            string[] strStatistics = PimVirtualModuleUtility.GetHardwareStatisticsList(filename).Split(',');
            ArrayList statisticsList = new ArrayList();
            for (int i = 0; i < strStatistics.Length; i++)
            {
                statisticsList.Add("Source " + HardwareStatisticsList[i] + strStatistics[i]);
            }
            return statisticsList;
        }

        /// <summary>
        /// Writes to the same file name that GetHardwareStatistics reads.
        /// </summary>
        public void StoreHardwareStatistics()
        {
            string filename = Directory.GetCurrentDirectory() + "\\SourceHardwareStatistics.txt";
            
            StoreHardwareStatisticsList(filename);
        }

        public void DefaultHardwareStatistics(ResetHardwareStats arg)
        {

        }
      
        #endregion

        #region CalFileIds

        /// <summary>
        /// Both are built together by GetTableInformation on the first call of either getter, then
        /// reused.
        /// </summary>
        private Hashtable m_calibrationFileMap;
        private List<int> m_calibrationFileIds;

        /// <summary>
        /// Three calibration file IDs with base names; GetTableInformation prefixes each name when
        /// it builds the map.
        /// </summary>
        private static FileIDAndNameMapping[] SourceCalibrationFileMapping = new FileIDAndNameMapping[]
        {
            new FileIDAndNameMapping(13006, "Src_AT12_Tops_Atten"),
            new FileIDAndNameMapping(13007, "Src_AT12_Tops_Atten_LNM"),
            new FileIDAndNameMapping(13008, "Src_Ref_Dac_Nom_Vernier")
        };

        /// <summary>
        /// The prefix matters only on the first call of either getter; later calls return the
        /// cached map even when given a different prefix.
        /// </summary>
        public Hashtable GetCalFileMap(int pimCalFileOffsetMinimum, string prefix)
        {
            if (m_calibrationFileMap == null)
            {
                GetTableInformation(prefix);
            }
            return m_calibrationFileMap;
        }

        public List<int> GetCalFileIds(int pimCalFileOffsetMinimum, string prefix)
        {
            if (m_calibrationFileIds == null)
            {
                GetTableInformation(prefix);
            }
            return m_calibrationFileIds;
        }

        /// <summary>
        /// Replaces both collections, with IDs listed in mapping order. Example: prefix "Src" and
        /// ID 13006 give the alias "Src_Src_AT12_Tops_Atten". Hashtable.Add throws on a repeated
        /// ID, so entries in SourceCalibrationFileMapping need distinct IDs.
        /// </summary>
        private void GetTableInformation(string prefix)
        {
            m_calibrationFileMap = new Hashtable();
            m_calibrationFileIds = new List<int>();
            foreach (FileIDAndNameMapping fileidandname in SourceCalibrationFileMapping)
            {
                string fileAlias = string.Format("{0}{1}{2}", prefix, "_", fileidandname.FileName);

                m_calibrationFileMap.Add(fileidandname.FileID, fileAlias);
                m_calibrationFileIds.Add(fileidandname.FileID);
            }
        }

        /// <summary>
        /// Returns the number of entries in the cached array for the file, or 0 when nothing is
        /// cached.
        /// </summary>
        public int GetCalFileSize(int calFileNumber)
        {
            if (CalData.ContainsKey(calFileNumber))
            {
                return CalData[calFileNumber].Length;
            }
            else
            {
                return 0;
            }
        }

        #endregion


        /// <summary>
        /// Holds the overrides written by SetValueInCalibration and read by GetValueInCalibration;
        /// ClearCalOverrides resets them.
        /// </summary>
        private HWSettingForCalibration m_HWSettingForCalibration = new HWSettingForCalibration();
        /// <summary>
        /// Each known command writes one field, and unknown commands are ignored. DAC gain, offset
        /// and constant fields take the value cast to ulong, which drops the fraction (e.g. 12.7
        /// becomes 12), while the other fields keep the double as given.
        /// </summary>
        public void SetValueInCalibration(string cmd, double input)
        {
            // Computed once before the switch, even for commands that store the double.
            ulong temp = (ulong)input;
            switch (cmd)
            {
                case "SetFeldsparIGain":
                        m_HWSettingForCalibration.FeldsparIGain = input;
                    break;
                case "SetFeldsparQGain":
                        m_HWSettingForCalibration.FeldsparQGain = input;
                    break;
                case "SetIdacGain":
                        m_HWSettingForCalibration.IGainDac = temp;
                    break;
                case "SetQdacGain":
                        m_HWSettingForCalibration.QGainDac = temp;
                    break;
                case "SetIOffset":
                        m_HWSettingForCalibration.IDacOffset = temp;
                    break;
                case "SetQOffset":
                        m_HWSettingForCalibration.QDacOffset = temp;
                    break;
                case "SetVirtualGain":
                        m_HWSettingForCalibration.VirtualGain = input;
                    break;
                case "SetTargetRmsAtSpitfire":
                        m_HWSettingForCalibration.IQRmsTarget = input;
                    break;               
                case "SetIdataInput":
                        m_HWSettingForCalibration.DacConstantI = temp;
                    break;
                case "SetQdataInput":
                        m_HWSettingForCalibration.DacConstantQ = temp;
                    break;
                case "SetFrequencyOffset":
                        m_HWSettingForCalibration.CenterFrequency = input;
                    break;
                case "SetImbalance":
                        m_HWSettingForCalibration.IQImbalance = input;
                    break;
            }
        }
        
        /// <summary>
        /// Returns the chosen field as a double, with ulong fields widened back. Any command
        /// without a case here returns 0.
        /// </summary>
        public double GetValueInCalibration(string cmd)
        {
            double temp = 0;
            switch (cmd)
            {
                case "GetFeldsparIGain":
                    temp = m_HWSettingForCalibration.FeldsparIGain;
                    break;
                case "GetFeldsparQGain":
                    temp = m_HWSettingForCalibration.FeldsparQGain;
                    break;
                case "GetIdacGain":
                    temp = m_HWSettingForCalibration.IGainDac;
                    break;
                case "GetQdacGain":
                    temp = m_HWSettingForCalibration.QGainDac;
                    break;
                case "GetIOffset":
                    temp = m_HWSettingForCalibration.IDacOffset;
                    break;
                case "GetQOffset":
                    temp = m_HWSettingForCalibration.QDacOffset;
                    break;                
                case "GetImbalance":
                    temp = m_HWSettingForCalibration.IQImbalance;
                    break;
                case "GetTargetRmsAtSpitfire":
                    temp = m_HWSettingForCalibration.IQRmsTarget;
                    break;                
                case "GetIdataInput":
                    temp = m_HWSettingForCalibration.DacConstantI;
                    break;
                case "GetQdataInput":
                    temp = m_HWSettingForCalibration.DacConstantQ;
                    break;                
            }
            return temp;
        }

        /// <summary>
        /// Resets the same twelve fields that SetValueInCalibration can write; every field returns
        /// to 0 except VirtualGain, which is set to 1.
        /// </summary>
        public void ClearCalOverrides()
        {
            m_HWSettingForCalibration.FeldsparIGain = 0;
            m_HWSettingForCalibration.FeldsparQGain = 0;
            m_HWSettingForCalibration.IGainDac = 0;
            m_HWSettingForCalibration.QGainDac = 0;
            m_HWSettingForCalibration.IDacOffset = 0;
            m_HWSettingForCalibration.QDacOffset = 0;
            m_HWSettingForCalibration.DacConstantI = 0;
            m_HWSettingForCalibration.DacConstantQ = 0;
            m_HWSettingForCalibration.IQImbalance = 0;
            m_HWSettingForCalibration.CenterFrequency = 0;
            m_HWSettingForCalibration.VirtualGain = 1;
            m_HWSettingForCalibration.IQRmsTarget = 0;
        }

        public string GetAlignmentFileHistoryName()
        {
            return "AlignmentHistory_M9430A_US00000SIM.txt";
        }

        public bool RunSelfTest(string logFileName, bool closeLog)
        {
            return false;
        }

        /// <summary>
        /// Names of two SourceABusNode members, returned by GetListOfThermometers as the stored
        /// array itself.
        /// </summary>
        private string[] m_ListOfThermometers = new string[] { "SourceTemp", "TEMP_RFIO" };

        public string[] GetListOfThermometers()
        {
            return m_ListOfThermometers;
        }

        /// <summary>
        /// Throws for every call.
        /// </summary>
        public int GetZeroIndexModuleNumber()
        {
            throw new NotSupportedException();
        }

        public void stop()
        {
            throw new NotSupportedException();
        }

        #region Source section
        public void AdjustIqGainAndIqBalance(bool need, double iqGain, double iqDelay)
        {

        }

        public void ReleaseResources()
        {
        }

        public string GetWdifTrigger1User()
        {
            return string.Empty;
        }

        public void GetCapability(HWCapability.CompleteEventArgs args)
        {   //just reply source capability, no other more capabalibity.
            // Runs only when the query has no internal source entry yet, so a second call leaves
            // the first answer in place instead of making Hashtable.Add throw on the repeated
            // keys.
            if (!args.Query.ContainsKey("InternalSourceCapability"))
            {
                Hashtable capabilities = new Hashtable(7);
                // The UL suffix keeps the product in ulong; 4294967296 exceeds the int range.
                capabilities.Add("ArbMemorySizeBytes", 4UL * 1024 * 1024 * 1024);
                capabilities.Add("ArbSampleRateMaximum", 2.0e8);
                capabilities.Add("ListSequence", true);
                capabilities.Add("PowerSearch", false);
                capabilities.Add("AlcAvailable", false);
                capabilities.Add("RepeatSupported", true);
                capabilities.Add("RuntimeScalingSupported", false);

                args.Query.Add("InternalSourcePresent", true);
                args.Query.Add("InternalSourceCapability", capabilities);
            }
        }

        /// <summary>
        /// Reports the same 4294967296-byte arb memory and 2e8 maximum sample rate as
        /// GetCapability, plus PXIe sync fields that the Hashtable form lacks; keep the shared
        /// values equal when changing either.
        /// </summary>
        public void GetCapabilities(ref HWCapabilitiesContainer container, HWConstructInfo info)
        {
            InternalSourceCapabilitiesContainer sc = new InternalSourceCapabilitiesContainer();

            sc.SourceArbMemorySizeBytes = 4294967296;
            sc.SourceArbSampleRateMaximum = 2e8;
            sc.SourceListSequence = true;
            sc.SourcePowerSearch = false;
            sc.SyncPXIeSupported = true;
            sc.SyncPXIeID = 2;
            sc.AlcAvailable = false;
            sc.RuntimeScalingSupported = false;

            container.SetInternalSourceCapabilitiesContainer(sc);
        }
        #endregion

        #region Vsg
        /// <summary>
        /// Backed by m_IsMimoSupported, which starts false; nothing else in the class reads or
        /// writes it.
        /// </summary>
        public bool IsMimoSupported {
            get { return m_IsMimoSupported; }
            set { m_IsMimoSupported = value; } }
        public void SetBasebandPower(double basebandPower) { }

        public void PATestSetupVsg(PATestVsgSetup vsg, SigGenTriggerOutSetup[] TriggerSetup, SourceTriggerInSetting TriggerIn)
        {
            vsg.ArbRmsValue = 1;
        }

        public void SetupSourcePATestTriggerIn(SourceTriggerInSetting TriggerIn) { }
        
        public void SetTestFreq(double centerFreq) { }
        public void SetTestFreq(double centerFreq, double offsetFreq, bool useVsgBasebandFreq) { }

        public double AdjustOutputPower(bool useBasebandSetting, double measPout, double targetPout) { return 0; }
        public double ReadOutputPower() { return 0; }
        public double ReadRFPower() { return 0; }
        public double ReadBasebandPower() { return 0; }

        public void LoadVsgWaveform(string referenceName, string filePath, string fileName) { }

        public void ArbInformation(string testWaveform,
            ref double arbSampleRate, ref double arbRmsValue, ref double arbScaleFactor) 
        {
            arbSampleRate = 0 ;
            arbRmsValue = 0;
            arbScaleFactor = 0;
        }

        public string GetCatalogContents() { return ""; }

        public void ClearModulationCatalog() { }

        public void EditArbInformation(string referenceName,
            double arbSampleRate, double arbRmsValue, double arbScaleFactor) { }

        public void CheckAvailableMemory(out long Available, out long Allocated, out long LargestBlock)
        {
            Available = 0; 
            Allocated = 0; 
            LargestBlock = 0;
        }

        public void RemoveArb(string referenceName) { }

        public void GeneratePulseArbSequence(string refName,
            double leadTime, double dutyCycle, bool align10MHz) { }

        public void LoadShortVsgWaveform(string referenceName, string filePath, string fileName,
            double startTime, double timeToLoad) { }

        public void GeneratePowerRampArb(string refName,
            double minPower, double maxPower, double duration, double sampleRate) { }

        public void LoadArbDoubles(string referenceName, double[] interleavedIQ,
            double sampleRate, double rmsPower, double scaleFactor)
        { }

        public void LoadArbDoublesWithMarkers(string referenceName, double[] interleavedIQ,
            double sampleRate, double rmsPower, double scaleFactor, byte[] markers, SigGenMarker rfBlankingMarker)
        { }

        public void LoadArbFloats(string referenceName, float[] interleavedIQ,
            double sampleRate, double rmsPower, double scaleFactor)
        { }

        public void LoadArbShorts(string referenceName, short[] interleavedIQ,
            double sampleRate, double rmsPower, double scaleFactor)
        { }

        public void BasebandInfo(out double servoHeadRoom,
            out double levelOffest, out double currentBasebandOffset)
        {
            servoHeadRoom = 0; 
            levelOffest = 0; 
            currentBasebandOffset = 0;
        }

        public void PlayArb(string referenceName,
            Agilent.ModularInstruments.Receiver.StartTriggerType startEvent)
        { }

        public void PlayArbSubSet(string referenceName, double shortTime,
            Agilent.ModularInstruments.Receiver.StartTriggerType startEvent)
        { }

        public void PlayArbStop() { }
        public void PlaySequence(String sequenceName) { }
        public void ResartPlayingArb() { }

        public void StopPlayingArb() { }
        public bool GetArbStateEnable() { return true; }
        public bool GetModulationEnable() { return true; }
        public void SetPowerServoHeadRoom(double servoHeadRoom) { }
        #endregion
        #region IPimSharingResources Members
        /// <summary>
        /// Throws for every call, as do all the peer-to-peer transfer members in the SmuSource
        /// region, so peer-to-peer work cannot be routed through this source.
        /// </summary>
        public PeerToPeerPort[] getVsgAvailablePeerToPeerPorts()
        {
            throw new NotSupportedException();
        }

        private bool m_IsMimoSupported;

        #endregion

        #region SmuSource

        public void PrepareMaster(PhysicsPeerToPeerVectorModulatorArgs args, int PortIndex)
        {
            throw new NotSupportedException();
        }

        public void Prepareslave()
        {
            throw new NotSupportedException();
        }
        public int StartAsync(int PeerVisaSessionId, short PeerSpace, ulong PeerOffset, long Length, int PortIndex)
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

        #region Source Slot Creator

        public void LockSlot(ushort index)
        {
        }

        public void UpdateSlot(ushort index, string fileName, string waveformIndentifier)
        {
        }

        /// <summary>
        /// Sets every output to null, so callers must handle null strings.
        /// </summary>
        public void ReadSlot(ushort index, out string status, out string time, out string fileName, out string waveformIdentifier)
        {
            status = null;
            time = null;
            fileName = null;
            waveformIdentifier = null;
        }

        public void RestoreSlot(ushort index, string directoryName)
        {
        }

        /// <summary>
        /// Returns null rather than text, so callers must check before use.
        /// </summary>
        public string Summary()
        {
            return null;
        }

        #endregion

        #region IM9000 Common Methods

        public void SetValue(string key, string value)
        {       
        }

        public string GetValue(string key)
        {
            return string.Empty;
        }

        #endregion
    }
}
