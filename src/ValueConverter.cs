/*
 * WPF binding converters that turn raw values into display text or symbols: an hour range from a
 * date, a wind-speed symbol chosen by speed band, a degree string, a compass label from an angle,
 * and conversions between DateTime and double. An event-args type carries a selected FluxAlgrithm.
 * The converters share no state; the symbol converters only read the Geometry or ImageSource
 * properties set on them before use. Converters meant for one-way bindings throw
 * NotSupportedException from ConvertBack.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Windows.Media;
namespace FluxUI.Common
{
    /// <summary>
    /// Event data whose only payload is the FluxAlgrithm value that was selected.
    /// </summary>
    public class SelectedAlgrithmsChangedEventArgs : EventArgs
    {
        public LidarWare.Tools.FluxAlgrithm SelectedValue { get; set; }
    }

    /// <summary>
    /// 将日期转换为小时
    /// </summary>
    public class DateTimeToHourStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = value;
            // Any value that is not a DateTime, such as a string or null, is passed through
            // unchanged as the result.
            if (value is DateTime?)
            {
                var time = (DateTime?)value;
                if (time != null && time.HasValue)
                {
                    // DateTime.MinValue serves as a marker for the whole time range instead of a
                    // single hour.
                    if (time == DateTime.MinValue)
                        result = string.Format("全部时间");
                    else
                        result = string.Format("{1}月{2}日 {3}点 - {4}点", time.Value.Year, time.Value.Month, time.Value.Day, time.Value.Hour, time.Value.Hour + 1);
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Picks one of fifteen geometries for a wind speed. The band widths grow from 1 to 10, and
    /// every speed of 60 or more shares Level60.
    /// </summary>
    public class WindSpeedToSymbolConverter : IValueConverter
    {
        public Geometry Level0 { get; set; }
        public Geometry Level1 { get; set; }
        public Geometry Level2 { get; set; }
        public Geometry Level4 { get; set; }
        public Geometry Level8 { get; set; }
        public Geometry Level12 { get; set; }
        public Geometry Level16 { get; set; }
        public Geometry Level20 { get; set; }
        public Geometry Level24 { get; set; }
        public Geometry Level28 { get; set; }
        public Geometry Level32 { get; set; }
        public Geometry Level36 { get; set; }
        public Geometry Level40 { get; set; }
        public Geometry Level50 { get; set; }
        public Geometry Level60 { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            else
            {
                // The value must be a boxed float, or the cast throws. Rounding to one decimal
                // picks the band, and each band starts at its lower bound, so exactly 1.0 shows
                // Level1.
                var speed = Math.Round((float)value, 1);
                Geometry result;
                // A NaN speed fails every comparison and so falls through to Level60. Negative
                // speeds take Level0.
                if (speed < 1)
                    result = Level0;
                else if (speed >= 1 && speed < 2)
                    result = Level1;
                else if (speed >= 2 && speed < 4)
                    result = Level2;
                else if (speed >= 4 && speed < 8)
                    result = Level4;
                else if (speed >= 8 && speed < 12)
                    result = Level8;
                else if (speed >= 12 && speed < 16)
                    result = Level12;
                else if (speed >= 16 && speed < 20)
                    result = Level16;
                else if (speed >= 20 && speed < 24)
                    result = Level20;
                else if (speed >= 24 && speed < 28)
                    result = Level24;
                else if (speed >= 28 && speed < 32)
                    result = Level28;
                else if (speed >= 32 && speed < 36)
                    result = Level32;
                else if (speed >= 36 && speed < 40)
                    result = Level36;
                else if (speed >= 40 && speed < 50)
                    result = Level40;
                else if (speed >= 50 && speed < 60)
                    result = Level50;
                else
                    result = Level60;
                return result;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps a wind speed to one of six images by band. Null input throws at the float cast, because
    /// there is no null check here, unlike WindSpeedToSymbolConverter.
    /// </summary>
    public class WindSpeedToSymbolImageConverter : System.Windows.Data.IValueConverter
    {
        public ImageSource Level0 { get; set; }
        public ImageSource Level1_2 { get; set; }
        public ImageSource Level3_4 { get; set; }
        public ImageSource Level5_6 { get; set; }
        public ImageSource Level7_8 { get; set; }
        public ImageSource Level8_12 { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ImageSource result = null;
            double speed = Math.Round((float)value, 1);
                // A NaN speed skips every band and returns null.
                if (!double.IsNaN(speed))
                {
                    // The bounds step by 0.1 and the speed has already been rounded to one
                    // decimal, so every non-NaN value lands in exactly one band. For example, 3.34
                    // rounds to 3.3 and gives Level1_2.
                    if (speed <= 0.2)
                        result = Level0;
                    else if (speed >= 0.3 && speed <= 3.3)
                        result = Level1_2;
                    else if (speed >= 3.4 && speed <= 7.9)
                        result = Level3_4;
                    else if (speed >= 8 && speed <= 13.8)
                        result = Level5_6;
                    else if (speed >= 13.9 && speed <= 20.7)
                        result = Level7_8;
                    else if (speed >= 20.8)
                        result = Level8_12;
                }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    /// <summary>
    /// 数值单位为度的数字转换为 xxxº
    /// </summary>
    public class DegreeNumberStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always formats with one decimal and the º sign, so 12.345 becomes "12.3º".
            return string.Format("{0:F1}º", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;
            // Everything from the first º onward is dropped. Text without the sign is parsed as it
            // stands.
            int pos = ((string)value).IndexOf('º');
            string stringValue = "";
            if (pos != -1)
                stringValue = ((string)value).Substring(0, pos);
            else
                stringValue = (string)value;
            // Only double and float targets are parsed. Any other target type, or text that fails
            // to parse under the current culture, yields null. For example, "45.0º" becomes 45.0.
            if (targetType == typeof(double))
            {
                double res = 0.0;
                if (double.TryParse(stringValue, out res))
                    result = res;
            }
            else if (targetType == typeof(float))
            {
                float res = 0.0f;
                if (float.TryParse(stringValue, out res))
                    result = res;
            }

            return result;
        }
    }

    /// <summary>
    /// dateTime转化为double
    /// </summary>
    public class DateTimeDoubleConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed DateTime, and ConvertBack needs a boxed double; otherwise
            // the unboxing cast throws.
            return LidarWare.Tools.Helper.ToPlotValue((DateTime)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return LidarWare.Tools.Helper.ToDateTime((double)value);
        }

        #endregion
    }

    public class AngleToDirectionString:IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// Only the sixteen exact compass points at 22.5° steps are named. Any other angle, such as
        /// 30 or 360, gives an empty string. The value must be a boxed double.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            double angle = (double)value;
            if (angle == 0)
                result = "N";
            else if (angle == 22.5)
                result = "NNE";
            else if (angle == 45)
                result = "NE";
            else if (angle == 67.5)
                result = "ENE";
            else if (angle == 90)
                result = "E";
            else if (angle == 112.5)
                result = "ESE";
            else if (angle == 135)
                result = "SE";
            else if (angle == 157.5)
                result = "SSE";
            else if (angle == 180)
                result = "S";
            else if (angle == 202.5)
                result = "SSW";
            else if (angle == 225)
                result = "SW";
            else if (angle == 247.5)
                result = "WSW";
            else if (angle == 270)
                result = "W";
            else if (angle == 292.5)
                result = "WNW";
            else if (angle == 315)
                result = "NW";
            else if (angle == 337.5)
                result = "NNW";
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }

    public class DoubleToDateTimeConvertor : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertEitherWay(value, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertEitherWay(value, targetType);
        }

        /// <summary>
        /// The runtime type of the value picks the direction, and targetType is ignored. A null
        /// value throws at GetType, and any type other than double or DateTime returns null.
        /// </summary>
        object ConvertEitherWay(object value, Type targetType)
        {
            if (value.GetType() == typeof(double))
            {
                // Each unit of the double stands for 1e10 ticks of 100 ns, so 1.0 becomes 1000
                // seconds after DateTime.MinValue.
                long ticks = (long)((double)value * 1e+10);
                // Clamping keeps the tick count inside the range the DateTime constructor accepts,
                // which would otherwise throw.
                if (ticks > DateTime.MaxValue.Ticks)
                    ticks = DateTime.MaxValue.Ticks;
                else if (ticks < DateTime.MinValue.Ticks)
                    ticks = DateTime.MinValue.Ticks;
                DateTime dt = new DateTime(ticks);
                return dt;
            }
            else if (value.GetType() == typeof(DateTime))
            {
                // The DateTime direction delegates to the same helper as DateTimeDoubleConverter
                // rather than reversing the 1e10 scaling above.
                return LidarWare.Tools.Helper.ToPlotValue((DateTime)value);
            }
            else
                return null;
        }
        #endregion
    }
}
