/*
 * Numbers DataGrid rows for display: a DataGridRow becomes its 1-based position and any other
 * value becomes -1. Conversion is one-way, and XAML shares a single lazily created instance.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;
using System.Windows.Controls;

namespace EasyLink.Program.UI.Straightness
{
    public class RowToIndexConverter : MarkupExtension, IValueConverter
    {

        private static RowToIndexConverter converter;
        
        public RowToIndexConverter()
        {
        }
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DataGridRow row = value as DataGridRow;

            if (row != null)
                return row.GetIndex() + 1;

            return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (converter == null) converter = new RowToIndexConverter();
            return converter;
        }
    }
}
