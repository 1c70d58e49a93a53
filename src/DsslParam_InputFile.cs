/*
 * Writes the algorithm's parameter file by copying a template line by line and replacing the value
 * on each line that holds one of the known keys. The enum and the key-string array run in
 * parallel: an enum value's position is the array index of its key, so the matched index picks
 * which DsslParam field is written. Lines with no key are copied unchanged. A missing template or
 * any I/O error shows a message box and returns false.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace NovelQCDetSystemShieldLeakageActivityNS
{
    class DsslParam_InputFile

    {
        /// <summary>
        /// The last member has no key string, so the index lookup can only ever yield the first
        /// seven values.
        /// </summary>
        enum Dssl_Setting { Dssl_HalfLifePeriod, Dssl_ImgTimeFilePath, Dssl_RawFrameDataPath, Dssl_RawFrameDataOffset, Dssl_ImageXSize, Dssl_ImageYSize, Dssl_ImageFrames, Dssl_Total_Number };
        /// <summary>
        /// Order must match the enum. Each key ends with a space, so a template line matches only
        /// where the exact "Key:= " text appears.
        /// </summary>
        public static readonly string[] Dssl_Setting_String = { "HalfLifePeriod:= ", "ImgTimeFilePath:= ", "RawFrameDataPath:= ", "RawFrameDataOffset:= ", "ImageXSize:= ", "ImageYSize:= ", "ImageFrames:= " };

        public static bool SaveDssl_InputFile(string strFilePath, DsslParam param)
        {
            string strParFilePath = NovelPathHelper.AlgorithmHelper.AlgorithmNEMA_TemplatesPath + @"\SystemDetectorShieldLeakage_Template.par";
            if (!File.Exists(strParFilePath))
            {
                _ = MessageBox.Show("探头屏蔽模板参数文件不存在");
                return false;
            }

            try
            {
                // The template is read with Encoding.Default and written with StreamWriter's
                // default UTF-8 encoding.
                using (StreamReader readStreamNemaTemplatesPar = new StreamReader(strParFilePath, System.Text.Encoding.Default))
                {
                    using (StreamWriter sw = new StreamWriter(strFilePath))
                    {
                        string templateLine = "";
                        while (!readStreamNemaTemplatesPar.EndOfStream)
                        {
                            bool bReplaced = false;
                            templateLine = readStreamNemaTemplatesPar.ReadLine();
                            // Only spaces are trimmed, and only for matching; when nothing
                            // matches, the untrimmed line is what gets copied.
                            string line = templateLine.Trim(new char[] { ' ' });
                            // The first key found anywhere in the line wins. For example, "
                            // ImageXSize:= 512;" gives index 4, so the line becomes "ImageXSize:=
                            // " plus param.nImageXSize plus ";". Any other text on a matched line
                            // is dropped.
                            int index = Array.FindIndex(Dssl_Setting_String, 0, str => line.Contains(str));
                            if (index != -1)
                            {
                                bReplaced = true;
                                sw.Write(Dssl_Setting_String[index]);
                                // The cast relies on the enum and array orders matching;
                                // reordering one without the other writes the wrong field under a
                                // key.
                                switch ((Dssl_Setting)index)
                                {
                                    case Dssl_Setting.Dssl_HalfLifePeriod:
                                        // Always with a point, whatever the culture. For example,
                                        // 21672 becomes "21672.00".
                                        sw.Write(String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F2}", param.fHalfLifePeriod));
                                        break;
                                    case Dssl_Setting.Dssl_ImgTimeFilePath:
                                        sw.Write(param.strImgTimeFilePath);
                                        break;
                                    case Dssl_Setting.Dssl_RawFrameDataPath:
                                        sw.Write(param.strRawFrameDataPath);
                                        break;
                                    case Dssl_Setting.Dssl_RawFrameDataOffset:
                                        sw.Write(param.nRawFrameDataOffset);
                                        break;
                                    case Dssl_Setting.Dssl_ImageXSize:
                                        sw.Write(param.nImageXSize);
                                        break;
                                    case Dssl_Setting.Dssl_ImageYSize:
                                        sw.Write(param.nImageYSize);
                                        break;
                                    case Dssl_Setting.Dssl_ImageFrames:
                                        sw.Write(param.nImageFrames);
                                        break;
                                }
                                // Replaced lines end with a bare \n, while copied lines use
                                // WriteLine's platform newline.
                                sw.Write(";\n");
                            }
                            if (!bReplaced)
                            {
                                sw.WriteLine(templateLine);
                            }
                        }
                        sw.Flush();

                        // 关闭流
                        sw.Close();
                        readStreamNemaTemplatesPar.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from opening, reading or writing lands here; the output file may
                // already exist, partly written, when false is returned.
                _ = MessageBox.Show(string.Format("探头屏蔽参数文件读写异常，{0:S}", ex.Message));
                return false;
            }
            return true;
        }
    }
}
