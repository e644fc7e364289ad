// Stand-in for the host framework's physics layer (Agilent.Physics and its namespaces): abort
// handling, hardware enums, capability containers, tracing, data-source and capture-playback
// types, the capabilities XML reader and the source status flags. The real framework can't be had.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Agilent.Physics
{
    /// <summary>
    /// Handed to the modules by the host, which asks for an abort through RequestAbort.
    /// </summary>
    public class AbortHandler
    {
        private bool m_AbortRequested;

        public void RequestAbort()
        {
            m_AbortRequested = true;
        }

        public bool abortRequested()
        {
            return m_AbortRequested;
        }
    }

    public enum HwDeploymentType { Source, Real }

    public enum LatchType { Register }

    public enum TriggerSource { Immediate, External0, Video, RfBurst, FreeRun }

    public enum SignalInput { RF }

    public enum RBWType { Flat, FftFlat, Gaussian }

    public enum IFTypes { Narrow }

    public enum FrequencyReferenceType { Internal, ExternalPulse, ExternalSingle }

    public interface ICapability { }

    public class HWCapability
    {
        public class CompleteEventArgs : EventArgs
        {
            public CompleteEventArgs(Hashtable query)
            {
                Query = query;
            }

            public Hashtable Query { get; }
        }
    }

    public class HWConstructInfo
    {
        public string InstrumentModelNumber { get; set; }
        public string HadsPath { get; set; }
        public string ModuleIdentifier { get; set; }
    }

    public class HWCapabilitiesContainer
    {
        public SignalInput[] SignalInputs { get; set; }
        public string[] HwReportedOptions { get; set; }
        public double MinFreq { get; set; }
        public double MaxFreq { get; set; }
        public double MaxIFBWFlat { get; set; }
        public double MinIFBWFlat { get; set; }
        public double MinExtRefFreq { get; set; }
        public double MaxExtRefFreq { get; set; }
        public double MaxRFInputLevel { get; set; }
        public double MinMechAtten { get; set; }
        public double MaxMechAtten { get; set; }
        public double MechAttenStep { get; set; }
        public double EAttenMaxFreq { get; set; }
        public double ElecAttenMinInDB { get; set; }
        public double ElecAttenMaxInDB { get; set; }
        public double ElecAttenStepInDB { get; set; }
        public double MinIFGain { get; set; }
        public double MaxIFGain { get; set; }
        public bool MechAttenPresent { get; set; }
        public bool ElecAttenPresent { get; set; }
        public bool RFPreampPresent { get; set; }
        public bool UWPreampPresent { get; set; }
        public bool RFPreselectorHWPresent { get; set; }
        public bool TGPresent { get; set; }
        public bool DCInputCoupling { get; set; }
        public bool ACInputCoupling { get; set; }

        public List<DifCapabilitiesContainer> DifCapabilities { get; private set; }
        public List<BaseTriggerCapabilities> TriggerCapabilities { get; private set; }
        public List<TriggerCapabilitiesContainer> TrigCapabilitiesContainers { get; } = new List<TriggerCapabilitiesContainer>();
        public FrequencyRefCapabilitiesContainer FreqRefCapabilitiesContainer { get; private set; }
        public InternalSourceCapabilitiesContainer InternalSourceCapabilitiesContainer { get; private set; }

        public void SetDifCapabilities(List<DifCapabilitiesContainer> difCapabilities)
        {
            DifCapabilities = difCapabilities;
        }

        public void SetTriggerCapabilities(List<BaseTriggerCapabilities> triggerCapabilities)
        {
            TriggerCapabilities = triggerCapabilities;
        }

        public void AddTrigCapabilitiesContainers(TriggerCapabilitiesContainer container)
        {
            TrigCapabilitiesContainers.Add(container);
        }

        public void SetFreqRefCapabilitiesContainer(FrequencyRefCapabilitiesContainer container)
        {
            FreqRefCapabilitiesContainer = container;
        }

        public void SetInternalSourceCapabilitiesContainer(InternalSourceCapabilitiesContainer container)
        {
            InternalSourceCapabilitiesContainer = container;
        }
    }

    public class InternalSourceCapabilitiesContainer
    {
        public ulong SourceArbMemorySizeBytes { get; set; }
        public double SourceArbSampleRateMaximum { get; set; }
        public int SyncPXIeID { get; set; }
        public bool SourceListSequence { get; set; }
        public bool SourcePowerSearch { get; set; }
        public bool SyncPXIeSupported { get; set; }
        public bool AlcAvailable { get; set; }
        public bool RuntimeScalingSupported { get; set; }
    }

    public class DifCapabilitiesContainer
    {
        public string Name { get; set; }
        public string IFType { get; set; }
        public string DigitalIQOutputBus { get; set; }
        public double MaxIFBw { get; set; }
        public double MaxSampleRate { get; set; }
        public double MinSampleRate { get; set; }
        public double IFFreq { get; set; }
        public double OverSampleRatio { get; set; }
        public double MaxCenterFrequency { get; set; }
        public double MinCenterFrequency { get; set; }
        public double MaxIFGain { get; set; }
        public double MinIFGain { get; set; }
        public double IFGainStep { get; set; }
        public int MinIQPoints { get; set; }
        public int MaxIQPoints { get; set; }
        public int MinCaptureSamples { get; set; }
        public int MaxCaptureSamples { get; set; }
        public long MaxCaptureSamples64 { get; set; }
        public string[] SupportedAcquisitionRequests { get; set; }
        public string[] SupportedChannelFilterShapes { get; set; }
        public string[] SupportedFilterShapes { get; set; }
        public string[] SupportedAccumulatorModes { get; set; }
        public string[] SupportedCaptureBitPacking { get; set; }
        public bool SampleRateEnabled { get; set; }
        public bool CapturePlaybackSupported { get; set; }
        public bool ExtendIfFlatness { get; set; }
        public bool IFWideMax { get; set; }
        public bool HardwareCorrectionsSupported { get; set; }
        public bool ADCDitherHighAvailable { get; set; }
        public bool SyncSupported { get; set; }
    }

    public class SweptDifCapabilitiesContainer : DifCapabilitiesContainer { }

    public class BaseTriggerCapabilities
    {
        public string TrigerName { get; set; }
        public bool DelaySupported { get; set; }
        public bool GlitchMaskSupported { get; set; }
        public bool HoldoffSupported { get; set; }
        public bool LevelSupported { get; set; }
        public bool SlopeSupported { get; set; }
        public double DelayMin { get; set; }
        public double DelayMax { get; set; }
        public double GlitchMaskMin { get; set; }
        public double GlitchMaskMax { get; set; }
        public double HoldoffMin { get; set; }
        public double HoldoffMax { get; set; }
        public double LevelMin { get; set; }
        public double LevelMax { get; set; }
    }

    public class TriggerCapabilities : BaseTriggerCapabilities { }

    public class ExtFrontTriggerCapabilities : BaseTriggerCapabilities
    {
        public bool PeriodSupported { get; set; }
    }

    public class RFBurstTriggerCapabilities : BaseTriggerCapabilities { }

    public class TriggerCapabilitiesContainer
    {
        public string[] SupportedDIFs { get; set; }
        public TriggerSource[] SupportedTriggers { get; set; }
        public string Name { get; set; }
    }

    public class FrequencyRefCapabilitiesContainer
    {
        public bool ExtRefPulseCapable { get; set; }
        public bool IsExtRefLockBWPathWideAvailable { get; set; }
        public bool IsExtRefLockBWPathXWideAvailable { get; set; }
        public double MaxExtRefFreq { get; set; }
        public double MinExtRefFreq { get; set; }
        public FrequencyReferenceType[] RefFreqSource { get; set; }
        public int RefTimebaseDACBitness { get; set; }
    }

    public class AlignmentInstanceInformation
    {
        public int AlignmentID { get; set; }
        public string AlignmentName { get; set; }
        public string AlignmentGroup { get; set; }
        public bool IsAlignNowAll { get; set; }
        public bool IsPowerUpAlign { get; set; }
        public bool IsFactoryOnly { get; set; }
        public double ValidTemperatureChange { get; set; }
        public TimeSpan ValidTimeChange { get; set; }
        public int Setup { get; set; }
        public Agilent.ObtPhysics.PimObject Pim { get; set; }
    }

    public class PhysicsPeerToPeerVectorModulatorArgs { }

    public class PhysicsPeerToPeerDigitizerArgs { }
}

namespace Agilent.Physics.Logging
{
    public static class PhysicsTrace
    {
        public static void TraceException(string context, Exception exception)
        {
            Trace.WriteLine(context + ": " + exception);
        }
    }
}

namespace Agilent.Physics.DataSource
{
    public enum LocationType { File, Dummy, SimulatedData }

    public enum SimulationType { CW, File }
}

namespace Agilent.Physics.DataChannel
{
    public enum CaptureBitPackingEnum { None, Best, PackedIQ }

    public class CapturePlaybackSettings
    {
        public AbortHandler AbortHandler { get; set; }
        public long Length { get; set; }
        public long Offset { get; set; }
        public Agilent.SAPhysics.DSPSignal.DataType DataType { get; set; }
        public object OutputBuffer { get; set; }
    }

    public class CapturePlaybackResults
    {
        public bool OverRange { get; set; }
        public long SamplesRead { get; set; }
    }
}

namespace Agilent.Physics.Util
{
    public static class HWCapablitiesUtility
    {
        /// <summary>
        /// Reads Capabilities.xml in info.HadsPath. Each child element of the element named after
        /// info.ModuleIdentifier sets the container property of its name to its value.
        /// </summary>
        public static void GetCapabilitiesByParsingXml(Assembly assembly, ref HWCapabilitiesContainer container, HWConstructInfo info)
        {
            XElement module = XDocument.Load(Path.Combine(info.HadsPath, "Capabilities.xml")).Root.Element(info.ModuleIdentifier);
            foreach (XElement setting in module.Elements())
            {
                PropertyInfo property = typeof(HWCapabilitiesContainer).GetProperty(setting.Name.LocalName);
                property.SetValue(container, Convert.ChangeType(setting.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
        }
    }
}

namespace Agilent.PhysicsServices
{
    /// <summary>
    /// The source's status flags, as the host reads them.
    /// </summary>
    public static class StatusReporter
    {
        public static bool SourceWaitingForTrigger { get; private set; }
        public static bool SourceInControlStream { get; private set; }

        public static void SetSourceWaitingForTrigger(bool waiting)
        {
            SourceWaitingForTrigger = waiting;
        }

        public static void SetSourceInControlStream(bool inControlStream)
        {
            SourceInControlStream = inControlStream;
        }
    }
}

namespace Agilent.ModularInstruments.Receiver
{
    public enum StartTriggerType { Immediate }
}
