using System;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    /// <summary>
    /// 探头屏蔽的结果参数
    /// </summary>
    public class DsslResultsParam
    {
        /// <summary>
        /// The time of the last successful calculation.
        /// </summary>
        public DateTime dtQC;               //检测时间
        public int nDetectorSn = 1;         //探测器编号
        public string strIsotope = "";      //核素名称
        public string strCollType = "LEGP"; //采集准直器
        /// <summary>
        /// The three leakage values are filled from the algorithm output in the order L, LF, LS,
        /// not in field order.
        /// </summary>
        public float fLS = 0;
        public float fLF = 0;
        public float fL = 0;
    }

}
