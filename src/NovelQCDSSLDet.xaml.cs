/*
 * Per-detector panel with four acquisition images, an acquisition-parameter table and a QC result
 * table. The result table has L, LF and LS rows for each collimator type. ShowOrHideItem leaves
 * only the current type's rows visible, and UpdateResults writes the three values into that type's
 * rows. UpdateResultsWidget sets the type before writing, so values always land in visible rows.
 * Clicking the calculation check box asks the owning activity to rerun its calculation step.
 */
using NovelGeneralActivity;
using NovelImageObjectNS;
using NovelQCGeneralControl;
using System;
using System.Windows.Controls;
using ShareLibraryWPF;
using System.Windows;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    /// <summary>
    /// NovelQCDSSLDet.xaml 的交互逻辑
    /// </summary>
    public partial class NovelQCDSSLDet : UserControl
    {
        public NovelProtocolInterface.INovelActivity Activity { get; set; } = null;
        public DsslProcessUnit CurrentProcessUnit { get; set; }
        /// <summary>
        /// Read through the panel before each calculation; when false, this detector's unit is not
        /// run and its shown results are left as they were.
        /// </summary>
        public bool CalcDetector { get; set; } = true;        //是否计算该探测器，默认计算
        public string DetectorName { get; set; } = "";           //探测器名字
        /// <summary>
        /// Starts as LEGP, so only the LEGP rows are visible until UpdateCollType changes it.
        /// </summary>
        private String m_strCollType = "LEGP";

        public NovelQCDSSLDet()
        {
            this.InitializeComponent();
            this.DataContext = this;
            QCValueTable.QCValueTableDisplayName = "探头屏蔽的QC结果";  
            AcqParamTable.QCValueTableDisplayName = "采集参数";  
            QCValueTable.LoadTableDataTemplateFile(@"..\Config\QCConfig\DetSystemShieldLeakage\DSSLValue.xml");
            AcqParamTable.LoadTableDataTemplateFile(@"..\Config\QCConfig\DetSystemShieldLeakage\DSSLAcqParam.xml");

            QCImagePanel1.ImageViewTitle = "本底图像";
            QCImagePanel2.ImageViewTitle = "探头视野正下方图像";
            QCImagePanel3.ImageViewTitle = "机架正前方2m图像";
            QCImagePanel4.ImageViewTitle = "机架侧方2m图像";
            ShowOrHideItem(m_strCollType);

            //设置样式
            StyleChange.TextTextBlock(this);
        }

        private void CalcDetCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Only a NovelGeneralActivity can be asked to recalculate; with any other activity, or
            // none, the click does nothing.
            NovelGeneralActivity.NovelGeneralActivity generalActivity = Activity as NovelGeneralActivity.NovelGeneralActivity;
            if (null != generalActivity)
            {
                _ = generalActivity.OnCustomPanelCommand(NovelQCDetSystemShieldLeakageActivity.ActivityCommandDefine.ReCalc_Command, null);//触发新的重新计算消息
            }
        }

        public void UpdateCollType(String strCollType)
        {
            m_strCollType = strCollType;
            ShowOrHideItem(m_strCollType);
        }

        private void ShowOrHideItem(String strCollType)
        {
            // The argument means hide. Matching is exact and case-sensitive: LEHR, LEGP and HEGP
            // each show their own rows, and any other value, lowercase included, shows the MPH
            // rows.
            if (strCollType.CompareTo("LEHR") == 0)
            {
                ShowOrHideLEHRItem(false);
                ShowOrHideLEGPItem(true);
                ShowOrHideHEGPItem(true);
                ShowOrHideMPHItem(true);
            }
            else if (strCollType.CompareTo("LEGP") == 0)
            {
                ShowOrHideLEHRItem(true);
                ShowOrHideLEGPItem(false);
                ShowOrHideHEGPItem(true);
                ShowOrHideMPHItem(true);
            }
            else if (strCollType.CompareTo("HEGP") == 0)
            {
                ShowOrHideLEHRItem(true);
                ShowOrHideLEGPItem(true);
                ShowOrHideHEGPItem(false);
                ShowOrHideMPHItem(true);
            }
            else
            {
                ShowOrHideLEHRItem(true);
                ShowOrHideLEGPItem(true);
                ShowOrHideHEGPItem(true);
                ShowOrHideMPHItem(false);
            }
        }

        /// <summary>
        /// True hides the three rows whose keys end in this type's name.
        /// </summary>
        private void ShowOrHideLEHRItem(bool bHide)
        {
            QCValueTable.HideValueData("L_LEHR", bHide);
            QCValueTable.HideValueData("LF_LEHR", bHide);
            QCValueTable.HideValueData("LS_LEHR", bHide);
        }

        private void ShowOrHideLEGPItem(bool bHide)
        {
            QCValueTable.HideValueData("L_LEGP", bHide);
            QCValueTable.HideValueData("LF_LEGP", bHide);
            QCValueTable.HideValueData("LS_LEGP", bHide);
        }
        private void ShowOrHideHEGPItem(bool bHide)
        {
            QCValueTable.HideValueData("L_HEGP", bHide);
            QCValueTable.HideValueData("LF_HEGP", bHide);
            QCValueTable.HideValueData("LS_HEGP", bHide);
        }
        private void ShowOrHideMPHItem(bool bHide)
        {
            QCValueTable.HideValueData("L_MPH", bHide);
            QCValueTable.HideValueData("LF_MPH", bHide);
            QCValueTable.HideValueData("LS_MPH", bHide);
        }

        public void UpdateResultsWidget(DsslResultsParam results)
        {
            // Shown in the current culture's default format; dtQC stays at DateTime.MinValue until
            // a calculation succeeds.
            QCValueTable.SetValueData("QCTime", results.dtQC.ToString());
            // The label is built from the unit's number; for example, 2 gives 探测器2.
            String strDetName = "探测器" + results.nDetectorSn.ToString();
            QCValueTable.SetValueData("DetectorName", strDetName);
            QCValueTable.SetValueData("IsotopeName", results.strIsotope);
            QCValueTable.SetValueData("CollType", results.strCollType);
            UpdateCollType(results.strCollType);
            UpdateResults(results);
        }

        private void UpdateResults(DsslResultsParam results)
        {
            if (m_strCollType.CompareTo("LEHR") == 0)
            {
                // Values are rounded to two decimals in the current culture, so 0.456 shows as
                // 0.46.
                QCValueTable.SetValueData("L_LEHR", results.fL.ToString("0.00"));
                QCValueTable.SetValueData("LF_LEHR", results.fLF.ToString("0.00"));
                QCValueTable.SetValueData("LS_LEHR", results.fLS.ToString("0.00"));
            }
            else if (m_strCollType.CompareTo("LEGP") == 0)
            {
                QCValueTable.SetValueData("L_LEGP", results.fL.ToString("0.00"));
                QCValueTable.SetValueData("LF_LEGP", results.fLF.ToString("0.00"));
                QCValueTable.SetValueData("LS_LEGP", results.fLS.ToString("0.00"));
            }
            else if (m_strCollType.CompareTo("HEGP") == 0)
            {
                QCValueTable.SetValueData("L_HEGP", results.fL.ToString("0.00"));
                QCValueTable.SetValueData("LF_HEGP", results.fLF.ToString("0.00"));
                QCValueTable.SetValueData("LS_HEGP", results.fLS.ToString("0.00"));
            }
            else
            {
                QCValueTable.SetValueData("L_MPH", results.fL.ToString("0.00"));
                QCValueTable.SetValueData("LF_MPH", results.fLF.ToString("0.00"));
                QCValueTable.SetValueData("LS_MPH", results.fLS.ToString("0.00"));
            }
        }
    }
}
