/*
 * Exercises the simulated PIM source through its public members: open and shutdown state, the
 * initiate, setup, start and cleanup sequence of signal generation against a SimulatedMpa switch
 * box, arb bookkeeping, calibration values, files and overrides, test points, capabilities and
 * alignments. Each test builds its own PimVirtualSource. The signal tests share the two-step play
 * list from Play, whose first step alone carries an amplitude correction and an output-on flag.
 * SourceFileTests runs in the working-directory collection, whose fixture moves the current
 * directory into a fresh temporary folder before the source writes its files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.ObtPhysics;
using Agilent.ObtPhysics.Mpa;
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.CRFSArbMemoryConfigure;
using Agilent.SAPhysics.CRFSPlay;
using HADS.SigGen;
using Xunit;

namespace PimVirtualModules.Tests
{
    public class SourceTests
    {
        /// <summary>
        /// Builds a two-step play list in which only the first step sets ExternalTxAmpCorrection
        /// and ExternalTxOutOn; its amplitude -10 plus correction 2.5 gives the -7.5 level the
        /// switch-box test expects.
        /// </summary>
        private static CRFSPlayParameters Play(bool switchBox)
        {
            return new CRFSPlayParameters
            {
                UseExternalSwitchBox = switchBox,
                TimeStepData = new List<CRFSPlayTimeStep>
                {
                    new CRFSPlayTimeStep { Frequency = 1.9e9, Amplitude = -10, ExternalTxAmpCorrection = 2.5, ExternalTxOutOn = true },
                    new CRFSPlayTimeStep { Frequency = 2.1e9, Amplitude = -20 }
                }
            };
        }

        /// <summary>
        /// Returns a source that is both opened and initialized, the state InitiateSignalGeneration
        /// needs before it accepts a play list.
        /// </summary>
        private static PimVirtualSource OpenSource()
        {
            var source = new PimVirtualSource();
            source.Open();
            source.Initialize();
            return source;
        }

        [Fact]
        public void Opens_initializes_shuts_down_and_reports_identity()
        {
            var source = new PimVirtualSource();
            // A new source reports closed until Open and Initialize have run, and Shutdown returns
            // it to closed.
            Assert.False(source.IsOpen);
            source.Open();
            source.Initialize();
            Assert.True(source.IsOpen);
            // Identity is fixed, so these exact strings are expected on every run.
            Assert.Equal("E660SOURCESIM", source.ModelName);
            Assert.Equal("US00000000SIM", source.SerialNumber);
            Assert.Equal(HwDeploymentType.Source, source.Type);
            source.Shutdown();
            Assert.False(source.IsOpen);
        }

        [Fact]
        public void Signal_generation_plays_the_first_step_through_the_switch_box()
        {
            var source = OpenSource();
            var box = new SimulatedMpa();
            // The source drives whichever Mpa is assigned, so this SimulatedMpa records the
            // transmit setup and temperature updates that the calls make.
            source.Mpa = box;

            // The calls run in the order initiate, setup, start, cleanup, and each of the first
            // three must report NO_ERROR.
            Assert.Equal(SigGenReturnCode.NO_ERROR, source.InitiateSignalGeneration(Play(true), new AbortHandler()));
            Assert.Equal(SigGenReturnCode.NO_ERROR, source.SetupSignalGeneration());
            Assert.Equal(SigGenReturnCode.NO_ERROR, source.StartSignalGeneration());
            source.CleanupSignalGeneration();

            // Only the first step reaches the box: 1.9e9 Hz at -10 + 2.5 = -7.5 with the output
            // on, and exactly one transmit temperature update.
            Assert.Equal(1.9e9, box.LastTxSetup.Frequency);
            Assert.Equal(-7.5, box.LastTxSetup.Level);
            Assert.True(box.LastTxSetup.OutputOn);
            Assert.Equal(1, box.TxTemperatureUpdates);
            // The StatusReporter flags are static, so they must both read false after cleanup or a
            // leftover true would carry into later tests.
            Assert.False(StatusReporter.SourceInControlStream);
            Assert.False(StatusReporter.SourceWaitingForTrigger);
        }

        [Fact]
        public void Signal_generation_without_the_switch_box_leaves_it_alone()
        {
            var source = OpenSource();
            var box = new SimulatedMpa();
            source.Mpa = box;
            source.InitiateSignalGeneration(Play(false), new AbortHandler());
            // Start is called without Setup and still succeeds; with UseExternalSwitchBox false,
            // the box gets no transmit setup and no temperature update.
            Assert.Equal(SigGenReturnCode.NO_ERROR, source.StartSignalGeneration());
            Assert.Null(box.LastTxSetup);
            Assert.Equal(0, box.TxTemperatureUpdates);
        }

        [Fact]
        public void Signal_generation_refuses_a_closed_source_a_missing_config_or_handler()
        {
            var closed = new PimVirtualSource();
            // Each refusal returns NOT_INITIALIZED rather than throwing, whether the source is
            // unopened, the play list is null or the abort handler is null.
            Assert.Equal(SigGenReturnCode.NOT_INITIALIZED, closed.InitiateSignalGeneration(Play(false), new AbortHandler()));
            var source = OpenSource();
            Assert.Equal(SigGenReturnCode.NOT_INITIALIZED, source.InitiateSignalGeneration(null, new AbortHandler()));
            Assert.Equal(SigGenReturnCode.NOT_INITIALIZED, source.InitiateSignalGeneration(Play(false), null));
        }

        [Fact]
        public void Signal_generation_stops_on_an_abort()
        {
            var source = OpenSource();
            var box = new SimulatedMpa();
            source.Mpa = box;
            var abort = new AbortHandler();
            source.InitiateSignalGeneration(Play(true), abort);
            // The abort is requested after initiate, so setup and start both return
            // ABORTED_NOT_FOUND and the box is never configured.
            abort.RequestAbort();
            Assert.Equal(SigGenReturnCode.ABORTED_NOT_FOUND, source.SetupSignalGeneration());
            Assert.Equal(SigGenReturnCode.ABORTED_NOT_FOUND, source.StartSignalGeneration());
            Assert.Null(box.LastTxSetup);
        }

        [Fact]
        public void Step_settle_times_fill_the_callers_array()
        {
            var settleTimes = new float[2];
            // The source is never opened here, and the preview writes 0.001 into each slot of the
            // caller's array, one slot per step of the play list.
            new PimVirtualSource().PreviewStepSettleTimes(Play(false), settleTimes);
            Assert.Equal(new[] { 0.001f, 0.001f }, settleTimes);
        }

        [Fact]
        public void Arb_catalogue_tracks_waveforms_and_sequences_by_id()
        {
            var source = new PimVirtualSource();
            // Waveforms and sequences share one ID space, so registering a waveform under the
            // sequence's ID throws ArgumentException.
            Assert.True(source.InitiateArbWaveform(new CRFSArbMemoryConfigureParameters { ID = "wave" }));
            Assert.True(source.InitiateArbSequence(new CRFSArbMemoryConfigureParameters { ID = "seq" }));
            Assert.True(source.ContainsArb("wave"));
            Assert.Throws<ArgumentException>(() => source.InitiateArbWaveform(new CRFSArbMemoryConfigureParameters { ID = "seq" }));

            // Delete reports whether the ID was present, so a second delete of the same ID returns
            // false.
            Assert.True(source.DeleteArb("wave"));
            Assert.False(source.DeleteArb("wave"));
            Assert.False(source.ContainsArb("wave"));
            // DeleteAllArb returns the IDs it removed, here only the sequence left after the
            // waveform's delete, and afterwards that ID is no longer contained.
            Assert.Equal(new[] { "seq" }, source.DeleteAllArb().ToArray());
            Assert.False(source.ContainsArb("seq"));
        }

        [Fact]
        public void Assembly_headers_replace_their_own_slot_only()
        {
            var source = new PimVirtualSource();
            // Slot 1 holds the modulator header from the start; it is captured here so the test
            // can show that the first set leaves it untouched.
            source.GetAssemblyHeader(out string[] before);
            string modulator = before[1];
            Assert.True(source.SetAssemblyHeader("14,1,NEW,BBG"));
            // A header that fits neither slot still returns true but changes neither entry.
            Assert.True(source.SetAssemblyHeader("99,1,OTHER"));
            source.GetAssemblyHeader(out string[] headers);
            Assert.Equal(new[] { "14,1,NEW,BBG", modulator }, headers);
            // A modulator header replaces slot 1 just as the first header replaced slot 0.
            source.SetAssemblyHeader("15,1,NEW,Modulator");
            source.GetAssemblyHeader(out headers);
            Assert.Equal("15,1,NEW,Modulator", headers[1]);
        }

        [Fact]
        public void Calibration_values_grow_the_file_and_read_zero_past_its_end()
        {
            var source = new PimVirtualSource();
            // Setting index 4 grows file 1 to five entries, and the unset indexes read 0.0; a
            // range read past the end is padded with zeros up to the requested length of 6.
            source.SetCalFileValue(1, 1, 4.0);
            source.SetCalFileValue(1, 4, 7.0);
            Assert.Equal(5, source.GetCalFileSize(1));
            source.GetCalFileRangeValue(1, 0, 6, out double[] values);
            Assert.Equal(new[] { 0.0, 4.0, 0.0, 0.0, 7.0, 0.0 }, values);

            // The range write puts 1, 2 and 3 at indexes 2, 3 and 4, and the file's expected size
            // is 6.
            source.SetCalFileRangeValue(2, 2, 5, new[] { 1.0, 2.0, 3.0 });
            Assert.Equal(6, source.GetCalFileSize(2));
            source.GetCalFileValue(2, 4, out double value);
            Assert.Equal(3.0, value);
            // A read past the end, or a read from file 3 that was never set, returns 0.0 without
            // growing the file, so its size stays 0.
            source.GetCalFileValue(2, 10, out value);
            Assert.Equal(0.0, value);
            source.GetCalFileValue(3, 0, out value);
            Assert.Equal(0.0, value);
            source.GetCalFileRangeValue(3, 0, 2, out values);
            Assert.Equal(new[] { 0.0, 0.0 }, values);
            Assert.Equal(0, source.GetCalFileSize(3));
        }

        [Fact]
        public void Calibration_file_map_is_built_once_with_the_first_prefix()
        {
            var source = new PimVirtualSource();
            // The map is built on the first call, so its names carry the prefix P; the later call
            // with Q returns that same Hashtable, and the IDs come back as 13006, 13007 and 13008
            // in order.
            Hashtable map = source.GetCalFileMap(0, "P");
            Assert.Equal("P_Src_Ref_Dac_Nom_Vernier", map[13008]);
            Assert.Same(map, source.GetCalFileMap(0, "Q"));
            Assert.Equal(new[] { 13006, 13007, 13008 }, source.GetCalFileIds(0, "Q"));
        }

        [Fact]
        public void Test_points_and_thermometers_read_their_fixed_values()
        {
            var source = new PimVirtualSource();
            IDictionary<string, double> points = source.GetAllTestPoints();
            // The source exposes 19 test points with fixed readings, and the two thermometers read
            // 50 and 40 in the order that GetListOfThermometers returns them.
            Assert.Equal(19, points.Count);
            Assert.Equal(-33, points["N33VAF"]);
            Assert.Equal(12, source.MeasureTestPoint("P12VD_FPGA"));
            Assert.Equal(new[] { 50.0, 40.0 }, source.GetListOfThermometers().Select(source.MeasureTestPoint));
        }

        [Fact]
        public void Calibration_overrides_are_set_truncated_and_cleared()
        {
            var source = new PimVirtualSource();
            // Overrides are stored under Set names and read back under the matching Get names; an
            // unknown name is ignored on set and reads 0.0.
            source.SetValueInCalibration("SetFeldsparIGain", 1.5);
            source.SetValueInCalibration("SetIdacGain", 12.7);
            source.SetValueInCalibration("SetIdataInput", 3.9);
            source.SetValueInCalibration("SetImbalance", 0.25);
            source.SetValueInCalibration("Unknown", 9);
            Assert.Equal(1.5, source.GetValueInCalibration("GetFeldsparIGain"));
            // SetIdacGain and SetIdataInput values come back truncated to whole numbers, 12.7 to
            // 12 and 3.9 to 3, while the other two keep their fractions.
            Assert.Equal(12.0, source.GetValueInCalibration("GetIdacGain"));
            Assert.Equal(3.0, source.GetValueInCalibration("GetIdataInput"));
            Assert.Equal(0.25, source.GetValueInCalibration("GetImbalance"));
            Assert.Equal(0.0, source.GetValueInCalibration("Unknown"));

            // After clearing, values that were set read back 0.0 as if they had never been set.
            source.ClearCalOverrides();
            Assert.Equal(0.0, source.GetValueInCalibration("GetFeldsparIGain"));
            Assert.Equal(0.0, source.GetValueInCalibration("GetIdacGain"));
        }

        [Fact]
        public void Capability_query_gets_the_source_entries_once()
        {
            var source = new PimVirtualSource();
            var args = new HWCapability.CompleteEventArgs(new Hashtable());
            // The query runs twice on the same table to check that repeating it leaves the entries
            // readable; 4294967296 is 2^32 bytes of arb memory.
            source.GetCapability(args);
            source.GetCapability(args);
            Assert.Equal(true, args.Query["InternalSourcePresent"]);
            var capabilities = (Hashtable)args.Query["InternalSourceCapability"];
            Assert.Equal(4294967296UL, capabilities["ArbMemorySizeBytes"]);

            var container = new HWCapabilitiesContainer();
            // The typed container reports the same arb memory size, plus a maximum sample rate of
            // 2e8.
            source.GetCapabilities(ref container, new HWConstructInfo());
            Assert.Equal(4294967296UL, container.InternalSourceCapabilitiesContainer.SourceArbMemorySizeBytes);
            Assert.Equal(2e8, container.InternalSourceCapabilitiesContainer.SourceArbSampleRateMaximum);
        }

        [Fact]
        public void Alignments_name_both_source_cals()
        {
            var source = new PimVirtualSource();
            // Alignment names are looked up by index, FirstSourceCal at 1 and SecondSourceCal at
            // 2, and alignment 1 reads back temperature -999 and DateTime.MinValue.
            Assert.Equal("SecondSourceCal", source.GetAlignments(false)[2]);
            Assert.Equal("FirstSourceCal", source.GetAlignmentInfos(false)[1].AlignmentName);
            source.GetTimeandTemperatureOfAlignment(1, out double temperature, out DateTime time);
            Assert.Equal(-999, temperature);
            Assert.Equal(DateTime.MinValue, time);
        }
    }

    /// <summary>
    /// Joining this collection gives these tests the TempWorkingDirectory fixture, so their files
    /// land in a fresh temporary folder that is deleted when the collection ends.
    /// </summary>
    [Collection("Working directory")]
    public class SourceFileTests
    {
        [Fact]
        public void Calibration_file_is_written_and_read_back_by_a_new_source()
        {
            var source = new PimVirtualSource();
            // Index 0 and a range write over indexes 1 and 2 with end 3 give a four-entry file
            // whose last value is 0.0; file 3007 is written with no values and reads back with
            // size 0.
            source.SetCalFileValue(3006, 0, 1.25);
            source.SetCalFileRangeValue(3006, 1, 3, new[] { 2.5, -3.75 });
            source.WriteCalFile(3006);
            source.WriteCalFile(3007);

            // A separate instance reads the files back, so the check covers the round trip through
            // the files.
            var other = new PimVirtualSource();
            other.ReadCalFile(3006);
            other.ReadCalFile(3007);
            Assert.Equal(4, other.GetCalFileSize(3006));
            other.GetCalFileRangeValue(3006, 0, 4, out double[] values);
            Assert.Equal(new[] { 1.25, 2.5, -3.75, 0.0 }, values);
            Assert.Equal(0, other.GetCalFileSize(3007));

            // A shorter write replaces the whole file.
            var shorter = new PimVirtualSource();
            shorter.SetCalFileValue(3006, 0, 9.5);
            shorter.WriteCalFile(3006);
            // Reading again replaces the four values this instance already held, leaving only the
            // one value from the shorter file.
            other.ReadCalFile(3006);
            Assert.Equal(1, other.GetCalFileSize(3006));
        }

        [Fact]
        public void Hardware_statistics_are_stored_then_listed_with_their_labels()
        {
            var source = new PimVirtualSource();
            // Statistics are stored first and then listed as 11 "label,value" strings, checked
            // here at entries 0, 8 and 10.
            source.StoreHardwareStatistics();
            ArrayList statistics = source.GetHardwareStatistics();
            Assert.Equal(11, statistics.Count);
            Assert.Equal("Source Calibrator Switch Cycles,0", statistics[0]);
            Assert.Equal("Source 30dB #1 Mechanical Atten Cycles,32", statistics[8]);
            Assert.Equal("Source Temperature Of Last Reference Clock Output Alignment,20", statistics[10]);
        }
    }
}
