/*
 * Provides a titled text input that wraps the inner TbxInput box, exposes its look through
 * dependency properties and limits which characters can be typed or pasted according to
 * InputFilter. Typed text goes through OnPreviewTextInput and pasted text through OnPasting, both
 * judged by IsValidInput. Focusing the control moves focus into TbxInput and switches the IME for
 * the current filter. Each text change shows TbTitle only while the box is empty and is re-raised
 * as the bubbling CTextChanged event, while CText is copied from the box only when Enter is
 * pressed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace AccompanyPC.UserControls
{
    /// <summary>
    /// CustomTextBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CustomTextBox : UserControl
    {
        #region 의존 속성
        // 사용자 정의 의존 속성 구현
        
        // 타이틀 의존 속성
        public static readonly DependencyProperty CTitleProperty =
            DependencyProperty.Register("CTitle", typeof(string), typeof(CustomTextBox));
        
        // 안내 문구 의존 속성
        public static readonly DependencyProperty CPlaceholderProperty =
            DependencyProperty.Register("CPlaceholder", typeof(string), typeof(CustomTextBox));
        
        // 텍스트 내용 의존 속성
        public static readonly DependencyProperty CTextProperty =
            DependencyProperty.Register("CText", typeof(string), typeof(CustomTextBox));
        
        // 컨트롤 높이 의존 속성
        public static readonly DependencyProperty CHeightProperty =
            DependencyProperty.Register("CHeight", typeof(int), typeof(CustomTextBox));
        
        // 글꼴 크기 의존 속성
        public static readonly DependencyProperty CFontSizeProperty =
            DependencyProperty.Register("CFontSize", typeof(double), typeof(CustomTextBox), 
                new PropertyMetadata(16.0));
        
        // 테두리 두께 의존 속성
        public static readonly DependencyProperty CBorderThicknessProperty =
            DependencyProperty.Register("CBorderThickness", typeof(int), typeof(CustomTextBox));
        
        // EnterKeyPressed 라우티드 이벤트 정의
        public static readonly RoutedEvent EnterKeyPressedEvent =
            EventManager.RegisterRoutedEvent("EnterKeyPressed", RoutingStrategy.Bubble, 
                typeof(RoutedEventHandler), typeof(CustomTextBox));
        
        // 입력 필터 타입 의존 속성
        public static readonly DependencyProperty InputFilterProperty =
            DependencyProperty.Register("InputFilter", typeof(InputFilterType), typeof(CustomTextBox), 
                new PropertyMetadata(InputFilterType.All));
        
        // 읽기 전용 의존 속성
        public static readonly DependencyProperty CIsReadOnlyProperty =
            DependencyProperty.Register("CIsReadOnly", typeof(bool), typeof(CustomTextBox));
        
        // 타이틀 표시 의존 속성
        public static readonly DependencyProperty CTitleVisibilityProperty =
            DependencyProperty.Register("CTitleVisibility", typeof(Visibility), typeof(CustomTextBox));
        
        // 텍스트 변경 라우티드 이벤트 정의
        public static readonly RoutedEvent CTextChangedEvent =
            EventManager.RegisterRoutedEvent("CTextChanged", RoutingStrategy.Bubble, 
                typeof(TextChangedEventHandler), typeof(CustomTextBox));

        // 이벤트 핸들러를 위한 표준 .NET 이벤트 정의
        public event RoutedEventHandler EnterKeyPressed
        {
            // Wrapping the routed event in a CLR event lets XAML and code attach handlers with +=
            // while the event still bubbles to ancestors.
            add => AddHandler(EnterKeyPressedEvent, value);
            remove => RemoveHandler(EnterKeyPressedEvent, value);
        }

        public event TextChangedEventHandler CTextChanged
        {
            add => AddHandler(CTextChangedEvent, value);
            remove => RemoveHandler(CTextChangedEvent, value);
        }

        // 속성 접근자
        public string CTitle
        {
            // WPF bindings and styles call SetValue directly and skip these wrappers, so logic
            // placed in a setter would not run for bound values.
            set { SetValue(CTitleProperty, value); }
            get { return (string)GetValue(CTitleProperty); }
        }

        public Visibility CTitleVisibility
        {
            set { SetValue(CTitleVisibilityProperty, value); }
            get { return (Visibility)GetValue(CTitleVisibilityProperty); }
        }

        public string CPlaceholder
        {
            set { SetValue(CPlaceholderProperty, value); }
            get { return (string)GetValue(CPlaceholderProperty); }
        }

        public bool CIsReadOnly
        {
            set { SetValue(CIsReadOnlyProperty, value); }
            get { return (bool)GetValue(CIsReadOnlyProperty); }
        }

        public string CText
        {
            set { SetValue(CTextProperty, value); }
            get { return (string)GetValue(CTextProperty); }
        }

        public int CHeight
        {
            set { SetValue(CHeightProperty, value); }
            get { return (int)GetValue(CHeightProperty); }
        }

        public double CFontSize
        {
            set { SetValue(CFontSizeProperty, value); }
            get { return (double)GetValue(CFontSizeProperty); }
        }

        public int CBorderThickness
        {
            set { SetValue(CBorderThicknessProperty, value); }
            get { return (int)GetValue(CBorderThicknessProperty); }
        }

        public InputFilterType InputFilter
        {
            set { SetValue(InputFilterProperty, value); }
            get { return (InputFilterType)GetValue(InputFilterProperty); }
        }

        // 입력 글자 가로 정렬
        public TextAlignment CTextAlignment
        {
            // Unlike the other settings this is not a dependency property; it reads and writes
            // TbxInput directly, so it cannot be a binding target.
            set { TbxInput.TextAlignment = value; }
            get { return TbxInput.TextAlignment; }
        }

        // 스타일 리소스 키 (CustomTextBlock 과 같은 이름으로 받아 둔다)
        public string StyleResourceKey { get; set; }
        #endregion

        public CustomTextBox()
        {
            // InitializeComponent must run first because the lines below reach TbxInput; CFontSize
            // here repeats the 16.0 default from its metadata.
            InitializeComponent();
            CPlaceholder = "";
            CText = "";
            CFontSize = 16.0;
            CBorderThickness = 1;
            CTitleVisibility = Visibility.Visible;
            CHeight = 35;
            
            // 이벤트 핸들러 등록
            this.GotFocus += CustomTextBox_GotFocus;
            // PreviewTextInput runs before the text is inserted, which is what lets
            // OnPreviewTextInput cancel a character.
            TbxInput.PreviewTextInput += OnPreviewTextInput;
            // Pasting does not raise PreviewTextInput, so clipboard text needs its own hook.
            DataObject.AddPastingHandler(TbxInput, OnPasting);
            TbxInput.TextChanged += TbxInput_OnTextChanged;
            TbxInput.KeyDown += TbxInput_OnKeyDown;
        }

        /// <summary>
        /// Runs on every focus, so a changed InputFilter gets its IME setting the next time the
        /// control is focused; six filters turn the IME off, and All or any other value turns it
        /// on.
        /// </summary>
        private void CustomTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // 포커스 처리
            TbxInput.Focus();
            
            // 입력 메서드 설정 (한글 등 IME 허용 여부)
            // InputMethodState.Off명시 하지 않으면 default가 활성화이므로 의도치 않은 문제(비밀번호 등) 발생할 수 있음
            if (InputFilter == InputFilterType.DigitsOnly ||
                InputFilter == InputFilterType.Decimal ||
                InputFilter == InputFilterType.Email ||
                InputFilter == InputFilterType.NoKorean ||
                InputFilter == InputFilterType.Alphanumeric ||
                InputFilter == InputFilterType.Letters)
            {
                // 한글 등 입력 메서드 비활성화
                InputMethod.SetIsInputMethodEnabled(TbxInput, false);
                // Asking for the IME off in alphanumeric conversion keeps keystrokes as Latin
                // characters, so the filter sees plain letters and digits.
                InputMethod.SetPreferredImeState(TbxInput, InputMethodState.Off);
                InputMethod.SetPreferredImeConversionMode(TbxInput, ImeConversionModeValues.Alphanumeric);
            }
            else
            {
                // 한글 등 입력 메서드 활성화
                InputMethod.SetIsInputMethodEnabled(TbxInput, true);
                InputMethod.SetPreferredImeState(TbxInput, InputMethodState.On);
                InputMethod.SetPreferredImeConversionMode(TbxInput, ImeConversionModeValues.Native);
            }
        }

        private void TbxInput_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter 키 누르면 EnterKeyPressedEvent 발생
            if (e.Key == Key.Enter)
            {
                // CText is refreshed from the box only here and in the constructor, so code
                // reading CText sees typed text only after Enter, and EnterKeyPressed handlers
                // already get the new value.
                CText = TbxInput.Text;
                RaiseEvent(new RoutedEventArgs(EnterKeyPressedEvent));
            }
        }

        /// <summary>
        /// Example: typing 'a' into an empty box collapses TbTitle and deleting it shows the title
        /// again. The re-raised event uses this control as Source, so outside handlers see the
        /// CustomTextBox rather than the inner TextBox, with UndoAction passed through.
        /// </summary>
        private void TbxInput_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // 텍스트 변경 시 타이틀 표시 제어 (텍스트가 비어있으면 타이틀 표시)
            TbTitle.Visibility = sender is TextBox textBox && string.IsNullOrEmpty(textBox.Text) ?
                Visibility.Visible : Visibility.Collapsed;
            
            // CTextChanged 이벤트 발생
            RaiseEvent(new TextChangedEventArgs(CTextChangedEvent, e.UndoAction)
            {
                RoutedEvent = CTextChangedEvent,
                Source = this
            });
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 입력 필터링 처리
            if (!IsValidInput(e.Text))
            {
                // Marking the composition handled stops TbxInput from inserting it, so a rejected
                // character never appears.
                e.Handled = true; // 이벤트 처리 완료 표시 (유효하지 않은 입력 무시)
            }
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // 붙여넣기도 입력처럼 한 글자씩 필터링 처리 (유효하지 않은 글자는 빠진다)
            string text = e.DataObject.GetData(DataFormats.UnicodeText) as string ?? "";
            // Each character is tested alone and the survivors replace the paste data; with
            // DigitsOnly, pasting '12-34a' inserts '1234', and clipboard data without Unicode text
            // becomes an empty paste.
            e.DataObject = new DataObject(DataFormats.UnicodeText, new string(text.Where(ch => IsValidInput(ch.ToString())).ToArray()));
        }

        private bool IsValidInput(string input)
        {
            // InputFilter is read on every call, so a change affects the next keystroke. The
            // patterns check only which characters appear, not their layout, so Decimal accepts
            // '1.2.3' one character at a time.
            switch (InputFilter)
            {
                case InputFilterType.All:
                    return true; // 모든 문자 허용
                case InputFilterType.DigitsOnly:
                    // The anchored patterns need at least one matching character, so an empty
                    // string is rejected by them.
                    return Regex.IsMatch(input, @"^[0-9]+$"); // 숫자만 허용
                case InputFilterType.Decimal:
                    return Regex.IsMatch(input, @"^[0-9.]+$"); // 숫자와 소수점만 허용
                case InputFilterType.Letters:
                    return Regex.IsMatch(input, @"^[a-zA-Z]+$");
                case InputFilterType.Alphanumeric:
                    return Regex.IsMatch(input, @"^[a-zA-Z0-9]+$"); // 영문자와 숫자만 허용
                case InputFilterType.Email:
                    return Regex.IsMatch(input, @"^[a-zA-Z0-9\-\._@]+$"); // 이메일 형식에 맞는 문자만 허용
                case InputFilterType.NoKorean:
                    // Unanchored and negated: input is rejected if any Hangul jamo or syllable
                    // appears anywhere in it, while empty input passes.
                    return !Regex.IsMatch(input, @"[ㄱ-ㅎㅏ-ㅣ가-힣]"); // 한글 제외
                // An InputFilterType value not listed here blocks all typed and pasted characters.
                default:
                    return false;
            }
        }
    }

}
