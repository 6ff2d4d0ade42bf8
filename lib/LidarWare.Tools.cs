/*
 * Shared tools for the lidar data: the solver's data-type flags and method enums, XML persistence
 * for settings, and conversions between DateTime and plot-axis values. It also converts a computed
 * record's bytes to floats and shifts a location from WGS-84 to GCJ-02. The record helpers decode
 * bytes through ToFloatArray, and the dialogs and views save and load settings through Serializer.
 */
using System;
using System.Data.Linq;
using System.IO;
using System.Xml.Serialization;

namespace LidarWare.Tools
{
    /// <summary>
    /// Every data type the lidar solver produces, one bit each, so a selection of several types is
    /// their bitwise OR.
    /// </summary>
    [Flags]
    public enum FluxAlgrithm
    {
        /// <summary>
        /// DataView loads a record when (SelectedAlgrithms &amp; type) != 0. Selecting PM10Flux |
        /// Cloud is 0x00080001, which matches PM10 flux records and cloud records.
        /// </summary>
        PM10Flux = 0x00000001,
        PM25Flux = 0x00000002,
        Beta532_Sum = 0x00000004,
        Beta1064_Sum = 0x00000008,
        SR532 = 0x00000010,
        Depolar532 = 0x00000020,
        W1064 = 0x00000040,
        V532 = 0x00000080,
        Lr532 = 0x00000100,
        ParticlConc = 0x00000200,
        Beta532_Mol = 0x00000400,
        Beta532_Part = 0x00000800,
        Lr355 = 0x00001000,
        Ext1064 = 0x00002000,
        Ext532_Part = 0x00004000,
        Ext354 = 0x00008000,
        Ext355_Part = 0x00010000,
        Ext532 = 0x00020000,
        A532 = 0x00040000,
        Cloud = 0x00080000,
        PBL = 0x00100000,
        WindSpeed = 0x00200000,
        MarsFluxRoseDataTotal = 0x04000000,
        MarsFluxRoseDataDynamic = 0x08000000,
    }

    public enum ExtMethod
    {
        RamanAlgorithm,
        SlopeMethod,
    }

    public enum PMMethod
    {
        PM10,
        PM25,
    }

    /// <summary>
    /// The solver's compute parameters, kept in .cpf files.
    /// </summary>
    public class AlgrithmParams
    {
    }

    public static class Serializer
    {
        public static T FromXMLFile<T>(string fileName)
        {
            // XmlSerializer needs T to be public with a parameterless constructor, and Deserialize
            // throws InvalidOperationException on a file it cannot read as T.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamReader reader = new StreamReader(fileName))
                return (T)serializer.Deserialize(reader);
        }

        public static void ToXMLFile<T>(T obj, string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // StreamWriter(path) creates the file or overwrites an existing one, and the folder
            // must already exist, which is why SaveDefaultExtMethod creates it first.
            using (StreamWriter writer = new StreamWriter(fileName))
                serializer.Serialize(writer, obj);
        }
    }

    public static class Helper
    {
        /// <summary>
        /// A time on the plots' time axis is its ticks divided by 1e10, so one unit is 1000 seconds.
        /// </summary>
        public static double ToPlotValue(this DateTime dt)
        {
            // One plot unit is 1e10 ticks, or 1000 s, so a day of 8.64e11 ticks spans 86.4 units.
            return dt.Ticks / 1e10;
        }

        public static DateTime ToDateTime(double value)
        {
            // This is the inverse of ToPlotValue. The cast truncates, and a double near 6.3e7
            // resolves only about 7.5e-9 of a unit, so a round trip can land tens of ticks away.
            return new DateTime((long)(value * 1e10));
        }

        /// <summary>
        /// The bytes of a computed record as little-endian float32 values.
        /// </summary>
        public static float[] ToFloatArray(this Binary data)
        {
            byte[] bytes = data.ToArray();
            // Trailing bytes past a multiple of four are ignored, so 10 bytes give 2 floats.
            float[] values = new float[bytes.Length / 4];
            for (int i = 0; i < values.Length; i++)
                values[i] = BitConverter.ToSingle(bytes, i * 4);
            return values;
        }
    }

    /// <summary>
    /// WGS-84 to GCJ-02, the offset coordinates of Chinese online maps such as AMap. Points outside
    /// China are not offset.
    /// </summary>
    public static class GPSToMars
    {
        private const double A = 6378245.0;
        private const double EE = 0.00669342162296594323;

        public static Flux.Data.GeoLocation ToMars(Flux.Data.GeoLocation gps)
        {
            double lon = gps.Longitude, lat = gps.Latitude;
            // A point outside this box comes back as a new, unshifted copy.
            if (lon < 72.004 || lon > 137.8347 || lat < 0.8293 || lat > 55.8271)
                return new Flux.Data.GeoLocation(gps.Longitude, gps.Latitude, gps.Altitude);

            // The offsets are taken from 105°E, 35°N; for example, 116.4, 39.9 gives x = 11.4 and
            // y = 4.9.
            double x = lon - 105.0, y = lat - 35.0;
            double dLat = -100.0 + 2.0 * x + 3.0 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * Math.Sqrt(Math.Abs(x))
                + (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0
                + (20.0 * Math.Sin(y * Math.PI) + 40.0 * Math.Sin(y / 3.0 * Math.PI)) * 2.0 / 3.0
                + (160.0 * Math.Sin(y / 12.0 * Math.PI) + 320.0 * Math.Sin(y * Math.PI / 30.0)) * 2.0 / 3.0;
            double dLon = 300.0 + x + 2.0 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * Math.Sqrt(Math.Abs(x))
                + (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0
                + (20.0 * Math.Sin(x * Math.PI) + 40.0 * Math.Sin(x / 3.0 * Math.PI)) * 2.0 / 3.0
                + (150.0 * Math.Sin(x / 12.0 * Math.PI) + 300.0 * Math.Sin(x / 30.0 * Math.PI)) * 2.0 / 3.0;

            double radLat = lat / 180.0 * Math.PI;
            double magic = 1 - EE * Math.Sin(radLat) * Math.Sin(radLat);
            double sqrtMagic = Math.Sqrt(magic);
            // magic is 1 − EE·sin²(lat). The two divisors are A(1−EE)/magic^1.5·π/180 and
            // A/√magic·cos(lat)·π/180, the lengths of one degree along the meridian and along the
            // parallel, and they turn the two series into degrees.
            dLat = (dLat * 180.0) / ((A * (1 - EE)) / (magic * sqrtMagic) * Math.PI);
            dLon = (dLon * 180.0) / (A / sqrtMagic * Math.Cos(radLat) * Math.PI);
            return new Flux.Data.GeoLocation((float)(lon + dLon), (float)(lat + dLat), gps.Altitude);
        }
    }
}
