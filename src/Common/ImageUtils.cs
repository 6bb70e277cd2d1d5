using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AccompanyPC.Common
{
    /// <summary>
    /// 주소(URL 또는 파일 경로)의 사진을 ImageBrush 에 싣는다. 빈 주소나 읽을 수 없는 사진은 브러시를 비워 둔다.
    /// </summary>
    public static class ImageUtils
    {
        public static void SetImageBrush(ImageBrush brush, string url)
        {
            if (brush == null || string.IsNullOrEmpty(url)) return;
            try
            {
                brush.ImageSource = new BitmapImage(new Uri(url, UriKind.RelativeOrAbsolute));
            }
            catch (Exception)
            {
            }
        }
    }
}
