/*
 * Runs the shield-leakage calculation for one detector through an external algorithm handle.
 * SetDsslData stores the detector's four acquisitions and its number. Calculate then calls
 * PrepareParam, which writes three files sharing one timestamp prefix (the parameter file, the raw
 * frame data and the frame-time list) and passes the parameter file path to the algorithm. On
 * success three floats are copied back into DsslResults. The handle is created in the constructor
 * and must be freed with Release.
 */
using AlgorithCSWrapper;
using DicomFileAPI.NM;
using DicomFileAPI;
using NovelImageObjectNS;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using ShareLibraryWPF;
using System.Linq;
using NovelProtocolInterface;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    /// <summary>
    /// Groups one detector's four acquisitions; pixel data and frame times are written in the order
    /// background, detector view, front 2 m, side 2 m.
    /// </summary>
    public class DetInputData
    {
        public NovelInstance bkgInst = null;                //本底数据
        public NovelInstance visualFieldInst = null;       //探头视野数据
        public NovelInstance front2mInst = null;            //正前方2m数据
        public NovelInstance sog2mInst = null;              //侧方2m数据

        /// <summary>
        /// True when any of the four acquisitions is missing; every caller treats that as nothing
        /// to compute.
        /// </summary>
        public bool IsNull()
        {
            return null == bkgInst ||
                    null == visualFieldInst ||
                    null == front2mInst ||
                    null == sog2mInst;
        }

        /// <summary>
        /// Returns -1 when any acquisition is missing. Otherwise it returns the sum of one
        /// detector's frame counts over all four instances, as GetImgData writes them.
        /// </summary>
        public int NumOfFrames()
        {
            if (IsNull())
            {
                return -1;
            }
            // Each instance's count is divided by its own detector count before summing. Example:
            // a 30-frame two-detector series plus three single-detector 15-frame series gives
            // 15+15+15+15 = 60.
            return Convert.ToInt32(bkgInst.GetFrameCount() / bkgInst.nMDetectorModule.listDetectorInfoSQ.Count +
                visualFieldInst.GetFrameCount() / visualFieldInst.nMDetectorModule.listDetectorInfoSQ.Count +
                front2mInst.GetFrameCount() / front2mInst.nMDetectorModule.listDetectorInfoSQ.Count +
                sog2mInst.GetFrameCount() / sog2mInst.nMDetectorModule.listDetectorInfoSQ.Count);
        }
    }


    /// <summary>
    /// One unit per detector; each owns its algorithm handle, its input set and its results object.
    /// </summary>
    public class DsslProcessUnit
    {
        #region 成员函数
        public INovelActivity Activity { get; set; } = null;
        public DsslResultsParam DsslResults { get => m_dsslResults; }
        #endregion


        #region 变量、常量

        /// <summary>
        /// 1-based detector number; it selects this detector's frames from multi-detector series
        /// and is reported in the results.
        /// </summary>
        private int m_nDetNum = 1;
        private DsslParam m_dsslParam = new DsslParam();
        private DsslResultsParam m_dsslResults = new DsslResultsParam();
        private DetInputData m_inputData = new DetInputData();

        /// <summary>
        /// Set by InitAlgorith in the constructor and reset to zero by Release.
        /// </summary>
        IntPtr m_Algorithm = IntPtr.Zero;
        /// <summary>
        /// nFinshCode from this descriptor is the result code Calculate treats as success.
        /// </summary>
        AlgorithCSWrapper.St_AlgorithType st_AlgorithType = new AlgorithCSWrapper.St_AlgorithType("QualityControlIndex", "SystemDetectorShieldLeakage", @"G:\test\SystemDetectorShieldLeakage.par", 0L);

        public DsslProcessUnit()
        {
            System.Diagnostics.Debug.WriteLine("DsslProcessUnit Begin");

            // The handle is created once per unit and reused by every Calculate call until
            // Release.
            m_Algorithm = AlgorithWrapper.InitAlgorith(st_AlgorithType.strAlgorith, "", st_AlgorithType.strDllName);

            System.Diagnostics.Debug.WriteLine("DsslProcessUnit end");
        }

        public void Release()
        {
            AlgorithWrapper.UnloadAlgorith(m_Algorithm);
            m_Algorithm = IntPtr.Zero;
        }

        #endregion


        #region 探头屏蔽主算法

        /// <summary>
        /// Returns false when inputs are missing, any file fails to write, the result code differs
        /// from the finish code, or the output is not exactly three floats. The numeric results and
        /// dtQC change only on full success, so a failure leaves the previous values in place.
        /// </summary>
        public Boolean Calculate()
        {
            string strParFilePath = "";

            if (!PrepareParam(ref m_dsslParam, ref strParFilePath))
            {
                return false;
            }

            // The algorithm reads only the parameter file path here; the data and time files are
            // reached through the paths written into it.
            Int32 resultCode = AlgorithWrapper.Calculate(m_Algorithm, strParFilePath, "", 0);
            if (resultCode != st_AlgorithType.nFinshCode)
            {
                return false;
            }

            int nNumber = 3;
            IntPtr dwParSBData = IntPtr.Zero;                           //首地址
            float[] SBData = new float[nNumber];                    //执行结果值
            // Expected size is 3 × 4 = 12 bytes; any other reported size counts as failure.
            int dwParSBDataSize = Marshal.SizeOf(SBData[0]) * nNumber;       //结果数据内存大小：值个数*4
            int nGetSize = 0;
            // Fills the pointer to the output values and their size in bytes.
            AlgorithWrapper.GetOutput(m_Algorithm, ref dwParSBData, ref nGetSize);
            bool bResult = false;
            if (nGetSize == dwParSBDataSize)
            {
                Marshal.Copy(dwParSBData, SBData, 0, nNumber);
                // Output order is L, LF, LS, the reverse of the field order in DsslResultsParam.
                m_dsslResults.fL = SBData[0];
                m_dsslResults.fLF = SBData[1];
                m_dsslResults.fLS = SBData[2];
                m_dsslResults.dtQC = DateTime.Now;
                bResult = true;
            }

            return bResult;
        }
        #endregion

        #region 准备参数
        /// <summary>
        /// Fills param first, because the parameter file records the other two paths, the matrix
        /// size and the frame count. All three files share one millisecond timestamp prefix P under
        /// the parameter folder: P.par, P.dat and PimgTime.txt. Returns false at the first step
        /// that fails.
        /// </summary>
        public Boolean PrepareParam(ref DsslParam param, ref string strParFilePath)
        {
            if (m_inputData.IsNull())
            {
                return false;
            }

            String strParentPath = St_AlgorithType.GetParamPath();
            String strPrefixPath = DateTime.Now.ToString("yyyyMMddHHmmssfff");

            String strRawFrameDataPath = strParentPath + strPrefixPath + ".dat";     //图像数据保存路径str
            param.strRawFrameDataPath = strRawFrameDataPath;

            String strImgTimeFilePath = strParentPath + strPrefixPath + "imgTime.txt";     //帧时间信息保存路径
            param.strImgTimeFilePath = strImgTimeFilePath;

            param.nRawFrameDataOffset = 0;

            // Half-life, isotope name and matrix size come from the detector-view acquisition
            // alone.
            NovelInstance inst = m_inputData.visualFieldInst;
            if (null == inst)
            {
                return false;
            }

            string strIsotope = "";
            // The helper returns the half-life in seconds and writes the isotope name into its ref
            // argument.
            param.fHalfLifePeriod = DcmFun.GetIsotopHalfLifeToS(inst, ref strIsotope);
            // The isotope name goes straight into the results, so it changes even if the
            // calculation later fails.
            m_dsslResults.strIsotope = strIsotope;

            param.nImageXSize = inst.Width;                 //矩阵大小
            param.nImageYSize = inst.Height;                //矩阵大小
            // This detector's frame count over all four instances, as GetImgData writes them.
            param.nImageFrames = m_inputData.NumOfFrames();                 //帧数

            strParFilePath = strParentPath + strPrefixPath + ".par";
            // A failed step stops the later ones; files already written stay on disk.
            if (!DsslParam_InputFile.SaveDssl_InputFile(strParFilePath, param))
                return false;

            if (!SaveInputDataFile(strRawFrameDataPath))
                return false;

            if (!SaveImgTimeFile(strImgTimeFilePath))
                return false;

            return true;
        }

        /// <summary>
        /// Writes one text line per frame as "start,end" in milliseconds. The first line, "0," plus
        /// the background's ActualFrameDuration, stands for the background; then the other three
        /// series follow, with start times offset from the detector-view acquisition start. If the
        /// file already exists, nothing is written and true is returned.
        /// </summary>
        private Boolean SaveImgTimeFile(String strFilePath)
        {
            if (strFilePath.Length == 0 || m_inputData.IsNull())
            {
                return false;
            }


            if (!File.Exists(strFilePath))
            {
                using (StreamWriter writer = new StreamWriter(strFilePath))
                {
                    //从本底图像获取时间
                    string strActualFrameDuration = m_inputData.bkgInst.nMImageModule.ActualFrameDuration;
                    writer.Write("0,");
                    writer.Write(strActualFrameDuration);
                    writer.Write("\n");

                    // ParseExact needs exactly this layout with six fraction digits. The fallback
                    // joins the separate DICOM date and time strings, so it parses only when the
                    // time has that fraction. A mismatch throws FormatException, which this method
                    // does not catch.
                    string format = "yyyyMMddHHmmss.ffffff";
                    string strAcqDateTime = m_inputData.visualFieldInst.generalImageModule.AcquisitionDateTime;
                    if (strAcqDateTime == null) strAcqDateTime = m_inputData.visualFieldInst.generalImageModule.AcquisitionDate + m_inputData.visualFieldInst.generalImageModule.AcquisitionTime;
                    DateTime dtBegin = DateTime.ParseExact(strAcqDateTime, format, DateTimeFormatInfo.InvariantInfo);
                    int nBeginTMS = 0;
                    if (!WriteTimeInfo(m_inputData.visualFieldInst, nBeginTMS, writer))
                        return false;

                    strAcqDateTime = m_inputData.front2mInst.generalImageModule.AcquisitionDateTime;
                    if (strAcqDateTime == null) strAcqDateTime = m_inputData.front2mInst.generalImageModule.AcquisitionDate + m_inputData.front2mInst.generalImageModule.AcquisitionTime;
                    DateTime dtNext = DateTime.ParseExact(strAcqDateTime, format, DateTimeFormatInfo.InvariantInfo);
                    // The offset is relative to the detector-view start. Example: a front
                    // acquisition starting 2 min 30 s later adds 150000 ms to each of its frame
                    // times. The cast drops fractional milliseconds.
                    nBeginTMS = (int)(dtNext - dtBegin).TotalMilliseconds;
                    if (!WriteTimeInfo(m_inputData.front2mInst, nBeginTMS, writer))
                        return false;

                    strAcqDateTime = m_inputData.sog2mInst.generalImageModule.AcquisitionDateTime;
                    if (strAcqDateTime == null) strAcqDateTime = m_inputData.sog2mInst.generalImageModule.AcquisitionDate + m_inputData.sog2mInst.generalImageModule.AcquisitionTime;
                    DateTime dtNext2 = DateTime.ParseExact(strAcqDateTime, format, DateTimeFormatInfo.InvariantInfo);
                    nBeginTMS = (int)(dtNext2 - dtBegin).TotalMilliseconds;
                    if (!WriteTimeInfo(m_inputData.sog2mInst, nBeginTMS, writer))
                        return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Expands the phase sequence of a dynamic NM object into frame intervals. Each phase first
        /// adds its delay to a running start. Frame m then starts at base + running start + m ×
        /// (pause + duration) and ends one duration later. After the phase, the running start
        /// advances by frames × (pause + duration). Example: base 0, delay 1000, three 5000 ms
        /// frames with no pause give 1000–6000, 6000–11000 and 11000–16000. Returns false when the
        /// object is not dynamic; unparseable numbers throw.
        /// </summary>
        private bool WriteTimeInfo(NovelInstance indata, int nBeginTMS, StreamWriter writer)
        {
            IDicomFileNMDynamic nmInst = indata.DcmFileObj as IDicomFileNMDynamic;
            if (nmInst == null)
                return false;

            List<NMPhaseItem> phaseInfos = nmInst.fodicomNMPhaseModule.GetPhaseInfoSQ();
            int nPhaseBegin = 0;
            for (int index = 0; index < phaseInfos.Count; index++)
            {
                nPhaseBegin += int.Parse(phaseInfos[index].PhaseDelay);
                int nPhaseFrame = phaseInfos[index].NumberOfFramesInPhase;
                int nPausetime = int.Parse(phaseInfos[index].PauseBetweenFrames);
                int nFrameTime = int.Parse(phaseInfos[index].ActualFrameDuration);
                for (int m = 0; m < nPhaseFrame; m++)
                {
                    int nStartTime = nBeginTMS + nPhaseBegin + (nPausetime + nFrameTime) * m;
                    int nEndTime = nStartTime + nFrameTime;
                    writer.Write(nStartTime);
                    writer.Write(",");
                    writer.Write(nEndTime);
                    writer.Write("\n");
                }
                nPhaseBegin += (nPausetime + nFrameTime) * nPhaseFrame;
            }

            return true;
        }

        //保存图像数据文件
        private Boolean SaveInputDataFile(String strFilePath)
        {
            // Concatenates the four acquisitions' float frame data in background, detector view,
            // front, side order, the same order as the time file. An existing file is left
            // untouched and reported as success. A failed read returns false and leaves a partly
            // written file.
            if (strFilePath.Length == 0)
            {
                return false;
            }

            if (m_inputData.IsNull())
            {
                return false;
            }

            if (!File.Exists(strFilePath))
            {
                using (BinaryWriter writer = new BinaryWriter(File.Open(strFilePath, FileMode.Create)))
                {
                    byte[] byteImgData = null;

                    if (!GetImgData(ref byteImgData, m_inputData.bkgInst))
                    {
                        return false;
                    }
                    writer.Write(byteImgData);

                    if (!GetImgData(ref byteImgData, m_inputData.visualFieldInst))
                    {
                        return false;
                    }
                    writer.Write(byteImgData);

                    if (!GetImgData(ref byteImgData, m_inputData.front2mInst))
                    {
                        return false;
                    }
                    writer.Write(byteImgData);

                    if (!GetImgData(ref byteImgData, m_inputData.sog2mInst))
                    {
                        return false;
                    }
                    writer.Write(byteImgData);
                    //关闭流
                }
            }
            return true;
        }

        /// <summary>
        /// Must be called before Calculate; with the default empty input set, PrepareParam returns
        /// false. The detector number is also copied into the results.
        /// </summary>
        public void SetDsslData(DetInputData detInputData, int nDetNum)
        {
            m_inputData = detInputData;
            m_nDetNum = nDetNum;
            m_dsslResults.nDetectorSn = m_nDetNum;
        }

        /// <summary>
        /// Converts this detector's frames of one instance to 32-bit floats and returns them as raw
        /// bytes in machine byte order.
        /// </summary>
        private bool GetImgData(ref byte[] byteImgData, NovelInstance inst)
        {
            if (null == inst)
            {
                return false;
            }

            var nDetInfo = inst.nMDetectorModule.listDetectorInfoSQ;
            int nDetIndex = m_nDetNum;
            // A single-detector series always uses detector 1, so it serves either unit; otherwise
            // the unit's own number selects the frames.
            if (1 == nDetInfo.Count)
            {
                nDetIndex = 1;
            }

            UInt16 nWidth = inst.Width;
            UInt16 nHeight = inst.Height;
            Int64 nFrame = inst.GetFrameCount() / nDetInfo.Count;
            List<NovelFrame> frames = inst.GetFrame_NM(-1, nDetIndex, -1);
            // The returned list must hold exactly the per-detector frame count (total frames
            // divided by detector count), or the data is rejected.
            if (null == frames || nFrame != frames.Count)
            {
                return false;
            }

            // Example: 128 × 128 × 60 = 983040 floats, or 3932160 bytes. The product is formed as
            // a long, so a value past Int32 makes Convert throw OverflowException.
            Int32 totalReadSize = Convert.ToInt32(nWidth * nHeight * nFrame);
            float[] buff = new float[totalReadSize];
            for (int i = 0; i < nFrame; i++)
            {
                UInt16[] shortPixelData = frames[i].GetPixelData<UInt16>();
                if (null == shortPixelData)
                {
                    return false;
                }
                for (int j = 0; j < nWidth * nHeight; j++)
                {
                    // Unsigned 16-bit pixels are widened to float without scaling.
                    buff[i * nWidth * nHeight + j] = shortPixelData[j];
                }
            }

            byteImgData = new byte[totalReadSize * 4];
            Buffer.BlockCopy(buff, 0, byteImgData, 0, byteImgData.Length);
            return true;
        }

        #endregion

        /// <summary>
        /// Appends a timestamped line to a per-day file in the Log folder under the application
        /// base directory, creating the folder and the file as needed.
        /// </summary>
        public void WriteLog(string strLog)
        {
            String strLogPath = AppDomain.CurrentDomain.BaseDirectory + "Log";
            String strLogFullPath = DateTime.Now.ToString("yyyyMMdd") + ".txt";
            strLogFullPath = strLogPath + "\\" + strLogFullPath;

            if (!Directory.Exists(strLogPath))
            {
                Directory.CreateDirectory(strLogPath);
            }

            FileStream fStream;
            if (File.Exists(strLogFullPath))
            {
                fStream = new FileStream(strLogFullPath, FileMode.Append, System.IO.FileAccess.Write);
            }
            else
            {
                fStream = new FileStream(strLogFullPath, FileMode.Create, System.IO.FileAccess.Write);
            }
            StreamWriter fWriter = new StreamWriter(fStream);
            fWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " --- " + strLog);
            fWriter.Close();
            fStream.Close();
        }
    }
}
