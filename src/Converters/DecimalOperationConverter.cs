using System;
using System.Data;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace AccompanyPC.Converters
{
    /// <summary>
    /// 바인딩 값(x)을 ConverterParameter 식에 넣어 계산한다. 예: ScaleX 0.8, 'x*36' → 28.8
    /// </summary>
    public class DecimalOperationConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Written in invariant culture so that DataTable.Compute reads '.' as the decimal
            // point, for example "0.8" and not "0,8".
            string x = System.Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            // Every 'x' in the parameter is replaced, so the expression may use no other x. A null
            // parameter throws.
            return System.Convert.ToDouble(new DataTable().Compute(parameter.ToString().Replace("x", x), null), CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returning itself lets XAML use the converter inline, without declaring a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
