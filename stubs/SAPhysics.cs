// Stand-in for the host framework's signal-analysis layer (Agilent.SAPhysics and its namespaces):
// the parameter and result objects the host hands the modules, and the signal buffers they fill.
// The real framework can't be had.
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.ObtPhysics.Mpa;
using Agilent.Physics;
using Agilent.Physics.DataChannel;
using Agilent.Physics.DataSource;
using Agilent.SAPhysics.PowerRanging;

namespace Agilent.SAPhysics.AssemblyUpdate
{
    public class TargetAssembly { }
}

namespace Agilent.SAPhysics.CRFSArbMemoryConfigure
{
    public class CRFSArbMemoryConfigureParameters
    {
        public string ID { get; set; }
    }
}

namespace Agilent.SAPhysics.CRFSPlay
{
    public class CRFSPlayParameters
    {
        public List<CRFSPlayTimeStep> TimeStepData { get; set; }
        public bool UseExternalSwitchBox { get; set; }
        public bool UseExternalGpsOut { get; set; }
        public bool ExternalSwitchBoxTddMode { get; set; }
    }

    public class CRFSPlayTimeStep
    {
        public double ExternalTxAmpCorrection { get; set; }
        public bool ExternalTxOutOn { get; set; }
        public double Frequency { get; set; }
        public double Amplitude { get; set; }
    }
}

namespace Agilent.SAPhysics.PhysicsHardwareStatistics
{
    public class ResetHardwareStats { }
}

namespace Agilent.SAPhysics.PowerServo
{
    public class PeerToPeerPort { }

    public enum AcquisitionMode { IQ }

    public enum IQUnitsEnum { Volts }

    public enum TriggerTimeoutMode { None }

    public enum IFFilterType { Unknown }
}

namespace Agilent.SAPhysics.SteppedBuckets
{
    public class SteppedBucketsParameters { }
}

namespace Agilent.SAPhysics.Common.CalAndAlignment
{
    public class HWSettingForCalibration
    {
        public double FeldsparIGain { get; set; }
        public double FeldsparQGain { get; set; }
        public double IQRmsTarget { get; set; }
        public double DacConstantI { get; set; }
        public double DacConstantQ { get; set; }
        public double IQImbalance { get; set; }
        public ulong IGainDac { get; set; }
        public ulong QGainDac { get; set; }
        public ulong IDacOffset { get; set; }
        public ulong QDacOffset { get; set; }
        public double VirtualGain { get; set; }
        public double CenterFrequency { get; set; }
    }
}

namespace Agilent.SAPhysics.DSPSignal
{
    public enum DataType { Double, Float }

    public class DSPSignalData
    {
        public int Offset { get; set; }
        public DataType DataType { get; set; }
        public Array Buffer { get; set; }
    }

    /// <summary>
    /// A signal over a buffer the host gives: a float[] holds Float data, any other array Double.
    /// </summary>
    public class DSPSignal
    {
        public DSPSignal()
        {
        }

        public DSPSignal(Array buffer, int offset)
        {
            UseBuffer(buffer);
            Data.Offset = offset;
        }

        public DSPSignalData Data { get; } = new DSPSignalData();

        public double[] DefaultData
        {
            get { return (double[])Data.Buffer; }
        }

        protected void UseBuffer(Array buffer)
        {
            Data.Buffer = buffer;
            Data.DataType = buffer is float[] ? DataType.Float : DataType.Double;
        }
    }

    public class IQSignal : DSPSignal
    {
        public void AssignDataBuffer(Array buffer, int size)
        {
            UseBuffer(buffer);
        }
    }
}

namespace Agilent.SAPhysics.DSPSignal.PowAcq
{
    public enum FilterShapeSelect { NONE, GAUSSIAN, FLATTOP, RAISEDCOS }

    public struct PowAcqResolvedSettings
    {
        public double AcquisitionBW;
        public double AcquisitionTime;
        public int AcquisitionPoints;
        public double SampleRate;
        public int Samples;
        public int Decimation;
        public FilterShapeSelect ChanFilterShape;
        public double ChanFilterBW;
        public double ChanFilterAlpha;
    }
}

namespace Agilent.SAPhysics.PowerRanging
{
    public class FrontEndSetup
    {
        public double InputPower { get; set; }
    }

    public class ModularFrontEndSetup : FrontEndSetup
    {
        public double PeakToAveragePowerRatio { get; set; }
        public double MixerLevelOffset { get; set; }
    }
}

namespace Agilent.SAPhysics.FixedTunedAcquisition
{
    public class FixedTunedAcquisitionParameters
    {
        public LocationType DataSourceLocationType { get; set; }
        public string DataSourceLocation { get; set; }
        public SimulationType DataSourceSimulationType { get; set; }
        public double IFBW { get; set; }
        public double SampleTime { get; set; }
        public double AcquisitionTime { get; set; }
        public double CenterFrequency { get; set; }
        public double MechAttenuation { get; set; }
        public double ElecAttenuation { get; set; }
        public int AcquisitionPoints { get; set; }
        public bool ADCDirect { get; set; }
        public bool MechanicalAttenuatorBypass { get; set; }
        public bool ElecAttBypass { get; set; }
        public bool UseExternalSwitchBox { get; set; }
        public FrontEndSetup FrontEndSetup { get; set; }
        public MpaPreampLevel ExternalRxPreampLevel { get; set; }
        public MpaRxInSwitch ExternalRxInSwitch { get; set; }
        public CaptureBitPackingEnum CaptureBitPacking { get; set; }
    }
}

namespace Agilent.SAPhysics.PowerAcquisition
{
    public class PowerAcquisitionParameters
    {
        public RBWType FilterShape { get; set; }
        public double AcquisitionBW { get; set; }
        public double AcquisitionTime { get; set; }
        public int AcquisitionPoints { get; set; }
        public LocationType DataSourceLocationType { get; set; }
        public SimulationType DataSourceSimulationType { get; set; }
        public string DataSourceLocation { get; set; }
    }
}

namespace Agilent.SAPhysics.ListSequence
{
    public class ListSequenceParameters { }

    public class SacqListSeqConfig : HADS.SigAcq.SacqBaseConfig
    {
        public int NumAcquisitions { get; set; }
        public SacqListSeqAcqConfig[] Acquisitions { get; set; }
        public EventHandler SequencePreparedMethod { get; set; }
    }

    public class SacqListSeqAcqConfig
    {
        public int AdjustedPoints { get; set; }
        public int AcquisitionPoints { get; set; }
        public int NumPowerAccumulations { get; set; }
        public double IFBW { get; set; }
        public double SampleRate { get; set; }
        public HADS.SigAcq.SacqTriggerConfig TriggerConfig { get; set; }
        public SacqListSeqPwrAccConfig[] PowerAccumulations { get; set; }
    }

    public class SacqListSeqPwrAccConfig
    {
        public double IFBW { get; set; }
        public double SampleRate { get; set; }
    }

    public class SacqListSeqResult : HADS.SigAcq.SacqBaseResult
    {
        public IFTypes ActualIFType { get; set; }
        public bool ADCOverRange { get; set; }
        public SacqListSeqAcqResult[] Acquisitions { get; set; }
        public global::Agilent.SAPhysics.DSPSignal.DSPSignal Signal { get; private set; }

        /// <summary>
        /// One value for each power accumulation of each acquisition that the sequence runs.
        /// </summary>
        public override void SetDataBufferSize(HADS.SigAcq.SacqBaseConfig config)
        {
            SacqListSeqConfig listConfig = (SacqListSeqConfig)config;
            int size = listConfig.Acquisitions.Take(listConfig.NumAcquisitions).Sum(a => a.NumPowerAccumulations);
            Signal = new global::Agilent.SAPhysics.DSPSignal.DSPSignal(new double[size], 0);
        }
    }

    public class SacqListSeqAcqResult
    {
        public bool PreviewOnly { get; set; }
        public bool ADCOverRange { get; set; }
        public int AcquiredPoints { get; set; }
        public double ActualIFBW { get; set; }
        public double ActualSamplePeriod { get; set; }
        public SacqListSeqPwrAccResult[] PwrAccResults { get; set; }
    }

    public class SacqListSeqPwrAccResult
    {
        public double ActualIFBW { get; set; }
        public double ActualSamplePeriod { get; set; }
        public bool ADCOverRange { get; set; }
    }
}
