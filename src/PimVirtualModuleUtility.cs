/*
 * Helpers for the in-memory latch model and related data: building a latch map, listing and
 * looking up enum nodes, and reading and writing binary files of Int16 and double values.
 * Calibration files are flat sequences of 8-byte doubles; WriteCalFile produces the format that
 * ReadCalFile reads back. File errors are rethrown wrapped in a general Exception.
 */
using System;
using System.Collections.Generic;
using Agilent.ObtPhysics;
using System.Text;

using System.IO;

namespace Agilent.ObtPhysics
{
    public static class PimVirtualModuleUtility
    {
        /// <summary>
        /// Replaces the caller's dictionary with a new one holding a fresh PimVirtualLatchAccess
        /// for each definition; Dictionary.Add throws if a key is already present.
        /// </summary>
        public static void GetLatches(ref Dictionary<LatchDef, IPimLatchAccess> latchContainer, LatchDef[] regDefs)
        {
            latchContainer = new Dictionary<LatchDef, IPimLatchAccess>();
            foreach (LatchDef regDef in regDefs)
            {
                PimVirtualLatchAccess pvla = new PimVirtualLatchAccess(regDef);
                latchContainer.Add(regDef, pvla);
            }
        }
        /// <summary>
        /// comma sep string of enum names 
        /// </summary>
        public static string GetABusNodeNames(Type type)
        {
            // Appending each boxed enum value writes its name through ToString.
            Array arraytype = Enum.GetValues(type);

            StringBuilder buffer = new StringBuilder();
            for (int i = 0; i < arraytype.Length; i++)
            {
                buffer.Append(arraytype.GetValue(i)).Append(",");
            }
            // An enum with no members leaves the builder empty, and removing at index -1 throws.
            buffer.Remove(buffer.Length - 1, 1); // remove the last comma.

            return buffer.ToString();
        }

        /// <summary>
        /// The name is matched case-sensitively; an unknown name is logged and yields an empty
        /// array. Otherwise the result has the same length as the input, with every element equal
        /// to the input element at the node's numeric index, e.g. index 2 over [1.0, 2.0, 3.0]
        /// gives [3.0, 3.0, 3.0].
        /// </summary>
        public static double[] MeasureABusValue(string Name, double[] ABusNodesDummyValue, Type type)
        {
            object node = 0;
            double[] values;
            try
            {
                node = Enum.Parse(type, Name, false);
            }
            catch (Exception ex)
            {
                Agilent.Physics.Logging.PhysicsTrace.TraceException("AnalogDebugAlgorithm.Execute()", ex);
                return new double[0];
            }
            values = new double[ABusNodesDummyValue.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = ABusNodesDummyValue[(int)node];
            }
            return values;
        }

        /// <summary>
        /// Returns an empty string when the file does not exist.
        /// </summary>
        public static string GetHardwareStatisticsList(string FileName)
        {
            System.IO.Stream FileStream = null;
            byte[] Buffer = null;
            StringBuilder statistics = new StringBuilder();
            if (System.IO.File.Exists(FileName))
            {
                try
                {
                    FileStream = System.IO.File.OpenRead(FileName);
                    Buffer = new byte[FileStream.Length];
                    FileStream.Read(Buffer, 0, Buffer.Length);
                    // Nine Int16 values at offsets 0, 2 and so on through 16, followed by doubles
                    // at 18 and 26, give eleven comma-separated fields, so the file must hold at
                    // least 34 bytes.
                    for (int offset = 0; offset <= 16; offset += 2)
                    {
                        statistics.Append(BitConverter.ToInt16(Buffer, offset));
                        statistics.Append(",");
                    }
                    statistics.Append(BitConverter.ToDouble(Buffer, 18));
                    statistics.Append(",");
                    statistics.Append(BitConverter.ToDouble(Buffer, 26));
                }
                catch (Exception ex)
                {
                    throw new Exception("Exception caught get hardware statistics.", ex);
                }
                finally
                {
                    if (FileStream != null)
                    {
                        FileStream.Close();
                    }
                }
            }
            return statistics.ToString();
        }

        /// <summary>
        /// Decodes consecutive 8-byte doubles; trailing bytes that do not form a whole double are
        /// ignored, so a 20-byte file gives 2 values.
        /// </summary>
        public static void ReadCalFile(string FileName, out double[] caldata)
        {
            System.IO.Stream FileStream = null;
            byte[] Buffer = null;
            try
            {
                FileStream = System.IO.File.OpenRead(FileName);
                Buffer = new byte[FileStream.Length];
                FileStream.Read(Buffer, 0, Buffer.Length);
                caldata = new double[Buffer.Length / 8];
                int index = 0;
                for (int i = 0; i < Buffer.Length / 8; i++)
                {
                    caldata[i] = BitConverter.ToDouble(Buffer, index);
                    index = index + 8;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Exception caught get hardware statistics.", ex);
            }
            finally
            {
                if (FileStream != null)
                {
                    FileStream.Close();
                }
            }
        }

        /// <summary>
        /// File.Create replaces any existing file, and each value is written as its 8 BitConverter
        /// bytes.
        /// </summary>
        public static void WriteCalFile(string FileName, double[] caldata)
        {
            try
            {
                using System.IO.Stream FileStream = System.IO.File.Create(FileName);
                for (int i = 0; i < caldata.Length; i++)
                {
                    FileStream.Write(BitConverter.GetBytes(caldata[i]), 0, 8);
                }
                FileStream.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Exception caught store Alignment data.", ex);
            }
        }

        /// <summary>
        /// Always returns endindex - startindex values, padding with zeros past the end of caldata:
        /// with 5 values, start 3 and end 7 the result is [c3, c4, 0, 0].
        /// </summary>
        public static void GetRangeValues(double[] caldata, int startindex, int endindex, out double[] values)
        {
            values = new double[endindex - startindex];
            if (caldata.Length > endindex)
            {
                for (int i = startindex; i < endindex; i++)
                {
                    values[i - startindex] = caldata[i];
                }
            }
            else if (caldata.Length > startindex)
            {
                for (int i = startindex; i < caldata.Length; i++)
                {
                    values[i - startindex] = caldata[i];
                }
                for (int i = caldata.Length; i < endindex; i++)
                {
                    values[i - startindex] = 0.0;
                }
            }
            else
            {
                for (int i = startindex; i < endindex; i++)
                {
                    values[i - startindex] = 0.0;
                }
            }
        }
    }
}
