using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AccompanyPC.UserControls
{
    /// <summary>
    /// CustomTextBlock.xaml에 대한 상호 작용 논리 (읽기 전용 텍스트 표시)
    /// </summary>
    public partial class CustomTextBlock : UserControl
    {
        // 텍스트 내용 의존 속성
        public static readonly DependencyProperty CTextProperty =
            DependencyProperty.Register("CText", typeof(string), typeof(CustomTextBlock), new PropertyMetadata(""));

        // 텍스트 가로 정렬 의존 속성
        public static readonly DependencyProperty HorizontalCTextAlignmentProperty =
            DependencyProperty.Register("HorizontalCTextAlignment", typeof(HorizontalAlignment), typeof(CustomTextBlock),
                new PropertyMetadata(HorizontalAlignment.Left));

        // 적용할 스타일 리소스 키 의존 속성
        public static readonly DependencyProperty StyleResourceKeyProperty =
            DependencyProperty.Register("StyleResourceKey", typeof(string), typeof(CustomTextBlock),
                new PropertyMetadata(null, OnStyleResourceKeyChanged));

        // 클릭 가능 표시 의존 속성
        public static readonly DependencyProperty CanMouseDownProperty =
            DependencyProperty.Register("CanMouseDown", typeof(bool), typeof(CustomTextBlock),
                new PropertyMetadata(false, (d, e) => ((CustomTextBlock)d).Cursor = (bool)e.NewValue ? Cursors.Hand : null));

        public string CText
        {
            get { return (string)GetValue(CTextProperty); }
            set { SetValue(CTextProperty, value); }
        }

        public HorizontalAlignment HorizontalCTextAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalCTextAlignmentProperty); }
            set { SetValue(HorizontalCTextAlignmentProperty, value); }
        }

        public string StyleResourceKey
        {
            get { return (string)GetValue(StyleResourceKeyProperty); }
            set { SetValue(StyleResourceKeyProperty, value); }
        }

        public bool CanMouseDown
        {
            get { return (bool)GetValue(CanMouseDownProperty); }
            set { SetValue(CanMouseDownProperty, value); }
        }

        public CustomTextBlock()
        {
            InitializeComponent();
        }

        // 스타일이 따로 지정되지 않았으면 키에 해당하는 리소스 스타일을 적용
        private static void OnStyleResourceKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var block = (CustomTextBlock)d;
            if (block.ReadLocalValue(StyleProperty) == DependencyProperty.UnsetValue && e.NewValue is string key
                && block.TryFindResource(key) is Style style)
                block.Style = style;
        }
    }
}
