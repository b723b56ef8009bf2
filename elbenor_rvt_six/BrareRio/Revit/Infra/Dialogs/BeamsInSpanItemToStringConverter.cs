/*
 * Shows a BeamInSpanItem in WPF bindings by its Name. Null or any other value type becomes an
 * empty string, and ConvertBack returns the incoming value unchanged.
 */
using System;
using System.Windows.Data;

namespace BrareRio.Revit.Infra.Dialogs
{
   public class BeamsInSpanItemToStringConverter : IValueConverter

   {
      public object Convert( object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         var myType = value as BeamInSpanItem;
         if ( (null == value) || (null == myType))
         {
            return string.Empty;
         }
         return myType.Name;
      }
      public object ConvertBack( object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         return value;
      }
   }
}
