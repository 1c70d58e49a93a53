// Stand-in for the workstation's shared libraries (ShareLibraryWPF, NovelPathHelper): only the
// members the plug-in uses.
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Dicom;
using NovelImageObjectNS;

namespace ShareLibraryWPF
{
    public static class StyleChange
    {
        /// <summary>
        /// Gives the TextBlocks under the element the workstation's text style.
        /// </summary>
        public static void TextTextBlock(DependencyObject element)
        {
            TextElement.SetFontFamily(element, new FontFamily("Microsoft YaHei"));
            TextElement.SetFontSize(element, 13);
        }
    }

    public static class DcmFun
    {
        /// <summary>
        /// Returns the radionuclide half-life in seconds from the header, 0 when absent, and
        /// writes the radionuclide's name into strIsotope.
        /// </summary>
        public static float GetIsotopHalfLifeToS(NovelInstance inst, ref string strIsotope)
        {
            strIsotope = inst.GetDICOMTagValue<string>(DicomTag.Radionuclide, "");
            return inst.GetDICOMTagValue<float>(DicomTag.RadionuclideHalfLife, 0);
        }
    }
}

namespace NovelPathHelper
{
    public static class AlgorithmHelper
    {
        /// <summary>
        /// The folder of the algorithms' parameter templates, beside the program's Config folder.
        /// </summary>
        public static string AlgorithmNEMA_TemplatesPath
        {
            get => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Config", "AlgorithmNEMA_Templates"));
        }
    }
}
