/*
 * Unit tests for the simulated receiver module, driving it through the same call orders a
 * measurement uses. IQ and power acquisitions go preview, setup, arm, retrieve; list sequences go
 * initiate, start, retrieve. Other tests cover capture playback, capabilities, calibration files
 * and fixed readouts. Helpers at the top wrap the IQ sequence and temporary data files, so most
 * facts only set parameters and check results. File-backed sources read temp files that each test
 * deletes. Tests that write calibration or statistics files sit in a separate class in the Working
 * directory collection, so xUnit does not run them in parallel with other tests of that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.ObtPhysics;
using Agilent.ObtPhysics.Mpa;
using Agilent.Physics;
using Agilent.Physics.DataChannel;
using Agilent.Physics.DataSource;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.DSPSignal.PowAcq;
using Agilent.SAPhysics.FixedTunedAcquisition;
using Agilent.SAPhysics.ListSequence;
using Agilent.SAPhysics.PowerAcquisition;
using Agilent.SAPhysics.PowerRanging;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace PimVirtualModules.Tests
{
    public class ReceiverTests
    {
        private static void AssertCw(double value)
        {
            Assert.InRange(value, 0.0707107 - 1e-4, 0.0707107 + 1e-4);
        }

        /// <summary>
        /// Runs the IQ steps in the order the receiver needs. PreviewIQ fills the resolved settings
        /// that SetupIQPairs takes, and SetupIQAcquisition hands back the id used by arm and
        /// retrieve; each step must return NoError. The buffer holds two doubles per resolved point
        /// plus ten spare, so a test can check that nothing is written past the resolved points.
        /// </summary>
        private static double[] AcquireIQ(PimVirtualRx receiver, FixedTunedAcquisitionParameters input, out SacqIQResult result)
        {
            var abort = new AbortHandler();
            var resolved = new SacqResolvedSettings();
            receiver.PreviewIQ(input, ref resolved);
            int id = 0;
            Assert.Equal(SacqReturnCODE.NoError, receiver.SetupIQPairs(input, resolved, abort));
            Assert.Equal(SacqReturnCODE.NoError, receiver.SetupIQAcquisition(ref id, abort));
            Assert.Equal(SacqReturnCODE.NoError, receiver.ArmIQAcquisition(id, abort));
            var data = new double[2 * resolved.NumberOfPoints + 10];
            result = new SacqIQResult(new DSPSignal(data, 0));
            Assert.Equal(SacqReturnCODE.NoError, receiver.RetrieveIQResults(id, result, false, abort));
            return data;
        }

        private static string WriteFile(string text)
        {
            // Writes the text to a new temporary file and returns its path; callers delete the
            // file when done.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Opens_initializes_shuts_down_and_reports_identity()
        {
            var receiver = new PimVirtualRx();
            // IsOpen is false until Open, and Shutdown makes it false again.
            Assert.False(receiver.IsOpen);
            receiver.Open();
            receiver.Initialize();
            Assert.True(receiver.IsOpen);
            Assert.Equal("E660RECEIVERSIM", receiver.ModelName);
            Assert.Equal("US00000000SIM", receiver.SerialNumber);
            // Although simulated, the receiver reports the Real deployment type.
            Assert.Equal(HwDeploymentType.Real, receiver.Type);
            receiver.Shutdown();
            Assert.False(receiver.IsOpen);
        }

        [Fact]
        public void IQ_acquisition_returns_simulated_cw_data()
        {
            var receiver = new PimVirtualRx();
            receiver.Open();
            var input = new FixedTunedAcquisitionParameters
            {
                IFBW = 8e6, AcquisitionPoints = 5,
                DataSourceLocationType = LocationType.SimulatedData, DataSourceSimulationType = SimulationType.CW
            };
            // Five points at IFBW 8e6 report a 1e-7 s period and fill exactly ten doubles with CW,
            // leaving data[10], the first spare slot, at zero.
            double[] data = AcquireIQ(receiver, input, out SacqIQResult result);

            Assert.Equal(5, result.AcquiredPoints);
            Assert.Equal(8e6, result.ActualIFBW);
            Assert.Equal(1e-7, result.ActualSamplePeriod, 15);
            Assert.All(data.Take(10), AssertCw);
            Assert.Equal(0.0, data[10]);
        }

        [Fact]
        public void IQ_acquisition_reads_a_one_line_data_file()
        {
            // One line holds the sample period, then seven values. Only three whole points come
            // from seven values, yet the seventh value is still copied. The request for 10 points
            // is cut to what the file holds.
            string path = WriteFile("1e-7 0.1 0.2 0.3 0.4 0.5 0.6 0.7\n");
            var input = new FixedTunedAcquisitionParameters
            {
                AcquisitionPoints = 10, DataSourceLocationType = LocationType.File, DataSourceLocation = path,
                DataSourceSimulationType = SimulationType.CW
            };
            double[] data = AcquireIQ(new PimVirtualRx(), input, out SacqIQResult result);

            Assert.Equal(1e-7, result.ActualSamplePeriod);
            Assert.Equal(3, result.AcquiredPoints);
            Assert.Equal(new[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.0 }, data.Take(8));
            File.Delete(path);
        }

        [Fact]
        public void IQ_acquisition_reads_a_data_file_with_one_point_a_line()
        {
            // Here the period sits on its own line, and values come one or two per line with a
            // blank line between. Reading stops after three points (six values), so 0.7 and 0.8
            // are never copied.
            string path = WriteFile("2e-7\n0.1 0.2\n\n0.3\n0.4\n0.5 0.6\n0.7 0.8\n");
            var input = new FixedTunedAcquisitionParameters
            {
                AcquisitionPoints = 3, DataSourceLocationType = LocationType.File, DataSourceLocation = path,
                DataSourceSimulationType = SimulationType.CW
            };
            double[] data = AcquireIQ(new PimVirtualRx(), input, out SacqIQResult result);

            Assert.Equal(2e-7, result.ActualSamplePeriod);
            Assert.Equal(3, result.AcquiredPoints);
            Assert.Equal(new[] { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.0 }, data.Take(7));
            File.Delete(path);
        }

        [Fact]
        public void IQ_data_sources_fall_back_to_dummy_data()
        {
            var receiver = new PimVirtualRx();
            // The Dummy location gives the same CW window as simulated data.
            var input = new FixedTunedAcquisitionParameters { IFBW = 8e6, AcquisitionPoints = 5, DataSourceLocationType = LocationType.Dummy };
            Assert.All(AcquireIQ(receiver, input, out _).Take(10), AssertCw);

            input.DataSourceLocationType = LocationType.SimulatedData;
            input.DataSourceSimulationType = SimulationType.File;
            // Simulated data with the File simulation type gives values within 1e-4 of zero.
            Assert.All(AcquireIQ(receiver, input, out _).Take(10), v => Assert.InRange(v, -1e-4, 1e-4));

            // This fixed pattern is what an unknown location type and both failing file cases are
            // expected to produce.
            double[] dummy = { 0.2236068, 0.0, 0.0, 0.707107, 2.23606e-05, 0.0, 0.0, 0.2236068, 0.707107, 0.0 };
            // 99 is not a defined LocationType, so the acquisition falls back to the pattern
            // above.
            input.DataSourceLocationType = (LocationType)99;
            Assert.Equal(dummy, AcquireIQ(receiver, input, out _).Take(10));

            // HadsErrorBuilder is a shared singleton, so the count is taken first to pick out the
            // single message this acquisition adds.
            int errors = HadsErrorBuilder.Instance.Errors.Count;
            input.DataSourceLocationType = LocationType.File;
            input.DataSourceLocation = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            input.DataSourceSimulationType = SimulationType.CW;
            // A missing file gives the fallback pattern, zero acquired points and one "No file
            // exists" error.
            Assert.Equal(dummy, AcquireIQ(receiver, input, out SacqIQResult result).Take(10));
            Assert.Equal(0, result.AcquiredPoints);
            Assert.Contains("No file exists", HadsErrorBuilder.Instance.Errors.Skip(errors).Single());

            // Parsing fails on the third line: the one point read before it is still counted, but
            // the buffer gets the fallback pattern.
            string bad = WriteFile("1e-7\n0.1 0.2\nnot-a-number\n");
            input.DataSourceLocation = bad;
            Assert.Equal(dummy, AcquireIQ(receiver, input, out result).Take(10));
            Assert.Equal(1, result.AcquiredPoints);
            File.Delete(bad);
        }

        [Fact]
        public void IQ_preview_resolves_rate_points_and_bit_packing()
        {
            var receiver = new PimVirtualRx();
            var resolved = new SacqResolvedSettings();
            // (1e-6 - 1e-12) / 1e-7 is 9.99999, yet the points come out as 10, not truncated to 9.
            // The resolved IF bandwidth is 8e6 and packing stays None.
            var input = new FixedTunedAcquisitionParameters { SampleTime = 1e-7, AcquisitionTime = 1e-6 - 1e-12 };
            receiver.PreviewIQ(input, ref resolved);
            Assert.Equal(1e-7, resolved.SamplePeriod);
            Assert.Equal(8e6, resolved.IfBandwidth, 6);
            Assert.Equal(10, resolved.NumberOfPoints);
            Assert.Equal(CaptureBitPackingEnum.None, input.CaptureBitPacking);

            // ADCDirect forces PackedIQ and lifts 11 points to 12. The acquisition time is still
            // 11 × 1e-7 s, from the requested points.
            input = new FixedTunedAcquisitionParameters { IFBW = 8e6, AcquisitionPoints = 11, ADCDirect = true };
            receiver.PreviewIQ(input, ref resolved);
            Assert.Equal(CaptureBitPackingEnum.PackedIQ, input.CaptureBitPacking);
            Assert.Equal(12, resolved.NumberOfPoints);
            Assert.Equal(11e-7, resolved.AcquisitionTime, 15);

            // With Best, packing depends on IFBW: 16e6 picks PackedIQ, while 8e6 keeps None and
            // leaves the 11 points as they are.
            input = new FixedTunedAcquisitionParameters { IFBW = 16e6, AcquisitionPoints = 11, CaptureBitPacking = CaptureBitPackingEnum.Best };
            receiver.PreviewIQ(input, ref resolved);
            Assert.Equal(CaptureBitPackingEnum.PackedIQ, input.CaptureBitPacking);
            input = new FixedTunedAcquisitionParameters { IFBW = 8e6, AcquisitionPoints = 11, CaptureBitPacking = CaptureBitPackingEnum.Best };
            receiver.PreviewIQ(input, ref resolved);
            Assert.Equal(CaptureBitPackingEnum.None, input.CaptureBitPacking);
            Assert.Equal(11, resolved.NumberOfPoints);
        }

        [Fact]
        public void IQ_setup_ranges_the_switch_box_preamp()
        {
            // SimulatedMpa records what the receiver sets on it, so the switch, preamp level and
            // temperature update count can be read back.
            var box = new SimulatedMpa();
            var receiver = new PimVirtualRx { Mpa = box };
            var input = new FixedTunedAcquisitionParameters
            {
                UseExternalSwitchBox = true, ExternalRxInSwitch = MpaRxInSwitch.RxIn2, ExternalRxPreampLevel = MpaPreampLevel.Low
            };
            Assert.Equal(SacqReturnCODE.NoError, receiver.SetupIQPairs(input, new SacqResolvedSettings(), new AbortHandler()));
            // RxIn2 gives switch index 1 and RxIn1 gives 0; each SetupIQPairs call with the switch
            // box on adds one temperature update.
            Assert.Equal(1, box.RxInSwitch);
            Assert.Equal(MpaPreampLevel.Low, box.RxPreampLevel);
            Assert.Equal(1, box.RxTemperatureUpdates);

            input.ExternalRxInSwitch = MpaRxInSwitch.RxIn1;
            // A front-end input power of -50 leaves the preamp High, even though
            // ExternalRxPreampLevel still asks for Low.
            input.FrontEndSetup = new ModularFrontEndSetup { InputPower = -50 };
            receiver.SetupIQPairs(input, new SacqResolvedSettings(), new AbortHandler());
            Assert.Equal(0, box.RxInSwitch);
            Assert.Equal(MpaPreampLevel.High, box.RxPreampLevel);
            Assert.Equal(2, box.RxTemperatureUpdates);
        }

        [Fact]
        public void IQ_acquisition_steps_stop_on_an_abort_and_preliminary_results_carry_no_data()
        {
            var receiver = new PimVirtualRx();
            var input = new FixedTunedAcquisitionParameters { IFBW = 8e6, AcquisitionPoints = 4, DataSourceLocationType = LocationType.SimulatedData };
            var resolved = new SacqResolvedSettings();
            receiver.PreviewIQ(input, ref resolved);
            var abort = new AbortHandler();
            receiver.SetupIQPairs(input, resolved, abort);
            var data = new double[8];
            var result = new SacqIQResult(new DSPSignal(data, 0));
            // After only SetupIQPairs, retrieving with an arbitrary id of 66 and the flag set to
            // true reports 4 points but leaves the buffer all zeros.
            Assert.Equal(SacqReturnCODE.NoError, receiver.RetrieveIQResults(66, result, true, abort));
            Assert.Equal(4, result.AcquiredPoints);
            Assert.All(data, v => Assert.Equal(0.0, v));
            var adc = new SacqADCResult();
            // ADC results report the same point count and IFBW as the IQ setup.
            Assert.Equal(SacqReturnCODE.NoError, receiver.RetrieveADCResults(66, adc, false, abort));
            Assert.Equal(4, adc.AcquiredPoints);
            Assert.Equal(8e6, adc.ActualIFBW);

            // Once an abort is requested, every step returns ErrorAbortRequest, and
            // SetupIQAcquisition also resets the id to 0.
            abort.RequestAbort();
            int id = 5;
            Assert.Equal(SacqReturnCODE.ErrorAbortRequest, receiver.SetupIQPairs(input, resolved, abort));
            Assert.Equal(SacqReturnCODE.ErrorAbortRequest, receiver.SetupIQAcquisition(ref id, abort));
            Assert.Equal(0, id);
            Assert.Equal(SacqReturnCODE.ErrorAbortRequest, receiver.ArmIQAcquisition(id, abort));
            Assert.Equal(SacqReturnCODE.ErrorAbortRequest, receiver.RetrieveIQResults(id, result, false, abort));
            Assert.Equal(SacqReturnCODE.ErrorAbortRequest, receiver.RetrieveADCResults(id, adc, false, abort));
        }

        [Fact]
        public void Capture_playback_fills_double_and_float_buffers_from_the_offset()
        {
            var receiver = new PimVirtualRx();
            var doubles = new double[8];
            var results = new CapturePlaybackResults();
            // Offset counts in samples of two doubles: an offset of 1 leaves indices 0-1 zero, and
            // three samples fill indices 2-7.
            var settings = new CapturePlaybackSettings { Length = 3, Offset = 1, DataType = DataType.Double, OutputBuffer = doubles };
            Assert.Equal(SacqReturnCODE.NoError, receiver.ReadCaptureData(settings, results, null));
            Assert.Equal(3, results.SamplesRead);
            Assert.Equal(new[] { 0.0, 0.0 }, doubles.Take(2));
            Assert.All(doubles.Skip(2), AssertCw);

            var floats = new float[6];
            // Three samples fill all six floats.
            settings = new CapturePlaybackSettings { Length = 3, DataType = DataType.Float, OutputBuffer = floats };
            receiver.ReadCaptureData(settings, results, null);
            Assert.All(floats, v => AssertCw(v));

            // Abort is read from the settings object, since the call's last argument is null.
            settings.AbortHandler = new AbortHandler();
            settings.AbortHandler.RequestAbort();
            Assert.Equal(SacqReturnCODE.ErrorAbortRequest, receiver.ReadCaptureData(settings, results, null));
        }

        [Fact]
        public void Capabilities_of_a_named_model_come_from_the_capabilities_file()
        {
            var container = new HWCapabilitiesContainer();
            // E6640A is found in the capabilities file, which also sets ModuleIdentifier on the
            // info object and leaves DifCapabilities null.
            var info = new HWConstructInfo { InstrumentModelNumber = "E6640A" };
            new PimVirtualRx().GetCapabilities(ref container, info);
            Assert.Equal("M9430A", info.ModuleIdentifier);
            Assert.Equal(5.5e7, container.MinFreq);
            Assert.Equal(6.08e9, container.MaxFreq);
            Assert.Equal(1e6, container.MinIFBWFlat);
            Assert.Equal(160e6, container.MaxIFBWFlat);
            Assert.Equal(new[] { SignalInput.RF }, container.SignalInputs);
            Assert.Equal(new[] { "BTS", "MSS" }, container.HwReportedOptions);
            Assert.Null(container.DifCapabilities);
        }

        [Fact]
        public void Capabilities_of_other_models_are_built_in_code()
        {
            var container = new HWCapabilitiesContainer();
            // An unknown model gets capabilities built in code: two DIF entries, four triggers,
            // one trigger container and a frequency reference with no sources.
            new PimVirtualRx().GetCapabilities(ref container, new HWConstructInfo { InstrumentModelNumber = "OTHER" });
            Assert.Equal(160e6, container.MaxIFBWFlat);
            Assert.Equal(30, container.MaxMechAtten);
            Assert.Equal(container.MaxFreq, container.EAttenMaxFreq);
            Assert.Equal(new[] { "DIF10", "WBDIF" }, container.DifCapabilities.Select(d => d.Name));
            Assert.IsType<SweptDifCapabilitiesContainer>(container.DifCapabilities[0]);
            Assert.Equal(160e6, container.DifCapabilities[1].MaxIFBw);
            Assert.Equal(new[] { "Immediate", "External0", "Video", "RfBurst" }, container.TriggerCapabilities.Select(t => t.TrigerName));
            Assert.IsType<RFBurstTriggerCapabilities>(container.TriggerCapabilities[3]);
            Assert.Equal("DIF10", container.TrigCapabilitiesContainers.Single().Name);
            Assert.Equal(new[] { "DIF10", "WBDIF" }, container.TrigCapabilitiesContainers[0].SupportedDIFs);
            Assert.Empty(container.FreqRefCapabilitiesContainer.RefFreqSource);
            Assert.Equal(16, container.FreqRefCapabilitiesContainer.RefTimebaseDACBitness);
        }

        [Fact]
        public void Max_IF_bandwidth_depends_on_the_filter()
        {
            var receiver = new PimVirtualRx();
            // Flat and FftFlat each have their own limit; Gaussian gets 0.
            Assert.Equal(8e6, receiver.MaxIFBw(RBWType.Flat));
            Assert.Equal(1.6e8, receiver.MaxIFBw(RBWType.FftFlat));
            Assert.Equal(0, receiver.MaxIFBw(RBWType.Gaussian));
        }

        [Fact]
        public void Power_acquisition_previews_the_worked_example_then_acquires()
        {
            var receiver = new PimVirtualRx();
            var input = new PowerAcquisitionParameters
            {
                FilterShape = RBWType.Gaussian, AcquisitionBW = 1e6, AcquisitionPoints = 1001, AcquisitionTime = 1e-3,
                DataSourceLocationType = LocationType.SimulatedData, DataSourceSimulationType = SimulationType.CW
            };
            // For a 1e6 Gaussian bandwidth with 1001 points over 1e-3 s, the preview resolves
            // decimation 4 at 4e6 samples/s. That gives 4004 samples, which is 1001 points × 4
            // rather than 4e6 × 1e-3 = 4000, while the acquisition time stays 1e-3.
            Assert.True(receiver.PreviewPowerAcquisition(input, false, out PowAcqResolvedSettings resolved));
            Assert.Equal(4, resolved.Decimation);
            Assert.Equal(4e6, resolved.SampleRate, 3);
            Assert.Equal(4004, resolved.Samples);
            Assert.Equal(1e-3, resolved.AcquisitionTime, 12);
            Assert.Equal(FilterShapeSelect.GAUSSIAN, resolved.ChanFilterShape);
            Assert.Equal(1e6, resolved.ChanFilterBW);

            var abort = new AbortHandler();
            Assert.Equal(SacqReturnCODE.NoError, receiver.SetupSignalPathForPowerAcquistion(input, resolved, abort));
            Assert.Equal(SacqReturnCODE.NoError, receiver.SetupAcquisitionHWForPowerAcquisition(1, abort));
            Assert.Equal(SacqReturnCODE.NoError, receiver.ArmPowerAcquisition(1, abort));
            // The buffer holds 2 × Samples doubles, and every one gets CW.
            var data = new double[2 * resolved.Samples];
            Assert.Equal(SacqReturnCODE.NoError, receiver.RetrievePowerAcquisitionResults(1, new SacqBucketResult(new DSPSignal(data, 0)), abort));
            Assert.All(data, AssertCw);

            input.DataSourceLocationType = LocationType.Dummy;
            receiver.SetupSignalPathForPowerAcquistion(input, resolved, abort);
            // With Dummy, only the first 40 doubles get the constant, whatever Samples is, and the
            // 41st stays zero.
            data = new double[41];
            receiver.RetrievePowerAcquisitionResults(1, new SacqBucketResult(new DSPSignal(data, 0)), abort);
            Assert.All(data.Take(40), v => Assert.Equal(0.707107, v));
            Assert.Equal(0.0, data[40]);

            abort.RequestAbort();
            // After an abort, retrieve returns ErrorAbortRequest even with a null result.
            Assert.Equal(SacqReturnCODE.ErrorAbortRequest, receiver.RetrievePowerAcquisitionResults(1, null, abort));
        }

        /// <summary>
        /// Each row gives shape, bandwidth, points and time, then the expected return flag,
        /// bandwidth, sample rate, decimation and filter. All three false rows give NONE. The true
        /// rows don't map filters by name: Flat gives GAUSSIAN, Gaussian gives RAISEDCOS and
        /// FftFlat gives FLATTOP. ChanFilterAlpha is 0.5 in every row.
        /// </summary>
        [Theory]
        [InlineData(RBWType.Gaussian, 170e6, 1001, 1e-3, false, 160e6, 200e6, 1, FilterShapeSelect.NONE)]
        [InlineData(RBWType.Gaussian, 1e6, 1001, 1e-6, false, 160e6, 200e6, 1, FilterShapeSelect.NONE)]
        [InlineData(RBWType.Gaussian, 150e6, 31, 1e-6, false, 144e6, 180e6, 6, FilterShapeSelect.NONE)]
        [InlineData(RBWType.Flat, 60e6, 1001, 1e-3, true, 60e6, 200e6, 200, FilterShapeSelect.GAUSSIAN)]
        [InlineData(RBWType.Gaussian, 100e6, 1001, 1e-3, true, 100e6, 200e6, 200, FilterShapeSelect.RAISEDCOS)]
        [InlineData(RBWType.FftFlat, 1e6, 1001, 1e-3, true, 1e6, 2e6, 2, FilterShapeSelect.FLATTOP)]
        public void Power_acquisition_preview_picks_rate_and_filter(RBWType shape, double bw, int points, double time,
            bool even, double resolvedBw, double sampleRate, int decimation, FilterShapeSelect filter)
        {
            var input = new PowerAcquisitionParameters { FilterShape = shape, AcquisitionBW = bw, AcquisitionPoints = points, AcquisitionTime = time };
            Assert.Equal(even, new PimVirtualRx().PreviewPowerAcquisition(input, false, out PowAcqResolvedSettings resolved));
            Assert.Equal(resolvedBw, resolved.AcquisitionBW, 0);
            Assert.Equal(sampleRate, resolved.SampleRate, 0);
            Assert.Equal(decimation, resolved.Decimation);
            Assert.Equal(filter, resolved.ChanFilterShape);
            Assert.Equal(0.5, resolved.ChanFilterAlpha, 6);
        }

        /// <summary>
        /// Two acquisitions. The first sets SampleRate and has two accumulations, one set by IFBW
        /// and one by SampleRate. The second sets IFBW, uses an External0 trigger and has one
        /// accumulation. The list test's expected periods and bandwidths come from these numbers.
        /// </summary>
        private static SacqListSeqConfig ListConfig(EventHandler prepared)
        {
            return new SacqListSeqConfig
            {
                NumAcquisitions = 2,
                SequencePreparedMethod = prepared,
                Acquisitions = new[]
                {
                    new SacqListSeqAcqConfig
                    {
                        AcquisitionPoints = 100, SampleRate = 10e6, NumPowerAccumulations = 2,
                        TriggerConfig = new SacqTriggerConfig { TriggerType = TriggerSource.Immediate },
                        PowerAccumulations = new[] { new SacqListSeqPwrAccConfig { IFBW = 1e6 }, new SacqListSeqPwrAccConfig { SampleRate = 2e6 } }
                    },
                    new SacqListSeqAcqConfig
                    {
                        AcquisitionPoints = 50, IFBW = 4e6, NumPowerAccumulations = 1,
                        TriggerConfig = new SacqTriggerConfig { TriggerType = TriggerSource.External0 },
                        PowerAccumulations = new[] { new SacqListSeqPwrAccConfig { IFBW = 2e6 } }
                    }
                }
            };
        }

        [Fact]
        public void List_sequence_signals_its_trigger_events_and_returns_one_value_per_accumulation()
        {
            var events = new List<string>();
            var receiver = new PimVirtualRx
            {
                FireWaitForTriggerMethod = (s, e) => events.Add("wait " + e.WaitingForTrigger),
                FireTriggerMethod = (s, e) => events.Add("triggered"),
                FireWaitingToArmTriggerMethod = (s, e) => events.Add("arm " + e.WaitingToArm)
            };
            var abort = new AbortHandler();
            var result = new SacqListSeqResult();
            int id = 0;
            Assert.Equal(SacqReturnCODE.NoError, receiver.InitiateSignalAcquisition(ref id, ListConfig((s, e) => events.Add("prepared")), result, abort));
            receiver.StartSignalAcquisition(id, abort);
            // Initiate fires prepared. Start signals arm true, then arm false, then waiting for
            // trigger. The remaining events wait until retrieve.
            Assert.Equal(new[] { "prepared", "arm True", "arm False", "wait True" }, events);
            Assert.Equal(SacqReturnCODE.NoError, receiver.RetrieveSignalAcquisitionResults(id, abort));
            // Retrieve ends the wait and then fires triggered.
            Assert.Equal(new[] { "wait False", "triggered" }, events.Skip(4));

            // Three accumulations in all (2 + 1) give three values, each -20.
            Assert.Equal(new[] { -20.0, -20.0, -20.0 }, result.Signal.DefaultData);
            Assert.Equal(IFTypes.Narrow, result.ActualIFType);
            Assert.Equal(100, result.Acquisitions[0].AcquiredPoints);
            // The expected values keep sample rate at 1.25 × IFBW both ways. 10e6 samples/s (1e-7
            // s) reports IFBW 8e6, IFBW 4e6 gives 5e6 samples/s (2e-7 s), IFBW 1e6 gives 8e-7 s,
            // and 2e6 samples/s (5e-7 s) reports 1.6e6.
            Assert.Equal(8e6, result.Acquisitions[0].ActualIFBW);
            Assert.Equal(1e-7, result.Acquisitions[0].ActualSamplePeriod, 15);
            Assert.Equal(4e6, result.Acquisitions[1].ActualIFBW);
            Assert.Equal(2e-7, result.Acquisitions[1].ActualSamplePeriod, 15);
            Assert.Equal(1e6, result.Acquisitions[0].PwrAccResults[0].ActualIFBW);
            Assert.Equal(8e-7, result.Acquisitions[0].PwrAccResults[0].ActualSamplePeriod, 15);
            Assert.Equal(1.6e6, result.Acquisitions[0].PwrAccResults[1].ActualIFBW);
            Assert.Equal(5e-7, result.Acquisitions[0].PwrAccResults[1].ActualSamplePeriod, 15);
        }

        [Fact]
        public void List_sequence_refuses_a_config_of_another_type()
        {
            int id = 0;
            // Any config that is not a list sequence config is refused with ErrorPimSpecific.
            Assert.Equal(SacqReturnCODE.ErrorPimSpecific,
                new PimVirtualRx().InitiateSignalAcquisition(ref id, new SacqBaseConfig(), new SacqListSeqResult(), new AbortHandler()));
        }

        [Fact]
        public void Capture_memory_check_rounds_each_acquisition_to_a_power_of_two()
        {
            var receiver = new PimVirtualRx();
            var config = ListConfig(null);
            // (1 << 29) - 5 rounds up to 2^29 and 2^28 stays as it is; that total fits.
            config.Acquisitions[0].AdjustedPoints = (1 << 29) - 5;
            config.Acquisitions[1].AdjustedPoints = 1 << 28;
            receiver.CheckCaptureMemoryUsage(null, config);

            // The points alone would fit, but each acquisition takes 2^29.
            config.Acquisitions[1].AdjustedPoints = (1 << 29) - 4096;
            // Two acquisitions of 2^29 make 2^30 and throw, so capacity lies between 2^29 + 2^28
            // and 2^30. The message names the acquisition that overflows, counting from 1.
            var e = Assert.Throws<Exception>(() => receiver.CheckCaptureMemoryUsage(null, config));
            Assert.Contains("acquisition 2", e.Message);
        }

        [Fact]
        public void Assembly_headers_replace_their_own_slot_only()
        {
            var receiver = new PimVirtualRx();
            // Each header begins with its slot number. SetAssemblyHeader replaces the header whose
            // slot matches the first field and ignores slot 14, which the receiver doesn't hold.
            receiver.GetAssemblyHeader(out string[] headers);
            Assert.StartsWith("16,", headers[0]);
            Assert.StartsWith("17,", headers[1]);
            string downConverter = headers[1];
            receiver.SetAssemblyHeader("16,1,NEW,WDIF");
            receiver.SetAssemblyHeader("14,1,OTHER");
            receiver.GetAssemblyHeader(out headers);
            Assert.Equal(new[] { "16,1,NEW,WDIF", downConverter }, headers);
            receiver.SetAssemblyHeader("17,1,NEW,DownConverter");
            receiver.GetAssemblyHeader(out headers);
            Assert.Equal("17,1,NEW,DownConverter", headers[1]);
        }

        [Fact]
        public void Test_points_and_thermometers_read_their_fixed_values()
        {
            var receiver = new PimVirtualRx();
            IDictionary<string, double> points = receiver.GetAllTestPoints();
            // There are 40 test points with fixed values, and both thermometers read 50.
            Assert.Equal(40, points.Count);
            Assert.Equal(-3.3, points["DC_N3_3VA"]);
            Assert.Equal(6.5, receiver.MeasureTestPoint("P6_5VA_R"));
            Assert.Equal(new[] { 50.0, 50.0 }, receiver.GetListOfThermometers().Select(receiver.MeasureTestPoint));
        }

        [Fact]
        public void Alignment_info_points_back_at_the_receiver()
        {
            var receiver = new PimVirtualRx();
            Assert.Equal("SecondReceiverCal", receiver.GetAlignments(false)[2]);
            AlignmentInstanceInformation info = receiver.GetAlignmentInfos(false)[1];
            Assert.Equal("TemperatureCorrections", info.AlignmentName);
            // The temperature corrections ID is one more than the count of CalIDs_Receiver values,
            // so adding to that enum shifts it; Pim points back at the receiver itself.
            Assert.Equal(Enum.GetValues(typeof(Agilent.ObtPhysics.ModuleDriver.TRxModule.Cal.Receiver.CalIDs_Receiver)).Length + 1, info.AlignmentID);
            Assert.Same(receiver, info.Pim);
        }

        [Fact]
        public void Peak_power_limits_widen_with_the_switch_box_and_noise_level_is_fixed()
        {
            var receiver = new PimVirtualRx();
            receiver.GetPeakPowerLimits(SignalInput.RF, true, out double min, out double max);
            // The flag set to true raises the maximum from 33 to 45, while the minimum stays -50.
            Assert.Equal((-50.0, 45.0), (min, max));
            receiver.GetPeakPowerLimits(SignalInput.RF, false, out min, out max);
            Assert.Equal((-50.0, 33.0), (min, max));
            Assert.Equal(-145, receiver.GetDanlValue(1e9, 0, SignalInput.RF));
        }
    }

    /// <summary>
    /// xUnit doesn't run tests of one collection in parallel; these write cal and statistics files
    /// that a second receiver reads back.
    /// </summary>
    [Collection("Working directory")]
    public class ReceiverFileTests
    {
        [Fact]
        public void Calibration_file_is_written_and_read_back_by_a_new_receiver()
        {
            var receiver = new PimVirtualRx();
            // Only cal ID 7 is written out, so the second receiver reads 0 where the first set
            // index 1 never and ID 8 only in memory.
            receiver.SetCalFileValue(7, 2, 9.5);
            receiver.SetCalFileValue(7, 0, -1.5);
            receiver.SetCalFileRangeValue(8, 0, 2, new[] { 3.0, 4.0 });
            receiver.WriteCalFile(7);

            var other = new PimVirtualRx();
            other.SetCalFileValue(7, 5, 1.0);
            other.ReadCalFile(7);
            other.ReadCalFile(8);
            other.GetCalFileRangeValue(7, 0, 4, out double[] values);
            Assert.Equal(new[] { -1.5, 0.0, 9.5, 0.0 }, values);
            other.GetCalFileValue(8, 0, out double value);
            Assert.Equal(0.0, value);
        }

        [Fact]
        public void Hardware_statistics_are_stored_then_listed_with_their_labels()
        {
            var receiver = new PimVirtualRx();
            // Statistics must be stored before they can be listed; each entry is "label,value",
            // and the two checked here are 0.
            receiver.StoreHardwareStatistics();
            var statistics = receiver.GetHardwareStatistics();
            Assert.Equal(11, statistics.Count);
            Assert.Equal("Receiver Calibrator Switch Cycles,0", statistics[0]);
            Assert.Equal("Receiver Temperature Of Last Reference Clock Output Alignment,0", statistics[10]);
        }
    }
}
