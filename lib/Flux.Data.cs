/*
 * Plain records that the data views fill from the computed project data: flux and aerosol profiles
 * with their time, type and location, and wind profiles. WindSimpleDataHelper holds the only logic
 * here. It reads a record through ToFloatArray and splits the floats into wind bins, three at a
 * time.
 */
using System;
using System.Data.Linq;
using LidarWare.Tools;

namespace Flux.Data
{
    public class GeoLocation
    {
        /// <summary>
        /// GPSToMars builds a new instance from these values instead of changing one, and it
        /// carries Altitude through as given.
        /// </summary>
        public GeoLocation(float longitude, float latitude, float altitude)
        {
            Longitude = longitude;
            Latitude = latitude;
            Altitude = altitude;
        }

        public float Longitude { get; set; }
        public float Latitude { get; set; }
        public float Altitude { get; set; }
    }

    /// <summary>
    /// One computed flux profile, a value per height bin.
    /// </summary>
    public class FluxInoutData
    {
        public DateTime AcquiredTime { get; set; }
        public int DataType { get; set; }
        public float SpaceResolution { get; set; }
        public float[] Value { get; set; }
        public GeoLocation Location { get; set; }
    }

    /// <summary>
    /// One computed aerosol profile, kept as the solver delivered it.
    /// </summary>
    public class AerosolData
    {
        public DateTime AcquiredAt { get; set; }
        public int DataType { get; set; }
        /// <summary>
        /// These are raw bytes, which ToFloatArray reads as float32 values.
        /// </summary>
        public Binary Data { get; set; }
        public float Resolution { get; set; }
        public GeoLocation Location { get; set; }
    }
}

namespace Flux.DAU.Data
{
    public class WindSimpleData
    {
        public float Range { get; set; }
        public float WindDirection { get; set; }
        public float WindSpeed { get; set; }
    }

    public class WindSimpleDataTm : WindSimpleData
    {
        public DateTime AcquiredAt { get; set; }
    }

    public class WindProfileData
    {
        public DateTime AcquiredAt { get; set; }
        public WindSimpleData[] ProfileData { get; set; }
    }

    public static class WindSimpleDataHelper
    {
        /// <summary>
        /// A wind record's floats are triples of range, direction and speed, one per height bin.
        /// </summary>
        public static WindSimpleData[] ToWindData(Binary data)
        {
            // Floats left over after the last whole triple are dropped, so 7 floats give 2 bins
            // and the 7th is ignored. An empty record gives an empty array.
            float[] values = data.ToFloatArray();
            WindSimpleData[] winds = new WindSimpleData[values.Length / 3];
            for (int i = 0; i < winds.Length; i++)
                winds[i] = new WindSimpleData() { Range = values[3 * i], WindDirection = values[3 * i + 1], WindSpeed = values[3 * i + 2] };
            return winds;
        }
    }
}
