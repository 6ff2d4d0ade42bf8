/*
 * Tests library helpers: how the flux rose sums values into sectors, the coordinate offset that
 * moves a Beijing location but leaves a Paris one unchanged, how little-endian float records
 * decode into wind and flux-direction groups, the round trip from time to plot value, and whether
 * every data-type value is a single bit. ToBinary packs floats with BitConverter, so on a
 * little-endian host its bytes have the order the records use.
 */
using System;
using System.Data.Linq;
using System.Linq;
using Flux.Data;
using Flux.DAU.Data;
using Flux.DSP;
using FluxDataLoader;
using LidarWare.Tools;
using Xunit;

namespace FluxUI.Tests
{
    public class LibraryTests
    {
        private static Binary ToBinary(params float[] values)
        {
            return new Binary(values.SelectMany(v => BitConverter.GetBytes(v)).ToArray());
        }

        [Fact]
        public void FluxRoseSumsEachSectorAroundItsCentre()
        {
            FluxDirectionData[] data =
            {
                new FluxDirectionData { Direction = 359.5f, Value = 1 },
                new FluxDirectionData { Direction = 5, Value = 2 },
                new FluxDirectionData { Direction = 12, Value = 4 },
                new FluxDirectionData { Direction = 180, Value = 8 },
            };
            double[] direction = new double[16];
            double[] flux = Enumerable.Repeat(100.0, 16).ToArray();

            // With 16 sectors each is 22.5 degrees wide and centred on its direction, so sector 0
            // spans 348.75 to 11.25. 359.5 and 5 give 1 + 2 = 3 there, 12 falls in sector 1 for 4,
            // and 180 gives sector 8 its 8. The sum of 15 shows that the preset 100s are replaced,
            // not added to.
            FLXDSP.ComputeFluxRose(data, 16, direction, flux);

            Assert.Equal(22.5, direction[1]);
            Assert.Equal(3, flux[0]);
            Assert.Equal(4, flux[1]);
            Assert.Equal(8, flux[8]);
            Assert.Equal(15, flux.Sum());
        }

        [Fact]
        public void MarsOffsetAppliesInChinaOnly()
        {
            GeoLocation beijing = GPSToMars.ToMars(new GeoLocation(116.3912f, 39.9073f, 50));
            Assert.InRange(beijing.Longitude - 116.3912f, 0.0058, 0.0066);
            Assert.InRange(beijing.Latitude - 39.9073f, 0.0010, 0.0018);
            Assert.Equal(50, beijing.Altitude);

            GeoLocation paris = GPSToMars.ToMars(new GeoLocation(2.3522f, 48.8566f, 35));
            Assert.Equal(2.3522f, paris.Longitude);
            Assert.Equal(48.8566f, paris.Latitude);
        }

        [Fact]
        public void RecordsDecodeAsLittleEndianFloatGroups()
        {
            // The six floats decode as two wind groups of three (range, direction, speed) or three
            // flux pairs (direction, value). The NaN passes through as the second wind speed.
            Binary data = ToBinary(15, 270, 3.5f, 30, 90, float.NaN);

            // 15f is 0x41700000, so its least significant byte comes first.
            Assert.Equal(new byte[] { 0, 0, 0x70, 0x41 }, data.ToArray().Take(4).ToArray());
            Assert.Equal(6, data.ToFloatArray().Length);

            WindSimpleData[] wind = WindSimpleDataHelper.ToWindData(data);
            Assert.Equal(2, wind.Length);
            Assert.Equal(30, wind[1].Range);
            Assert.Equal(90, wind[1].WindDirection);
            Assert.True(float.IsNaN(wind[1].WindSpeed));

            FluxDirectionData[] flux = FluxDirectionDataHelper.ToFluxDirectionData(data);
            Assert.Equal(3, flux.Length);
            Assert.Equal(3.5f, flux[1].Direction);
            Assert.Equal(30, flux[1].Value);
            Assert.Equal(90, flux[2].Direction);
        }

        [Fact]
        public void PlotValueComesBackAsTheSameSecond()
        {
            DateTime time = new DateTime(2024, 5, 1, 10, 0, 0);

            // A plot value is Ticks / 1e10, so one unit is 1000 seconds. The loop checks that
            // whole seconds survive the round trip across an hour.
            Assert.Equal(time.Ticks / 1e10, time.ToPlotValue());
            for (int i = 0; i < 3600; i += 7)
                Assert.Equal(time.AddSeconds(i), Helper.ToDateTime(time.AddSeconds(i).ToPlotValue()));
        }

        [Fact]
        public void DataTypesAreSingleBits()
        {
            int[] values = Enum.GetValues(typeof(FluxAlgrithm)).Cast<int>().ToArray();

            // v & -v keeps only the lowest set bit, so this passes only for zero or a single bit,
            // which lets the types combine as a mask.
            Assert.All(values, v => Assert.Equal(v & -v, v));
            Assert.Equal(1, (int)FluxAlgrithm.PM10Flux);
            Assert.Equal(0x04000000, (int)FluxAlgrithm.MarsFluxRoseDataTotal);
        }
    }
}
