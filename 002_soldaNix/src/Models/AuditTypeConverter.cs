using System;
using System.Globalization;
using System.Windows.Data;
using soldaNix.Classes;

namespace soldaNix.Models
{
    /// <summary>
    /// Shows an audit record's number in words, as the CSV export writes it. The parameter names
    /// the column: Operation, Entity or Record.
    /// </summary>
    public class AuditTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not int number)
                return Localisation.GetResourceString("InvalidValue");
            return parameter as string switch
            {
                "Operation" => GlobalConverters.GetOperationTypeStr(number),
                "Entity" => GlobalConverters.GetEntityTypeStr(number),
                _ => GlobalConverters.GetRecordTypeStr(number)
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
