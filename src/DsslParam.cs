/*
 * Holds the inputs that go into the algorithm's parameter file: half-life, matrix size, frame
 * count, the raw-data and frame-time paths, and the raw-data offset, each with a preset default.
 */
namespace NovelQCDetSystemShieldLeakageActivityNS
{
    /// <summary>
    /// 探头屏蔽的算法入参
    /// </summary>
    public class DsslParam
    {
        public float fHalfLifePeriod = 21672;                       //半衰期
        public int nImageXSize = 512;
        public int nImageYSize = 512;
        public int nImageFrames = 15;
        public string strRawFrameDataPath = "";                     //图像数据存储路径
        public string strImgTimeFilePath = "";                      //帧时间信息存储路径
        public int nRawFrameDataOffset = 0;                         //图像数据偏移量
    }

}
