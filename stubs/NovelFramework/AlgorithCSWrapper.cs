// Stand-in for the workstation's wrapper around its native algorithm library
// (AlgorithCSWrapper). It serves the one algorithm the plug-in loads, the system detector shield
// leakage, computed from the parameter, frame-data and frame-time files the plug-in writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace AlgorithCSWrapper
{
    public struct St_AlgorithType
    {
        public string strDllName;
        public string strAlgorith;
        public long nFinshCode;

        public St_AlgorithType(string dllName, string algorithm, string paramPath, long finishCode)
        {
            strDllName = dllName;
            strAlgorith = algorithm;
            nFinshCode = finishCode;
        }

        /// <summary>
        /// The folder for a run's files, made if missing, ending in a separator.
        /// </summary>
        public static string GetParamPath()
        {
            string strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlgorithmParam") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(strPath);
            return strPath;
        }
    }

    public static class AlgorithWrapper
    {
        private const int FinishCode = 0;
        private const int ErrorCode = 1;
        private const string ShieldLeakageAlgorith = "SystemDetectorShieldLeakage";
        private const int OutputSize = 3 * sizeof(float);      //L, LF, LS

        // Each loaded handle and its output memory, Zero until a calculation succeeds.
        private static readonly Dictionary<IntPtr, IntPtr> s_outputs = new Dictionary<IntPtr, IntPtr>();
        private static int s_nLastHandle = 0;

        /// <summary>
        /// Returns a handle to the algorithm, or IntPtr.Zero for an algorithm this library lacks.
        /// </summary>
        public static IntPtr InitAlgorith(string strAlgorith, string strParam, string strDllName)
        {
            if (strAlgorith != ShieldLeakageAlgorith)
            {
                return IntPtr.Zero;
            }
            IntPtr handle = new IntPtr(++s_nLastHandle);
            s_outputs[handle] = IntPtr.Zero;
            return handle;
        }

        public static bool UnloadAlgorith(IntPtr handle)
        {
            if (!s_outputs.TryGetValue(handle, out IntPtr output))
            {
                return false;
            }
            Marshal.FreeHGlobal(output);
            return s_outputs.Remove(handle);
        }

        public static void UnloadDll()
        {
            foreach (IntPtr handle in s_outputs.Keys.ToList())
            {
                UnloadAlgorith(handle);
            }
        }

        /// <summary>
        /// Runs the algorithm on the parameter file; returns FinishCode when done, ErrorCode on
        /// an unknown handle or a missing, short or unreadable file.
        /// </summary>
        public static int Calculate(IntPtr handle, string strParamFile, string strOutParam, int nFlag)
        {
            if (!s_outputs.ContainsKey(handle))
            {
                return ErrorCode;
            }
            float[] results;
            try
            {
                results = CalculateShieldLeakage(strParamFile);
            }
            catch (Exception)
            {
                return ErrorCode;
            }
            IntPtr output = s_outputs[handle];
            if (output == IntPtr.Zero)
            {
                output = Marshal.AllocHGlobal(OutputSize);
                s_outputs[handle] = output;
            }
            Marshal.Copy(results, 0, output, results.Length);
            return FinishCode;
        }

        /// <summary>
        /// Hands back the last calculation's output, or a size of 0 when there is none.
        /// </summary>
        public static void GetOutput(IntPtr handle, ref IntPtr data, ref int nSize)
        {
            s_outputs.TryGetValue(handle, out data);
            nSize = data == IntPtr.Zero ? 0 : OutputSize;
        }

        /// <summary>
        /// Frames come as background, field of view, front 2 m and side 2 m, a quarter each. The
        /// time file has the background's "0,duration", then "start,end" in ms for each frame of
        /// the three source acquisitions. Each source rate is decay-corrected to the field-of-view
        /// start at each frame's mid-time, less the background rate. Returns L, LF and LS in %.
        /// </summary>
        private static float[] CalculateShieldLeakage(string strParamFile)
        {
            Dictionary<string, string> param = File.ReadAllLines(strParamFile)
                .Select(line => line.Split(new[] { ":=" }, 2, StringSplitOptions.None))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim().TrimEnd(';').Trim());
            double fHalfLifeMs = double.Parse(param["HalfLifePeriod"], CultureInfo.InvariantCulture) * 1000;
            int nFramePixels = int.Parse(param["ImageXSize"]) * int.Parse(param["ImageYSize"]);
            int nFrames = int.Parse(param["ImageFrames"]);

            double[] counts = new double[nFrames];
            using (BinaryReader reader = new BinaryReader(File.OpenRead(param["RawFrameDataPath"])))
            {
                reader.BaseStream.Seek(long.Parse(param["RawFrameDataOffset"]), SeekOrigin.Begin);
                for (int i = 0; i < nFrames; i++)
                {
                    byte[] frame = reader.ReadBytes(nFramePixels * sizeof(float));
                    if (frame.Length != nFramePixels * sizeof(float))
                    {
                        throw new EndOfStreamException("frame data file is short");
                    }
                    for (int j = 0; j < nFramePixels; j++)
                    {
                        counts[i] += BitConverter.ToSingle(frame, j * sizeof(float));
                    }
                }
            }

            int n = nFrames / 4;
            double[][] times = File.ReadAllLines(param["ImgTimeFilePath"])
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                .ToArray();
            if (n == 0 || nFrames % 4 != 0 || times.Length != 1 + 3 * n)
            {
                throw new InvalidDataException("frame time file does not fit the frames");
            }

            double fBkgRate = counts.Take(n).Sum() / (n * times[0][1]);
            double[] rates = new double[3];     //视野、正前方、侧方
            for (int a = 0; a < 3; a++)
            {
                double fCounts = 0, fTime = 0;
                for (int i = 0; i < n; i++)
                {
                    double[] span = times[1 + a * n + i];
                    fCounts += counts[(a + 1) * n + i] * Math.Pow(2, (span[0] + span[1]) / 2 / fHalfLifeMs);
                    fTime += span[1] - span[0];
                }
                rates[a] = fCounts / fTime - fBkgRate;
            }
            float fLF = (float)(100 * rates[1] / rates[0]);
            float fLS = (float)(100 * rates[2] / rates[0]);
            return new[] { Math.Max(fLF, fLS), fLF, fLS };
        }
    }
}
