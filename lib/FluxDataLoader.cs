using System;
using System.Data.Linq;
using Flux.Data;
using LidarWare.Tools;

namespace FluxDataLoader
{
    /// <summary>
    /// A height band in metres, shown as "300m-600m".
    /// </summary>
    public class HeightRange
    {
        public HeightRange()
        {
        }

        public HeightRange(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public float Min { get; set; }
        public float Max { get; set; }

        public override string ToString()
        {
            return string.Format("{0}m-{1}m", Min, Max);
        }
    }

    public class FluxDirectionData
    {
        public float Direction { get; set; }
        public float Value { get; set; }
    }

    /// <summary>
    /// One computed flux rose profile, a direction and value per height bin.
    /// </summary>
    public class FluxData
    {
        public DateTime AcquiredTime { get; set; }
        public int DataType { get; set; }
        public float SpaceResolution { get; set; }
        public FluxDirectionData[] Data { get; set; }
        public GeoLocation Location { get; set; }
    }

    public static class FluxDirectionDataHelper
    {
        /// <summary>
        /// A flux rose record's floats are pairs of direction and value, one per height bin.
        /// </summary>
        public static FluxDirectionData[] ToFluxDirectionData(Binary data)
        {
            float[] values = data.ToFloatArray();
            FluxDirectionData[] datas = new FluxDirectionData[values.Length / 2];
            for (int i = 0; i < datas.Length; i++)
                datas[i] = new FluxDirectionData() { Direction = values[2 * i], Value = values[2 * i + 1] };
            return datas;
        }
    }
}

namespace Flux.DSP
{
    using FluxDataLoader;

    public static class FLXDSP
    {
        /// <summary>
        /// Sums the values into parts sectors of 360 / parts degrees centred on 0 (north), 360 /
        /// parts, and so on: with 16 parts, 350 degrees falls in the north sector and 12 in the
        /// 22.5 one. direction and flux, of length parts, get each sector's centre and sum.
        /// </summary>
        public static void ComputeFluxRose(FluxDirectionData[] data, int parts, double[] direction, double[] flux)
        {
            double width = 360.0 / parts;
            for (int i = 0; i < parts; i++)
            {
                direction[i] = i * width;
                flux[i] = 0;
            }
            foreach (FluxDirectionData d in data)
            {
                double angle = d.Direction % 360.0;
                if (angle < 0) angle += 360.0;
                flux[(int)Math.Floor((angle + width / 2) / width) % parts] += d.Value;
            }
        }
    }
}

namespace Common.Log
{
    public static class LogUtility
    {
        public static void Debug(string message)
        {
            System.Diagnostics.Trace.WriteLine(message, "Debug");
        }
    }
}
