// Stand-in for the workstation's QC image panel (NovelQCGeneralControl): a title over the first
// frame of the instance it is given, as a grey image.
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NovelImageInterface;
using NovelImageObjectNS;

namespace NovelQCGeneralControl
{
    public class NovelQCImagePanel : UserControl, INovelGeneralImageViewController
    {
        private readonly TextBlock m_title = new TextBlock();
        private readonly Image m_image = new Image();

        public NovelQCImagePanel()
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_title, Dock.Top);
            panel.Children.Add(m_title);
            panel.Children.Add(m_image);
            Content = panel;
        }

        public string ImageViewTitle
        {
            get => m_title.Text;
            set => m_title.Text = value;
        }

        public INovelGeneralImageViewController ImageViewController { get => this; }

        public void ClearImageContainers()
        {
            m_image.Source = null;
        }

        public void AddImageContainer(NovelInstance inst)
        {
            UInt16[] pixels = inst.GetFrame_NM(-1, -1, 1)[0].GetPixelData<UInt16>();
            int nMax = Math.Max(1, (int)pixels.Max());
            byte[] grey = pixels.Select(p => (byte)(p * 255 / nMax)).ToArray();
            m_image.Source = BitmapSource.Create(inst.Width, inst.Height, 96, 96, PixelFormats.Gray8, null, grey, inst.Width);
        }
    }
}
