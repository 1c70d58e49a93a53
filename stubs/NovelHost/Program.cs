// Stand-in for the workstation that loads this plug-in: it creates the activity through the
// plug-in's DllMain, feeds it eight acquisitions of its own making, runs the activity's steps and
// shows its panel in a window.
using System;
using System.Linq;
using System.Windows;
using Dicom;
using DicomFileAPI.NM;
using NovelGeneralActivity;
using NovelGeneralCreatorNS;
using NovelImageObjectNS;

namespace NovelHost
{
    public static class Program
    {
        private const UInt16 MatrixSize = 128;
        private const int FrameCount = 3;
        private const string FrameDurationMs = "10000";
        // Per detector, in the order the activity takes them, and their mean counts a pixel.
        private static readonly string[] Positions = { "本底", "探头视野正下方", "机架正前方2m", "机架侧方2m" };
        private static readonly string[] BodyParts = { "BACKGROUND", "FOV", "FRONT2M", "SIDE2M" };
        private static readonly int[] PixelCounts = { 2, 400, 6, 4 };

        [STAThread]
        public static void Main()
        {
            // The plug-in reads its ..\Config\ files from the working directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Application app = new Application();

            INovelGeneralCreator creator = new NovelGeneralFactoryNS.DllMain().CreateGFCreator();
            NovelGeneralActivity.NovelGeneralActivity activity = (NovelGeneralActivity.NovelGeneralActivity)creator.CreateObject(creator.GFClassList[0]);
            if (activity.Init() != 0)
            {
                return;
            }
            for (int nDet = 1; nDet <= 2; nDet++)
            {
                for (int nPos = 0; nPos < Positions.Length; nPos++)
                {
                    activity.Inputers.Add(new NovelActivityInputer { DataSource = new NovelDataSource { DataBody = MakeAcquisition(nDet, nPos) } });
                }
            }
            activity.RestartStep(0);

            Window window = new Window { Title = activity.ActivityName, Content = activity.ActivityDisplayWidget, Width = 1400, Height = 800 };
            activity.ActivityDisplayWidget.Show(true);
            window.Closed += (sender, e) => activity.Uninit();
            app.Run(window);
        }

        /// <summary>
        /// A single-detector dynamic NM acquisition of one phase, started minutes after the
        /// previous one, with counts that rise with the detector number away from the field of
        /// view.
        /// </summary>
        private static NovelInstance MakeAcquisition(int nDet, int nPos)
        {
            NovelInstance inst = new NovelInstance { Width = MatrixSize, Height = MatrixSize };
            DateTime dtStart = DateTime.Today.AddHours(9).AddMinutes((nDet - 1) * 30 + nPos * 5);
            inst.generalImageModule.AcquisitionDateTime = dtStart.ToString("yyyyMMddHHmmss.ffffff");
            inst.nMImageModule.ActualFrameDuration = FrameDurationMs;
            inst.nMDetectorModule.listDetectorInfoSQ.Add(nDet);
            inst.DicomTags[DicomTag.PatientName] = "QC^Phantom";
            inst.DicomTags[DicomTag.StudyID] = "DSSL" + DateTime.Today.ToString("yyyyMMdd");
            inst.DicomTags[DicomTag.SeriesDescription] = "探测器" + nDet + " " + Positions[nPos];
            inst.DicomTags[DicomTag.BodyPartExamined] = BodyParts[nPos] + nDet;
            inst.DicomTags[DicomTag.Radionuclide] = "Tc-99m";
            inst.DicomTags[DicomTag.RadionuclideHalfLife] = "21624.12";

            DicomFileNMDynamic dcmFile = new DicomFileNMDynamic();
            dcmFile.fodicomNMPhaseModule.GetPhaseInfoSQ().Add(new NMPhaseItem { ActualFrameDuration = FrameDurationMs, NumberOfFramesInPhase = FrameCount });
            inst.DcmFileObj = dcmFile;

            Random random = new Random(nDet * 10 + nPos);
            int nCounts = nPos < 2 ? PixelCounts[nPos] : PixelCounts[nPos] * nDet;
            for (int i = 0; i < FrameCount; i++)
            {
                inst.Frames.Add(new NovelFrame { PixelData = Enumerable.Range(0, MatrixSize * MatrixSize).Select(p => (UInt16)random.Next(2 * nCounts + 1)).ToArray() });
            }
            return inst;
        }
    }
}
