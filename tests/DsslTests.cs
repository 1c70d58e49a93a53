/*
 * Tests the shield-leakage plug-in from the outside: the creator must make the activity under the
 * name it lists, and DsslProcessUnit must refuse an incomplete set of inputs, append log lines,
 * and write the frame-time and frame-data files the algorithm reads. Acquisition builds small 2x2
 * single-detector acquisitions. Unit hands four of them and a detector number to SetDsslData.
 * Invoke reaches the private file writers by reflection. Each test that makes a unit calls Release
 * at its end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DicomFileAPI.NM;
using NovelGeneralActivity;
using NovelImageObjectNS;
using NovelQCDetSystemShieldLeakageActivityNS;
using Xunit;

namespace NovelQCDetSystemShieldLeakageActivity.Tests
{
    public class DsslTests
    {
        [Fact]
        public void WorkstationCreatesTheActivityByTheNameTheCreatorLists()
        {
            var creator = new NovelGeneralFactoryNS.DllMain().CreateGFCreator();

            // Single fails the test unless the creator lists exactly one class name.
            var activity = creator.CreateObject(creator.GFClassList.Single()) as NovelGeneralActivity.NovelGeneralActivity;

            Assert.Equal("NovelQCDetSystemShieldLeakageActivity", activity.ActivityName);
            // A name the creator does not list is expected to give null rather than throw.
            Assert.Null(creator.CreateObject("NovelQCOtherActivity"));
        }

        [Fact]
        public void UnitRefusesToCalculateWithoutAllFourAcquisitions()
        {
            var unit = new DsslProcessUnit();
            // Only three of the four positions are set and sog2mInst stays null, which NumOfFrames
            // is expected to report as -1 and Calculate as false.
            var input = new DetInputData { bkgInst = Acquisition("20261214090000.000000", 1), visualFieldInst = Acquisition("20261214090500.000000", 1), front2mInst = Acquisition("20261214091000.000000", 1) };
            unit.SetDsslData(input, 1);

            Assert.Equal(-1, input.NumOfFrames());
            Assert.False(unit.Calculate());
            unit.Release();
        }

        [Fact]
        public void WriteLogAppendsATimeStampedLine()
        {
            string strLogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // Removing today's log first makes the two lines written here the whole file. Each
            // line is expected as the local time in yyyy-MM-dd HH:mm:ss form, then " --- " and the
            // message.
            File.Delete(strLogFile);
            var unit = new DsslProcessUnit();

            unit.WriteLog("first");
            unit.WriteLog("second");

            string[] lines = File.ReadAllLines(strLogFile);
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d --- second$", lines[1]);
            unit.Release();
        }

        [Fact]
        public void TimeFileStartsFromTheFieldOfViewAcquisitionPhaseByPhase()
        {
            var front = Acquisition("20261214090130.000000", 0);
            var phases = ((DicomFileNMDynamic)front.DcmFileObj).fodicomNMPhaseModule.GetPhaseInfoSQ();
            // Acquisition was given 0 frames, so these two phases are the acquisition's only ones.
            phases.Add(new NMPhaseItem { PhaseDelay = "500", PauseBetweenFrames = "100", ActualFrameDuration = "2000", NumberOfFramesInPhase = 2 });
            phases.Add(new NMPhaseItem { PhaseDelay = "1000", ActualFrameDuration = "3000", NumberOfFramesInPhase = 1 });
            // The background starts ten minutes before the field of view but is still written as 0
            // and its 1000 ms duration. The other acquisitions are offset from the field-of-view
            // start at 09:00:00, so the front begins at 90000 ms and the side at 180000 ms.
            var unit = Unit(1, Acquisition("20261214085000.000000", 1), Acquisition("20261214090000.000000", 1), front, Acquisition("20261214090300.000000", 1));
            // GetTempFileName creates an empty file. Deleting it leaves an unused path, so the
            // file read back holds only what the writer wrote.
            string strFile = Path.GetTempFileName();
            File.Delete(strFile);

            Assert.True(Invoke(unit, "SaveImgTimeFile", strFile));

            // In phase one, 90000 + 500 delay gives 90500-92500, then the 100 ms pause gives
            // 92600-94600. The pause follows the phase's last frame too, so phase two starts at
            // 94600 + 100 + 1000 = 95700 and ends 3000 ms later.
            Assert.Equal(new[] { "0,1000", "0,1000", "90500,92500", "92600,94600", "95700,98700", "180000,181000" }, File.ReadAllLines(strFile));
            unit.Release();
        }

        [Fact]
        public void FrameDataHoldsThisDetectorsFramesAsFloats()
        {
            // Frame 0 stays on detector 1 and frame 1 moves to detector 2. A detector-2 unit over
            // this one instance at all four positions should therefore write frame 1 four times: 4
            // frames x 4 pixels x 4 bytes.
            var twoDetectors = Acquisition("20261214090000.000000", 2);
            twoDetectors.nMDetectorModule.listDetectorInfoSQ.Add(2);
            twoDetectors.Frames[1].Detector = 2;
            twoDetectors.Frames[1].PixelData = new UInt16[] { 7, 8, 9, 65535 };
            var unit = Unit(2, twoDetectors, twoDetectors, twoDetectors, twoDetectors);
            string strFile = Path.GetTempFileName();
            File.Delete(strFile);

            Assert.True(Invoke(unit, "SaveInputDataFile", strFile));
            byte[] data = File.ReadAllBytes(strFile);
            Assert.Equal(4 * 4 * sizeof(float), data.Length);
            // 65535 coming back as 65535f means the UInt16 counts are written as float values, not
            // reinterpreted bits.
            Assert.Equal(new[] { 7f, 8f, 9f, 65535f }, Enumerable.Range(0, 4).Select(i => BitConverter.ToSingle(data, i * 4)));
            // The parameter file's frame count agrees with the frames written.
            Assert.Equal(4, new DetInputData { bkgInst = twoDetectors, visualFieldInst = twoDetectors, front2mInst = twoDetectors, sog2mInst = twoDetectors }.NumOfFrames());

            // Frames not split evenly among the detectors fail the save.
            twoDetectors.Frames.Add(new NovelFrame { Detector = 2, PixelData = new UInt16[4] });
            File.Delete(strFile);
            // Three frames over two detectors do not divide evenly, so the writer is expected to
            // return false.
            Assert.False(Invoke(unit, "SaveInputDataFile", strFile));
            unit.Release();
        }

        // A single-detector dynamic acquisition of 2x2 frames, one 1000 ms phase of nFrames.
        private static NovelInstance Acquisition(string strStart, int nFrames)
        {
            var inst = new NovelInstance { Width = 2, Height = 2 };
            inst.generalImageModule.AcquisitionDateTime = strStart;
            inst.nMImageModule.ActualFrameDuration = "1000";
            inst.nMDetectorModule.listDetectorInfoSQ.Add(1);
            var dcmFile = new DicomFileNMDynamic();
            // With nFrames of 0 no phase is added, so the caller can supply its own phases.
            if (nFrames > 0)
            {
                dcmFile.fodicomNMPhaseModule.GetPhaseInfoSQ().Add(new NMPhaseItem { ActualFrameDuration = "1000", NumberOfFramesInPhase = nFrames });
            }
            inst.DcmFileObj = dcmFile;
            for (int i = 0; i < nFrames; i++)
            {
                inst.Frames.Add(new NovelFrame { PixelData = new UInt16[] { 1, 2, 3, 4 } });
            }
            return inst;
        }

        private static DsslProcessUnit Unit(int nDet, NovelInstance bkg, NovelInstance visualField, NovelInstance front, NovelInstance side)
        {
            var unit = new DsslProcessUnit();
            unit.SetDsslData(new DetInputData { bkgInst = bkg, visualFieldInst = visualField, front2mInst = front, sog2mInst = side }, nDet);
            return unit;
        }

        // The file writers are private; PrepareParam, which calls them, first writes the .par file
        // through a method that names WPF's MessageBox and so can't run under Mono.
        private static bool Invoke(DsslProcessUnit unit, string strMethod, string strFile)
        {
            // GetMethod with NonPublic and Instance finds the private writer by name. The result
            // is cast to bool because each writer reports success that way, and an exception
            // inside one reaches the test wrapped in a TargetInvocationException.
            return (bool)typeof(DsslProcessUnit).GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(unit, new object[] { strFile });
        }
    }
}
