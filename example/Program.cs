// PimHost: plays the host framework's part. It creates the two simulated modules, hands them the
// switch box, runs one IQ acquisition and one signal-generation step, and prints what they give.
using System;
using System.Collections.Generic;
using Agilent.ObtPhysics;
using Agilent.ObtPhysics.Mpa;
using Agilent.Physics;
using Agilent.Physics.DataSource;
using Agilent.SAPhysics.CRFSPlay;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.FixedTunedAcquisition;
using HADS;
using HADS.SigAcq;

namespace PimHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The one SimulatedMpa goes to both modules. Whatever Tx or Rx setup either module
            // makes through it can be read back from this object afterwards, as happens at the end
            // of Main.
            var box = new SimulatedMpa();
            var source = new PimVirtualSource { Mpa = box };
            var receiver = new PimVirtualRx { Mpa = box };
            source.Open();
            source.Initialize();
            receiver.Open();
            receiver.Initialize();
            Console.WriteLine("Source:   {0} {1} ({2})", source.ModelName, source.SerialNumber, source.Type);
            Console.WriteLine("Receiver: {0} {1} ({2})", receiver.ModelName, receiver.SerialNumber, receiver.Type);

            // One IQ acquisition, from the file given or from simulated CW data.
            var abort = new AbortHandler();
            // With a command-line argument the samples come from that file path. Without one they
            // are simulated CW data and the location stays null. The request is 8 points at 1e9 Hz
            // with an 8e6 Hz IF bandwidth.
            var input = new FixedTunedAcquisitionParameters
            {
                CenterFrequency = 1e9,
                IFBW = 8e6,
                AcquisitionPoints = 8,
                DataSourceLocationType = args.Length > 0 ? LocationType.File : LocationType.SimulatedData,
                DataSourceLocation = args.Length > 0 ? args[0] : null,
                DataSourceSimulationType = SimulationType.CW
            };
            // The struct starts zeroed, so any field PreviewIQ does not fill prints as 0.
            var resolved = new SacqResolvedSettings();
            receiver.PreviewIQ(input, ref resolved);
            Console.WriteLine("IQ: {0} points, sample period {1} s, IF bandwidth {2} Hz, acquisition time {3} s",
                resolved.NumberOfPoints, resolved.SamplePeriod, resolved.IfBandwidth, resolved.AcquisitionTime);
            // SetupIQAcquisition may replace this ID through ref, and arm and retrieve are given
            // whatever value it holds after that call.
            int acquisitionID = 0;
            receiver.SetupIQPairs(input, resolved, abort);
            receiver.SetupIQAcquisition(ref acquisitionID, abort);
            receiver.ArmIQAcquisition(acquisitionID, abort);
            // Holds interleaved I/Q doubles, two per point, with room for at least 5 points. The
            // loop below reads 4 pairs (8 doubles), so it stays in range even when fewer points
            // resolve: 8 points give 16 doubles, and 0 points give 10.
            var data = new double[2 * Math.Max(resolved.NumberOfPoints, 5)];
            // A double[] buffer makes the signal's data type Double, starting at offset 0.
            var result = new SacqIQResult(new DSPSignal(data, 0));
            receiver.RetrieveIQResults(acquisitionID, result, false, abort);
            // The list belongs to a process-wide singleton, so it holds every error reported so
            // far, not only those from this acquisition.
            foreach (string error in HadsErrorBuilder.Instance.Errors)
            {
                Console.WriteLine("Error reported: {0}", error);
            }
            Console.WriteLine("Acquired {0} points; first pairs:", result.AcquiredPoints);
            // Always prints 4 pairs, whatever AcquiredPoints says. Slots the receiver did not
            // write still hold the array's initial zeros.
            for (int i = 0; i < 4; i++)
            {
                Console.WriteLine("  I {0,12:G6}  Q {1,12:G6}", data[2 * i], data[2 * i + 1]);
            }

            // One time step of signal generation through the switch box.
            var play = new CRFSPlayParameters
            {
                UseExternalSwitchBox = true,
                TimeStepData = new List<CRFSPlayTimeStep>
                {
                    new CRFSPlayTimeStep { Frequency = 1.9e9, Amplitude = -10, ExternalTxAmpCorrection = 1.5, ExternalTxOutOn = true }
                }
            };
            // Arguments run left to right, so initiate, setup and start happen in that order
            // before anything prints.
            Console.WriteLine("Signal generation: {0}, {1}, {2}", source.InitiateSignalGeneration(play, abort),
                source.SetupSignalGeneration(), source.StartSignalGeneration());
            source.CleanupSignalGeneration();
            // LastTxSetup stays null until something calls SetupTx on the box.
            // SimulatedMpa.GetTxCorrection adds the correction to the amplitude, so if the step
            // passed through it this reads 1.9e9 Hz at -10 + 1.5 = -8.5 dBm, output on.
            Console.WriteLine("Switch box Tx setup: {0} Hz at {1} dBm, output {2}; Tx temperature updates: {3}",
                box.LastTxSetup.Frequency, box.LastTxSetup.Level, box.LastTxSetup.OutputOn ? "on" : "off", box.TxTemperatureUpdates);

            source.Shutdown();
            receiver.Shutdown();
            Console.WriteLine("Both modules shut down.");
        }
    }
}
