/*
 * Top-level display for the activity, holding one panel per detector. Setting Activity hands it to
 * both panels and links each panel to its detector's process unit. UpdatePanel then routes the
 * activity's command strings to image loading, acquisition-table filling or a result refresh.
 * Images and header values come from the activity's list of eight inputs, four per detector in the
 * order background, detector view, front 2 m, side 2 m.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Threading;
using NovelProtocolInterface;
using NovelImageInterface;
using NovelQCGeneralControl;
using Dicom;
using NovelImageObjectNS;
using System.Diagnostics;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    /// <summary>
    /// Pairs a DICOM tag with the name of the acquisition-table row that shows its value.
    /// </summary>
    public struct DicomTagParamPair
    {
        public DicomTag tag;
        public string param;
    }
	///<summary>
	/// NovelQCDSSLPanel.xaml 的交互逻辑
	///</summary>
public partial class NovelQCDSSLPanel : UserControl, INovelActivityDisplayWidget
{
    INovelActivity _activity = null;

    public NovelQCDSSLPanel()
    {
        InitializeComponent();

        QCDSSLDet1Panel.DetectorName = "探测器1";
        QCDSSLDet2Panel.DetectorName = "探测器2";
        ShareLibraryWPF.StyleChange.TextTextBlock(this);
    }

    #region INovelActivityDisplayWidget Interface Implementation
    public INovelActivity Activity
    {
        get
        {
            return _activity;
        }
        set
        {
            // Also refreshes the process-unit links; if the value is not the shield-leakage
            // activity, the panels keep their previous units.
            _activity = value;

            QCDSSLDet1Panel.Activity = _activity;
            QCDSSLDet2Panel.Activity = _activity;

            UpdateProcessUnit();
        }
    }

    public string Title { get; set; }

    /// <summary>
    /// Callable from any thread. Off the UI thread the change is queued with BeginInvoke, so
    /// Visibility may not have changed yet when the call returns.
    /// </summary>
    public void Show(bool bShow)
    {
        if (Thread.CurrentThread != this.Dispatcher.Thread)
        {
            if (bShow)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Visibility = System.Windows.Visibility.Visible;
                    }
                ));
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Visibility = System.Windows.Visibility.Collapsed;
                    }
                ));
            }
        }
        else
        {
            if (bShow)
            {
                this.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }

    public void UpdatePanel(string updateContent="")
    {
        // Empty or unknown strings are ignored.
        switch (updateContent)
        {
            case NovelQCDetSystemShieldLeakageActivity.ActivityCommandDefine.UpdateImage:
                LoadImage();
                UpdateAcqParamTable();
            break;
            case NovelQCDetSystemShieldLeakageActivity.ActivityCommandDefine.UpdateQCResult:
                UpdateQCResult();
            break;
            case NovelQCDetSystemShieldLeakageActivity.ActivityCommandDefine.UpdateDet1QCResult:
                UpdateDet1QCResults();
                break;
            case NovelQCDetSystemShieldLeakageActivity.ActivityCommandDefine.UpdateDet2QCResult:
                UpdateDet2QCResults();
                break;
            default:
                break;
        }
    }
    #endregion 

    private void LoadImage()
    {
        NovelQCDetSystemShieldLeakageActivity activity = Activity as NovelQCDetSystemShieldLeakageActivity;
        if (activity == null) return;

        // Controller order matches the input order: indexes 0–3 are detector 1's images and 4–7
        // are detector 2's, so the activity's list must hold at least eight entries.
        INovelGeneralImageViewController[] QCImageControllers = new INovelGeneralImageViewController[]
        {
            QCDSSLDet1Panel.QCImagePanel1.ImageViewController, QCDSSLDet1Panel.QCImagePanel2.ImageViewController,
            QCDSSLDet1Panel.QCImagePanel3.ImageViewController, QCDSSLDet1Panel.QCImagePanel4.ImageViewController,
            QCDSSLDet2Panel.QCImagePanel1.ImageViewController, QCDSSLDet2Panel.QCImagePanel2.ImageViewController,
            QCDSSLDet2Panel.QCImagePanel3.ImageViewController, QCDSSLDet2Panel.QCImagePanel4.ImageViewController
        };

        for (int i = 0; i < QCImageControllers.Count(); i++)
        {
            QCImageControllers[i].ClearImageContainers();
            QCImageControllers[i].AddImageContainer(activity.ListOriImageInst[i]);
        }
    }

    private void UpdateAcqParamTable()
    {
        NovelQCDetSystemShieldLeakageActivity activity = Activity as NovelQCDetSystemShieldLeakageActivity;
        if (activity == null) return;

        NovelQCDSSLDet[] QCDSSLDetPanels = new NovelQCDSSLDet[] { QCDSSLDet1Panel, QCDSSLDet2Panel };

        for (int i = 0; i < QCDSSLDetPanels.Count(); i++)
        {
            // Update the acquisition parameters table
            DicomTagParamPair[] paramInfoAry = new DicomTagParamPair[]
                {
                    new DicomTagParamPair{tag = DicomTag.PatientName, param="PatientName"},     
                    new DicomTagParamPair{tag = DicomTag.StudyID, param="StudyName"},           
                    new DicomTagParamPair{tag = DicomTag.SeriesDescription, param="SeriesName"}, 
                    new DicomTagParamPair{tag = DicomTag.BodyPartExamined, param="BodyPart"}    
                };

            // Each detector table reads its header values from that detector's background image,
            // the first of its four inputs. A null image stops the rest of the update.
            NovelInstance bkgImageInst = activity.ListOriImageInst[i * 4];
            if (bkgImageInst == null)
            {
                return;
            }

            foreach (DicomTagParamPair param in paramInfoAry)
            {
                // Each tag is read as a string with an empty default and written to both the
                // vertical and horizontal columns of its row.
                var tagValue = bkgImageInst.GetDICOMTagValue<string>(param.tag, "");
                if (tagValue != null)
                {
                    QCDSSLDetPanels[i].AcqParamTable.SetTableParam(param.param, "VerticalGrain", tagValue);
                    QCDSSLDetPanels[i].AcqParamTable.SetTableParam(param.param, "HorizontalGrain", tagValue);
                }
            }
        }
    }

    /// <summary>
    /// Only labels each table with its detector name and the current time; the numeric results come
    /// from the per-detector update commands.
    /// </summary>
    private void UpdateQCResult()
    {
        NovelQCDetSystemShieldLeakageActivity activity = Activity as NovelQCDetSystemShieldLeakageActivity;
        if (activity == null) return;

        NovelQCDSSLDet[] QCDSSLDetPanels = new NovelQCDSSLDet[] { QCDSSLDet1Panel, QCDSSLDet2Panel };

        for (int det = 0; det < QCDSSLDetPanels.Count(); det++)
        {
            QCDSSLDetPanels[det].QCValueTable.SetValueData("DetectorName", "探测器" + (det+1).ToString());
            QCDSSLDetPanels[det].QCValueTable.SetValueData("QCTime", DateTime.Now.ToString());
        }
    }
    
    /// <summary>
    /// The activity reads these during its calculation step to decide which units to run.
    /// </summary>
    public bool IsFirstDetSelected()
    {
        return QCDSSLDet1Panel.CalcDetector;
    }

    public bool IsSecondDetSelected()
    {
        return QCDSSLDet2Panel.CalcDetector;
    }

    public void UpdateDet1CollType(string strCollType)
    {
        QCDSSLDet1Panel.UpdateCollType(strCollType);
    }

    public void UpdateDet2CollType(string strCollType)
    {
        QCDSSLDet2Panel.UpdateCollType(strCollType);
    }

    private void UpdateDet1QCResults()
    {
        // Shows whatever the unit last holds, so after a failed calculation the earlier values
        // stay. CurrentProcessUnit must already have been linked through Activity.
        var results = QCDSSLDet1Panel.CurrentProcessUnit.DsslResults;

        QCDSSLDet1Panel.UpdateResultsWidget(results);
    }

    private void UpdateDet2QCResults()
    {
        var results = QCDSSLDet2Panel.CurrentProcessUnit.DsslResults;

        QCDSSLDet2Panel.UpdateResultsWidget(results);
    }

    /// <summary>
    /// The per-detector result updates depend on the links set here.
    /// </summary>
    private void UpdateProcessUnit()
    {
        NovelQCDetSystemShieldLeakageActivity activity = Activity as NovelQCDetSystemShieldLeakageActivity;
        if (activity == null) return;

        QCDSSLDet1Panel.CurrentProcessUnit = activity.Det1DsslProcessUnit;
        QCDSSLDet2Panel.CurrentProcessUnit = activity.Det2DsslProcessUnit;
    }

    private void QCDSSLDet1Panel_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {

    }
}
}
