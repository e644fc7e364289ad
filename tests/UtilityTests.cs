/*
 * Tests the shared helpers directly on arrays and temporary files: range reads, calibration file
 * round trips, hardware statistics files, and test point lookup by name against the source's node
 * type.
 */
using System;
using System.IO;
using Agilent.ObtPhysics;
using Xunit;

namespace PimVirtualModules.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void Range_values_are_padded_with_zeros_past_the_end()
        {
            double[] caldata = { 0, 1, 2, 3, 4 };
            // The end index is exclusive and reads past the array are padded with 0.0, so 3 to 7
            // gives two values and then two zeros, and 6 to 8 gives only zeros.
            PimVirtualModuleUtility.GetRangeValues(caldata, 1, 3, out double[] values);
            Assert.Equal(new[] { 1.0, 2.0 }, values);
            PimVirtualModuleUtility.GetRangeValues(caldata, 3, 7, out values);
            Assert.Equal(new[] { 3.0, 4.0, 0.0, 0.0 }, values);
            PimVirtualModuleUtility.GetRangeValues(caldata, 3, 5, out values);
            Assert.Equal(new[] { 3.0, 4.0 }, values);
            PimVirtualModuleUtility.GetRangeValues(caldata, 6, 8, out values);
            Assert.Equal(new[] { 0.0, 0.0 }, values);
        }

        [Fact]
        public void Cal_file_reads_whole_values_and_ignores_a_trailing_part()
        {
            string path = Path.GetTempFileName();
            PimVirtualModuleUtility.WriteCalFile(path, new[] { 1.5, -2.5 });
            using (var stream = File.Open(path, FileMode.Append))
            {
                // The four appended bytes form a trailing part that the read skips, so only the
                // two whole values come back; a missing file then throws a plain Exception.
                stream.Write(new byte[4], 0, 4);
            }
            PimVirtualModuleUtility.ReadCalFile(path, out double[] values);
            Assert.Equal(new[] { 1.5, -2.5 }, values);
            File.Delete(path);
            Assert.Throws<Exception>(() => PimVirtualModuleUtility.ReadCalFile(path, out values));
        }

        [Fact]
        public void Hardware_statistics_of_a_short_file_fail_and_of_a_missing_file_are_empty()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[20]);
            // A file of 20 zero bytes makes the listing throw an Exception that wraps an
            // ArgumentException, while a missing file yields an empty string.
            var e = Assert.Throws<Exception>(() => PimVirtualModuleUtility.GetHardwareStatisticsList(path));
            Assert.IsAssignableFrom<ArgumentException>(e.InnerException);
            File.Delete(path);
            Assert.Equal("", PimVirtualModuleUtility.GetHardwareStatisticsList(path));
        }

        [Fact]
        public void Test_point_names_are_matched_exactly()
        {
            double[] readings = { 50, 33, 12 };
            // Names are matched exactly, case included: P33VD_FPGA gives 33 three times, while the
            // lower-case name and an unknown name both give an empty result.
            Assert.Equal(new[] { 33.0, 33.0, 33.0 }, PimVirtualModuleUtility.MeasureABusValue("P33VD_FPGA", readings, typeof(PimVirtualSource.SourceABusNode)));
            Assert.Empty(PimVirtualModuleUtility.MeasureABusValue("p33vd_fpga", readings, typeof(PimVirtualSource.SourceABusNode)));
            Assert.Empty(PimVirtualModuleUtility.MeasureABusValue("Unknown", readings, typeof(PimVirtualSource.SourceABusNode)));
        }
    }
}
