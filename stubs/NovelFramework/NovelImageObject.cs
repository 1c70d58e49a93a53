// Stand-in for the workstation's image and DICOM libraries (NovelImageObjectNS, DicomFileAPI,
// DicomFileAPI.NM) and for fo-dicom's DicomTag, which no registry here serves: an acquisition as
// the host hands it over, with only the members the plug-in and the host stand-in use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dicom;
using DicomFileAPI;

namespace Dicom
{
    /// <summary>
    /// A DICOM tag, equal to another of the same group and element.
    /// </summary>
    public sealed class DicomTag : IEquatable<DicomTag>
    {
        public static readonly DicomTag PatientName = new DicomTag(0x0010, 0x0010);
        public static readonly DicomTag StudyID = new DicomTag(0x0020, 0x0010);
        public static readonly DicomTag SeriesDescription = new DicomTag(0x0008, 0x103E);
        public static readonly DicomTag BodyPartExamined = new DicomTag(0x0018, 0x0015);
        public static readonly DicomTag Radionuclide = new DicomTag(0x0018, 0x0030);
        public static readonly DicomTag RadionuclideHalfLife = new DicomTag(0x0018, 0x1075);

        public DicomTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        public ushort Group { get; }
        public ushort Element { get; }

        public bool Equals(DicomTag other) => other != null && Group == other.Group && Element == other.Element;
        public override bool Equals(object obj) => Equals(obj as DicomTag);
        public override int GetHashCode() => (Group << 16) | Element;
    }
}

namespace DicomFileAPI
{
    public class NMImageModule
    {
        public string ActualFrameDuration { get; set; }     //ms
    }

    /// <summary>
    /// DICOM DT, DA and TM strings: "yyyyMMddHHmmss.ffffff", "yyyyMMdd", "HHmmss.ffffff".
    /// </summary>
    public class GeneralImageModule
    {
        public string AcquisitionDateTime { get; set; }
        public string AcquisitionDate { get; set; }
        public string AcquisitionTime { get; set; }
    }

    public class NMDetectorModule
    {
        public List<object> listDetectorInfoSQ { get; } = new List<object>();     //一个探测器一项
    }
}

namespace DicomFileAPI.NM
{
    /// <summary>
    /// One phase of a dynamic acquisition; the times are whole milliseconds.
    /// </summary>
    public class NMPhaseItem
    {
        public string PhaseDelay { get; set; } = "0";
        public string PauseBetweenFrames { get; set; } = "0";
        public string ActualFrameDuration { get; set; } = "0";
        public int NumberOfFramesInPhase { get; set; }
    }

    public class NMPhaseModule
    {
        private readonly List<NMPhaseItem> m_phaseInfoSQ = new List<NMPhaseItem>();

        public List<NMPhaseItem> GetPhaseInfoSQ()
        {
            return m_phaseInfoSQ;
        }
    }

    public interface IDicomFileNMDynamic
    {
        NMPhaseModule fodicomNMPhaseModule { get; }
    }

    public class DicomFileNMDynamic : IDicomFileNMDynamic
    {
        public NMPhaseModule fodicomNMPhaseModule { get; } = new NMPhaseModule();
    }
}

namespace NovelImageObjectNS
{
    public class NovelFrame
    {
        public int Phase { get; set; } = 1;
        public int Detector { get; set; } = 1;
        public Array PixelData { get; set; }

        /// <summary>
        /// The pixels, or null when they are not held as T.
        /// </summary>
        public T[] GetPixelData<T>()
        {
            return PixelData as T[];
        }
    }

    /// <summary>
    /// One acquisition: its frames of every detector and phase, and its header.
    /// </summary>
    public class NovelInstance
    {
        public UInt16 Width { get; set; }
        public UInt16 Height { get; set; }
        public List<NovelFrame> Frames { get; } = new List<NovelFrame>();
        public Dictionary<DicomTag, object> DicomTags { get; } = new Dictionary<DicomTag, object>();
        public NMImageModule nMImageModule { get; } = new NMImageModule();
        public GeneralImageModule generalImageModule { get; } = new GeneralImageModule();
        public NMDetectorModule nMDetectorModule { get; } = new NMDetectorModule();
        public object DcmFileObj { get; set; }

        public long GetFrameCount()
        {
            return Frames.Count;
        }

        /// <summary>
        /// The frames of one phase and detector (1-based, -1 for all), in order; nFrame picks the
        /// 1-based frame among them, -1 for all.
        /// </summary>
        public List<NovelFrame> GetFrame_NM(int nPhase, int nDetector, int nFrame)
        {
            return Frames.Where(f => (nPhase == -1 || f.Phase == nPhase) && (nDetector == -1 || f.Detector == nDetector))
                .Where((f, i) => nFrame == -1 || i + 1 == nFrame).ToList();
        }

        /// <summary>
        /// The header's value as T, else the default.
        /// </summary>
        public T GetDICOMTagValue<T>(DicomTag tag, T defaultValue)
        {
            if (!DicomTags.TryGetValue(tag, out object value))
            {
                return defaultValue;
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
