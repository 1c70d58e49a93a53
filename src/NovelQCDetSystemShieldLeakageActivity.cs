/*
 * Defines the plug-in activity for detector shield leakage and the creator the framework uses to
 * build it by class name. The activity runs two steps. The first gathers eight input images and
 * splits them into two detectors' input sets; the second calculates each detector selected on the
 * panel and pushes its results to the display. Panel commands go through OnCustomPanelCommand: the
 * recalculation command restarts the second step, and every other command is forwarded to the
 * display widget as an update request.
 */
using AlgorithCSWrapper;
using DicomFileAPI.NM;
using NovelGeneralActivity;
using NovelGeneralCreatorNS;
using NovelImageObjectNS;
using NovelProtocolInterface;
using NovelQCGeneralControl;
using ShareLibraryWPF;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    /// <summary>
    /// Factory for the framework; it knows one class name and returns null for any other.
    /// </summary>
    public class NovelGFCreator : INovelGeneralCreator
    {
        private string[] SupportClassNames = { "NovelQCDetSystemShieldLeakageActivity" };

        #region INovelGeneralCreator 成员

        public string[] GFClassList //一定需要把支持的对象通过该方式告诉框架
        {
            get { return SupportClassNames; }
            // The setter ignores its value, so the list stays fixed.
            set { }
        }

        public object CreateObject(string strClassName) //指定创建某个具体的类
        {
            object obj = null;
            switch (strClassName)
            {
                case "NovelQCDetSystemShieldLeakageActivity":
                    obj = new NovelQCDetSystemShieldLeakageActivity();
                    break;
            }

            return obj;
        }

        #endregion
    }

    /// <summary>
    /// 探头屏蔽泄漏活动
    /// </summary>
    class NovelQCDetSystemShieldLeakageActivity : NovelGeneralActivity.NovelGeneralActivity
    {
        #region 变量属性

        [StructLayout(LayoutKind.Sequential)]
        internal class ActivityCommandDefine
        {
            /// <summary>
            /// These strings serve both as command IDs for OnCustomPanelCommand and as the cases
            /// UpdatePanel switches on, so any change must keep them in step.
            /// </summary>
            public const string UpdateImage = "Update_Image";
            public const string UpdateQCResult = "Update_QCResult";
            public const string UpdateDet1QCResult = "Update_Det1QCResult";
            public const string UpdateDet2QCResult = "Update_Det2QCResult";
            /// <summary>
            /// The only command not forwarded to the display; it restarts the calculation step
            /// instead.
            /// </summary>
            public const string ReCalc_Command = "ReCalc";
        }

        public override string ActivityName { get => "NovelQCDetSystemShieldLeakageActivity"; }           //活动名称

        public List<NovelInstance> ListOriImageInst { get => m_listOriImageInst; }
        public DsslProcessUnit Det1DsslProcessUnit { get => m_dsslFirstDetProcessUnit; }
        public DsslProcessUnit Det2DsslProcessUnit { get => m_dsslSecondDetProcessUnit; }

        /// <summary>
        /// Indexes 0–3 belong to detector 1 and 4–7 to detector 2.
        /// </summary>
        private List<NovelInstance> m_listOriImageInst = new List<NovelInstance>(); //原始图像数据
        /// <summary>
        /// Each unit loads its own algorithm handle when the activity is constructed.
        /// </summary>
        private DsslProcessUnit m_dsslFirstDetProcessUnit = new DsslProcessUnit();   //探头1探头屏蔽的处理单元
        private DsslProcessUnit m_dsslSecondDetProcessUnit = new DsslProcessUnit();   //探头2探头屏蔽的处理单元
        #endregion

        #region 构造函数
        public NovelQCDetSystemShieldLeakageActivity()
        {
            //添加处理步骤到活动
            _activityProcessingStep.Add(new ActivityProcessingStep("LoadImage"));
            // Step order is positional: index 0 loads data and index 1 calculates, matching the
            // switch in DataProcessingStep and the RestartStep(1) call.
            _activityProcessingStep.Add(new ActivityProcessingStep("Calc"));
        }

        //除去基础类初始化的更多活动初始化内容
        public override int Init()
        {
            // The display and the units are wired up only when base initialisation returns 0.
            int nRet = base.Init();
            if (nRet == 0)
            {
                // Assigning Activity on the new panel links its detector panels to the two units.
                _ActivityDisplayWidget = new NovelQCDSSLPanel();
                _ActivityDisplayWidget.Activity = this;
                m_dsslFirstDetProcessUnit.Activity = this;
                m_dsslSecondDetProcessUnit.Activity = this;
            }

            return nRet;
        }

        public override void Uninit()
        {
            if (null != m_dsslFirstDetProcessUnit)
                m_dsslFirstDetProcessUnit.Release();

            if (null != m_dsslSecondDetProcessUnit)
                m_dsslSecondDetProcessUnit.Release();

            // The library is unloaded only after both handles have been released.
            AlgorithWrapper.UnloadDll();
        }

        #endregion

        protected override int DataProcessingStep()
        {
            switch (_currentProcessingStepIndex)
            {
                // Waits for exactly eight inputs; with any other count, this step does nothing
                // before the base handling runs.
                case 0://数据准备

                    //校验输入数据是否均准备完毕
                    if (Inputers.Count != 8)
                    {
                        break;
                    }

                    //从数据管道中读取原始图像数据
                    if (m_listOriImageInst.Count != Inputers.Count)
                    {
                        // Runs only while the list size differs from the input count; once it
                        // holds eight instances, later passes reuse them. An input whose data is
                        // not a NovelInstance is stored as null, which later makes that detector's
                        // IsNull true.
                        for (int i = 0; i < Inputers.Count; i++)
                        {
                            NovelInstance inst = Inputers[i].DataSource.DataBody as NovelInstance;
                            m_listOriImageInst.Add(inst);
                        }
                    }

                    DetInputData det1InputData = new DetInputData();
                    DetInputData det2InputData = new DetInputData();

                    // Inputs 0–3 and 4–7 are taken as background, detector view, front 2 m and
                    // side 2 m for detector 1 and detector 2.
                    det1InputData.bkgInst = m_listOriImageInst[0];
                    det1InputData.visualFieldInst = m_listOriImageInst[1];
                    det1InputData.front2mInst = m_listOriImageInst[2];
                    det1InputData.sog2mInst = m_listOriImageInst[3];

                    det2InputData.bkgInst = m_listOriImageInst[4];
                    det2InputData.visualFieldInst = m_listOriImageInst[5];
                    det2InputData.front2mInst = m_listOriImageInst[6];
                    det2InputData.sog2mInst = m_listOriImageInst[7];

                    m_dsslFirstDetProcessUnit.SetDsslData(det1InputData, 1);
                    m_dsslSecondDetProcessUnit.SetDsslData(det2InputData, 2);

                    // Makes the panel load images and fill the acquisition tables.
                    OnCustomPanelCommand(ActivityCommandDefine.UpdateImage, null);
                    break;
                case 1://计算
                    // Each selected detector is calculated in turn, and its result table is
                    // refreshed whether or not Calculate succeeded.
                    NovelQCDSSLPanel detPanel = _ActivityDisplayWidget as NovelQCDSSLPanel;
                    if (null == detPanel)
                    {
                        break;
                    }

                    if (detPanel.IsFirstDetSelected())
                    {
                        m_dsslFirstDetProcessUnit.Calculate();
                        OnCustomPanelCommand(ActivityCommandDefine.UpdateDet1QCResult, null);
                    }

                    if (detPanel.IsSecondDetSelected())
                    {
                        m_dsslSecondDetProcessUnit.Calculate();
                        OnCustomPanelCommand(ActivityCommandDefine.UpdateDet2QCResult, null);
                    }

                    break;

            }

            // Base handling runs after every step, including when a case breaks out early.
            return base.DataProcessingStep();
        }

        //响应自定义事件
        public override int OnCustomPanelCommand(string strCommandID, object value)
        {
            // Restarting at step 1 repeats the calculation without reloading the data.
            if (strCommandID == ActivityCommandDefine.ReCalc_Command)//响应界面过来的重新计算
            {
                RestartStep(1);
            }

            // Everything else goes to the display, which ignores commands it does not know.
            if (ActivityCommandDefine.ReCalc_Command != strCommandID)
            {
                ActivityDisplayWidget.UpdatePanel(strCommandID);
            }

            return base.OnCustomPanelCommand(strCommandID, value);
        }
    }
}
