using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AccompanyPC.CustomComponents
{
    public enum CorneredType
    {
        None
    }

    /// <summary>
    /// 색, 두께, 오른쪽 여백을 속성 하나씩으로 주는 테두리
    /// </summary>
    public class CustomBorder : Border
    {
        public CorneredType CorneredType { get; set; }

        public double MarginRight
        {
            get { return Margin.Right; }
            // Only the right side changes; the other three sides of the margin are kept.
            set { Margin = new Thickness(Margin.Left, Margin.Top, value, Margin.Bottom); }
        }

        public Brush BorderColor
        {
            get { return BorderBrush; }
            set { BorderBrush = value; }
        }

        public double BorderThicknessValue
        {
            // Reads the left side only, while setting it applies one width to all four sides.
            get { return BorderThickness.Left; }
            set { BorderThickness = new Thickness(value); }
        }
    }
}
