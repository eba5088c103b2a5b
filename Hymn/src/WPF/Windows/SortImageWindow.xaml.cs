/*
 * Picks a photo from a chosen folder, crops a fixed design rectangle out of it scaled to the
 * photo's size, and saves the crop as 已整理.jpg in that folder. btnOpen_Click sets ImagePath and
 * calls checkDirectory, which chooses the photo and shows it in origImage. btnImgSort_Click needs
 * the _originalImagePath set by that step and runs sortImage, whose scale factors come from
 * origImage's displayed size. The crop copies raw 24bpp rows between locked bitmaps, then redraws
 * the result and saves it as JPEG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using Hymn.WPF.Common;
using Hymn.Services;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Hymn.WPF.Windows
{
    /// <summary>
    /// SortImageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SortImageWindow : Window
    {
        public string ImagePath { get; set; }
        private string _originalImageName;
        private string _originalImagePath;
        private string _sortedImagePath;
        private double RefImageWidth = 0.0;   //原始图片压缩后的宽度
        private double RefImageHeight = 0.0;  //原始图片压缩后的高度
        public SortImageWindow()
        {
            InitializeComponent();
        }
        public SortImageWindow(string path):this()
        {
            this.ImagePath = path;
        }

        /// <summary>
        /// Returns 0 when ImagePath is not a folder, -1 when it holds no usable file, and 1 after
        /// loading the photo; btnOpen_Click turns the first two into messages.
        /// </summary>
        private int checkDirectory()
        {
            // A folder without a photo leaves none to crop, not an earlier folder's.
            _originalImagePath = null;
            if (!Directory.Exists(ImagePath))
                return 0;

            DirectoryInfo folder = new DirectoryInfo(ImagePath);//路径

            FileInfo candidate = null;
            var files = folder.GetFiles();
            // Skips three fixed names, one of them the output written by btnImgSort_Click, and
            // keeps the last other file in GetFiles order, whatever its type.
            for (int i = 0; i < files.Length; i++)
            {
                switch (files[i].Name)
                {
                    case "赛后检身退场图.jpg":
                    case "赛前检身验场图.jpg":
                    case "已整理.jpg":
                        break;
                    default:
                        candidate = files[i];
                        break;
                }
            }

            if (candidate != null)
            {
                _originalImageName = candidate.Name;
                _originalImagePath = Common.Combine(ImagePath, candidate.Name);
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(_originalImagePath, UriKind.Absolute);
                bi.CacheOption = BitmapCacheOption.None;
                bi.EndInit();
                origImage.Source = bi;

                // Hides the previous result and clears the crop details left by an earlier run.
                sortedImage.Visibility = Visibility.Hidden;
                tbInfo1.Text = "";
                tbInfo2.Text = "";
            }
            else
                return -1;

            return 1;
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = null;
                var fd = new System.Windows.Forms.FolderBrowserDialog();
                if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    path = fd.SelectedPath;

                // A cancelled dialog leaves ImagePath as it was, such as the path given to the
                // constructor, and that folder is still checked.
                if (path != null)
                    ImagePath = path;

                var ret = checkDirectory();
                if (ret == 0)
                    Msg.Show("目录不存在!");
                else if (ret == -1)
                    Msg.Show("未找到需要整理的图片!");
            }
            catch (Exception ex)
            {
                Log.Write($"Funciton btnOpen_Click Exception:{ex}");
                // Clearing the path makes btnImgSort_Click refuse to crop after a failed load.
                _originalImagePath = null;
                Msg.Show($"图片无法打开: {ex.Message}");
            }
        }

        private void btnImgSort_Click(object sender, RoutedEventArgs e)
        {
            if (_originalImagePath == null)
            {
                Msg.Show("未找到需要整理的图片!");
                return;
            }
            _sortedImagePath = Common.Combine(ImagePath, "已整理.jpg");
            // sortImage returns false only when it rejects the aspect ratio, and the window then
            // stays open.
            if (!sortImage(_originalImagePath, _sortedImagePath))
                return;

            this.DialogResult = true;
        }

        #region sortImage
        /// <summary>
        /// Returns false without writing anything when the photo's scale against origImage is
        /// nearly the same on both axes. Otherwise it writes the crop to saveFileName and returns
        /// true.
        /// </summary>
        private bool sortImage(string originalImagePath, string saveFileName)
        {
            Bitmap iBmp = new Bitmap(originalImagePath);
            //原始图片的相关参数
            //图像文件
            imgInf imageInfo = new imgInf(iBmp);

            var isLandscape = imageInfo.Width > imageInfo.Height;
            RefImageWidth = origImage.Width * 1.0;                      //参考图片会根据宽度进行缩放
            RefImageHeight = origImage.Height * 1.0;
            // Gives how many photo pixels one display unit of origImage covers on each axis; for
            // example, a 3000x2000 photo shown at 600x400 gives 5 and 5.
            double scaleWidth = imageInfo.Width * 1.0 / RefImageWidth;       //宽放大比例
            double scaleHeight = imageInfo.Height * 1.0 / RefImageHeight;    //高放大比例
            double similarityDegree = scaleWidth / scaleHeight;
            // The example above gives 5/5 = 1.0, which is inside the 0.9 to 1.1 band, so the photo
            // is rejected with a prompt to check it.
            if (0.9 < similarityDegree && similarityDegree < 1.1)
            {
                Msg.Show("图片长宽比过近，请确认图片是否需要整理!");
                iBmp.Dispose();
                return false;
            }

            // Sets the design rectangle in fixed units, with X/Y and width/height swapped between
            // landscape and portrait photos.
            int ToRectangleX = isLandscape ? 107 : 45;
            int ToRectangleY = isLandscape ? 45 : 107;
            int ToRectangleWidth = isLandscape ? 1181 : 900;
            int ToRectangleHeight = isLandscape ? 900 : 1181;

            // Y and height are scaled by scaleHeight here, while X and width are scaled by
            // scaleWidth below, so every part of the rectangle ends up in photo pixels.
            int[] selectRect = new int[] { ToRectangleX, (int)(ToRectangleY * scaleHeight), ToRectangleWidth, (int)(ToRectangleHeight * scaleHeight) };

            int startX = (int)(selectRect[0] * scaleWidth);
            int startY = selectRect[1];
            int cutWidth = (int)(selectRect[2] * scaleWidth);
            int cutHeight = selectRect[3];
            
            tbInfo1.Text = $"【选取框信息】    w:{selectRect[2]} h:{selectRect[3]}";
            tbInfo2.Text = $"【图片出处信息】  designWidth:{ToRectangleWidth} designHeight:{ToRectangleHeight}    scaleWidth:{scaleWidth} scaleHeight:{scaleHeight} startX:{startX} startY:{startY} cutWidth:{cutWidth} cutHeight:{cutHeight}    RefImageWidth:{RefImageWidth} RefImageHeight:{RefImageHeight}";

            //按规定裁剪后图像区域（只能以第一个像素位置为起点）
            Rectangle rect = new Rectangle(startX, startY, cutWidth, cutHeight);
            //压缩调整尺寸相关参数

            //原始长宽比
            double whr = imageInfo.Width * 1.0 / imageInfo.Height;
            //原始图像 行 与 宽占用字节数（3字节像素）     因为是24bpp
            int srcStride = Common.Stride(imageInfo.Width, 24);

            //         裁剪调整后图像 长宽比
            double whrNew = rect.Width * 1.0 / rect.Height;
            //新图像 行 与 宽占用字节数（3字节像素）     因为是24bpp
            System.Drawing.Size newSize = new System.Drawing.Size(rect.Width, (int)(rect.Width / whrNew));//调整图片大小
            // Because whrNew is rect.Width/rect.Height, newSize's height (rect.Width/whrNew)
            // equals rect.Height up to rounding, so the output keeps the crop's size.
            int nwStride = Common.Stride(newSize.Width, 24);

            //原始图像扫描
            BitmapData srcData = iBmp.LockBits(
                new Rectangle(0, 0, imageInfo.Width, imageInfo.Height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format24bppRgb);

            //构建裁剪区域图像
            Bitmap bmpTmp = new Bitmap(rect.Width, rect.Height, PixelFormat.Format24bppRgb);
            BitmapData tmpData = bmpTmp.LockBits(
                new Rectangle(0, 0, rect.Width, rect.Height),
                ImageLockMode.WriteOnly,
                PixelFormat.Format24bppRgb);

            //根据原始图片，通过像素指针迭代方式按矩形区域拷贝裁剪后图像为bitmap类型
            IntPtr ptr = srcData.Scan0;
            //统计像素 数量（与原始图像的3字节像素差别）
            int srcBytes = srcStride * imageInfo.Height;
            // Copies the whole locked source into managed memory, srcStride bytes per row, so the
            // crop can be read by index.
            byte[] bytes = new byte[srcBytes];
            Marshal.Copy(ptr, bytes, 0, srcBytes);

            //创建新图片
            int tmpBytes = nwStride * rect.Height;
            byte[] tmpbytes = new byte[tmpBytes];

            // Computes the byte offset of the crop's top-left pixel as 3 bytes per pixel along X
            // plus one stride per row along Y; for example, X 100 and Y 20 with a stride of 9000
            // give 300 + 180000.
            int srcOffset = rect.X * 3 + rect.Y * srcStride;  //计算 逻辑X轴 指针偏移量: 原图块X轴起始值*每个像素占用字节数 +原图块Y轴起始值*每行图像占用的字节数
            int tmpOffset = 0;
            int rowBytes = rect.Width * 3;                    //矩形逻辑X轴单行扫描字节数: 裁剪后图像宽*每个像素占用字节数，得到逻辑X轴单行扫描字节数（不包含行偏移字节数）
            // Each row copies only rect.Width*3 pixel bytes. Source rows advance by srcStride and
            // destination rows by nwStride, so the padding bytes at row ends stay zero.
            for (int y = 0; y < rect.Height; y++)
            {
                for (int x = 0; x < rowBytes; x++)
                    tmpbytes[tmpOffset + x] = bytes[srcOffset + y * srcStride + x];
                tmpOffset += nwStride;
            }

            IntPtr iptr = tmpData.Scan0;
            Marshal.Copy(tmpbytes, 0, iptr, nwStride * rect.Height);
            bmpTmp.UnlockBits(tmpData);
            iBmp.UnlockBits(srcData);

            //放大压缩后 图像
            Bitmap result = new Bitmap(newSize.Width, newSize.Height, PixelFormat.Format24bppRgb);
            Graphics gp = Graphics.FromImage(result);
            gp.DrawImage(bmpTmp, new Rectangle(0, 0, newSize.Width, newSize.Height));
            gp.Dispose();
            gp = null;
            bmpTmp.Dispose();
            bmpTmp = null;
            result.Save(saveFileName,System.Drawing.Imaging.ImageFormat.Jpeg);//保存整理后的图片，并关闭旧图片
            result.Dispose();
            // Whether the saved file exists decides between disposing the source bitmap and
            // showing a message; the method returns true either way.
            if(File.Exists(saveFileName))
                iBmp.Dispose();//关闭旧图片
            else
                Msg.Show("未完成整理，请与军师联系!", "提示");
            
            return true;
        }

        #endregion
    }
}
