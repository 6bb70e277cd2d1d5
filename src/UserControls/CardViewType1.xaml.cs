/*
 * Code-behind for a WPF card control that exposes a title, body text, a Material icon kind and
 * four colors as dependency properties so XAML can bind or style them. Each CLR property is only a
 * wrapper over its registered dependency property, and the constructor loads the markup and then
 * assigns default title and contents text.
 */
using System.Windows;
using MahApps.Metro.IconPacks;

namespace AccompanyPC.UserControls
{
    public partial class CardViewType1
    {
        /// <summary>
        /// No PropertyMetadata is given, so the default value is the type's default: null for the
        /// two string properties.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title),
            typeof(string), typeof(CardViewType1));

        public static readonly DependencyProperty ContentsProperty = DependencyProperty.Register(nameof(Contents),
            typeof(string), typeof(CardViewType1));

        /// <summary>
        /// With no metadata the icon defaults to the enum value 0 until a consumer sets it.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            nameof(Icon), typeof(PackIconMaterialKind), typeof(CardViewType1));

        /// <summary>
        /// Color is a struct, so unset color properties hold default(Color), with every channel
        /// zero, which draws as fully transparent.
        /// </summary>
        public static readonly DependencyProperty Background1Property = DependencyProperty.Register(
            nameof(Background1),
            typeof(System.Windows.Media.Color), typeof(CardViewType1));

        public static readonly DependencyProperty Background2Property = DependencyProperty.Register(
            nameof(Background2),
            typeof(System.Windows.Media.Color), typeof(CardViewType1));

        public static readonly DependencyProperty EllipseBackground1Property = DependencyProperty.Register(
            nameof(EllipseBackground1),
            typeof(System.Windows.Media.Color), typeof(CardViewType1));

        public static readonly DependencyProperty EllipseBackground2Property = DependencyProperty.Register(
            nameof(EllipseBackground2),
            typeof(System.Windows.Media.Color), typeof(CardViewType1));

        public CardViewType1()
        {
            InitializeComponent();

            // These are local values set after InitializeComponent, so they replace any Title or
            // Contents set in the control's own markup. Attributes written by a consumer in parent
            // XAML are applied after construction and replace them in turn.
            Title = "두루누리 사회보험 신고";
            Contents = "새로운 직원이 입사하였을 때";
        }

        public string Title
        {
            // WPF bindings and XAML call GetValue and SetValue directly, so logic added to these
            // accessors would not run for them.
            get => (string) GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Contents
        {
            get => (string) GetValue(ContentsProperty);
            set => SetValue(ContentsProperty, value);
        }

        public PackIconMaterialKind Icon
        {
            get => (PackIconMaterialKind) GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public System.Windows.Media.Color Background1
        {
            get => (System.Windows.Media.Color) GetValue(Background1Property);
            set => SetValue(Background1Property, value);
        }

        public System.Windows.Media.Color Background2
        {
            get => (System.Windows.Media.Color) GetValue(Background2Property);
            set => SetValue(Background2Property, value);
        }

        public System.Windows.Media.Color EllipseBackground1
        {
            get => (System.Windows.Media.Color) GetValue(EllipseBackground1Property);
            set => SetValue(EllipseBackground1Property, value);
        }

        public System.Windows.Media.Color EllipseBackground2
        {
            get => (System.Windows.Media.Color) GetValue(EllipseBackground2Property);
            set => SetValue(EllipseBackground2Property, value);
        }
    }
}
