// Stand-in for the host framework's acquisition and generation services (HADS and its
// namespaces): return codes, the error report, acquisition settings and results, and trigger
// events. The real framework can't be had.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;

namespace HADS
{
    public enum SacqReturnCODE
    {
        NoError = 0,
        ErrorAbortRequest = 1,
        ErrorPimSpecific = 10
    }

    public enum ReportEnumType { INSTRUMENT_SPECIFIC }

    /// <summary>
    /// Keeps every error the modules report, in order, for the host to read.
    /// </summary>
    public class HadsErrorBuilder
    {
        public static HadsErrorBuilder Instance { get; } = new HadsErrorBuilder();

        public List<string> Errors { get; } = new List<string>();

        public void insertError(ReportEnumType type, string message)
        {
            string error = type + ": " + message;
            Errors.Add(error);
            Trace.WriteLine(error);
        }
    }
}

namespace HADS.SigAcq
{
    public delegate void InsertErrorDelegate(ReportEnumType type, string message);

    public struct SacqResolvedSettings
    {
        public double SamplePeriod;
        public double IfBandwidth;
        public double AcquisitionTime;
        public int NumberOfPoints;
    }

    public class SacqBaseConfig { }

    public class SacqBaseResult
    {
        /// <summary>
        /// Sizes the result's data for the configuration; a result that keeps no data has nothing to do.
        /// </summary>
        public virtual void SetDataBufferSize(SacqBaseConfig config)
        {
        }
    }

    public class SacqIQResult
    {
        public SacqIQResult(DSPSignal signal)
        {
            Signal = signal;
        }

        public int AcquiredPoints { get; set; }
        public double ActualIFBW { get; set; }
        public double ActualSamplePeriod { get; set; }
        public DSPSignal Signal { get; }
    }

    public class SacqADCResult
    {
        public int AcquiredPoints { get; set; }
        public double ActualIFBW { get; set; }
        public double ActualSamplePeriod { get; set; }
    }

    public class SacqBucketResult
    {
        public SacqBucketResult(DSPSignal signal)
        {
            Signal = signal;
        }

        public DSPSignal Signal { get; }
    }

    public class SacqTriggerConfig
    {
        public TriggerSource TriggerType { get; set; }
    }

    public delegate void FireWaitForTriggerDelegate(object sender, WaitForTriggerEventArgs e);

    public delegate void FireTriggerDelegate(object sender, EventArgs e);

    public delegate void FireWaitingToArmTriggerDelegate(object sender, WaitingToArmTriggerEventArgs e);

    public class WaitForTriggerEventArgs : EventArgs
    {
        public WaitForTriggerEventArgs(bool waitingForTrigger)
        {
            WaitingForTrigger = waitingForTrigger;
        }

        public bool WaitingForTrigger { get; }
    }

    public class WaitingToArmTriggerEventArgs : EventArgs
    {
        public WaitingToArmTriggerEventArgs(bool waitingToArm)
        {
            WaitingToArm = waitingToArm;
        }

        public bool WaitingToArm { get; }
    }
}

namespace HADS.SigGen
{
    public enum SigGenReturnCode { NO_ERROR, NOT_INITIALIZED, ABORTED_NOT_FOUND }

    public class SigGenTriggerOutSetup { }

    public class SigGenMarker { }
}

namespace Keysight.M9000.PowerSpectralEngine.Adapters
{
    public interface ISteppedSpectrumAdapter { }
}
