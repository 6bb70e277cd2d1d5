using System.Windows.Controls;

namespace AccompanyPC.Converters
{
    /// <summary>
    /// 내용 전체에 LayoutTransform(배율)을 적용하는 컨테이너
    /// </summary>
    public class LayoutTransformControl : ContentControl
    {
    }
}
