// Stand-in for the maker's project loader and its lidar solver; the inversion is not rebuilt. A
// project folder holds FluxProject.Settings (the settings below, XML) and Computed.txt, the
// solver's results: one record a line, comma separated, of time (yyyy-MM-dd HH:mm:ss), algorithm
// name (a FluxAlgrithm), resolution in metres, longitude, latitude, altitude, then the record's
// float values. LoadProject(true) stands for a recompute: it reads the results again and reports
// each record as computed.
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Globalization;
using System.IO;
using System.Linq;
using LidarWare.Tools;

namespace FluxDataLoader
{
    public class FluxProject
    {
        public const string SettingsFileName = "FluxProject.Settings";
        public const string ComputedFileName = "Computed.txt";

        /// <summary>
        /// The extinction method that a project with no saved settings takes.
        /// </summary>
        public static string DefaultExtMethodFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FluxUI", "DefaultExtMethod.xml");

        public FluxProject(string projectRoot)
        {
            ProjectRoot = projectRoot;
            DefaultAlgrithmParams = new AlgrithmParams();
            UseDefaultAlgrithmParams = true;
            LoadProject(false);
        }

        public string ProjectRoot { get; private set; }

        public string ComputeParameterFileName
        {
            get { return "ComputeParameter.cpf"; }
        }

        public AlgrithmParams DefaultAlgrithmParams { get; private set; }
        public AlgrithmParams PMComputingParameter { get; set; }
        public PMMethod ParticulateMatterMethod { get; set; }
        public ExtMethod ExtinctionCoefficientMethod { get; set; }
        public bool UseDefaultAlgrithmParams { get; set; }
        public double FluxSideAngle { get; set; }
        public DateTime DataBeginTime { get; private set; }
        public DateTime DataEndTime { get; private set; }

        /// <summary>
        /// The computed records in time order.
        /// </summary>
        public List<CaculatedData> CaculatedDatas { get; private set; }

        public event EventHandler ComputeBegin;
        public event EventHandler RawDataComputing;
        public event EventHandler ComputeEnd;

        public void SaveFluxSideAngle()
        {
            SaveSettings();
        }

        /// <summary>
        /// Saves the methods and writes the parameters in use to the project's parameter file.
        /// </summary>
        public void SavePMTAlgrithmParams()
        {
            SaveSettings();
            Serializer.ToXMLFile<AlgrithmParams>(UseDefaultAlgrithmParams ? DefaultAlgrithmParams : PMComputingParameter, Path.Combine(ProjectRoot, ComputeParameterFileName));
        }

        private void SaveSettings()
        {
            FluxProjectSettings settings = new FluxProjectSettings()
            {
                FluxSideAngle = FluxSideAngle,
                ExtinctionCoefficientMethod = ExtinctionCoefficientMethod,
                ParticulateMatterMethod = ParticulateMatterMethod,
                UseDefaultAlgrithmParams = UseDefaultAlgrithmParams
            };
            Serializer.ToXMLFile<FluxProjectSettings>(settings, Path.Combine(ProjectRoot, SettingsFileName));
        }

        public void LoadProject(bool recompute)
        {
            string settingsFile = Path.Combine(ProjectRoot, SettingsFileName);
            if (File.Exists(settingsFile))
            {
                FluxProjectSettings settings = Serializer.FromXMLFile<FluxProjectSettings>(settingsFile);
                FluxSideAngle = settings.FluxSideAngle;
                ExtinctionCoefficientMethod = settings.ExtinctionCoefficientMethod;
                ParticulateMatterMethod = settings.ParticulateMatterMethod;
                UseDefaultAlgrithmParams = settings.UseDefaultAlgrithmParams;
            }
            else if (File.Exists(DefaultExtMethodFile))
                ExtinctionCoefficientMethod = Serializer.FromXMLFile<ExtMethod>(DefaultExtMethodFile);

            string cpfFile = Path.Combine(ProjectRoot, ComputeParameterFileName);
            if (!UseDefaultAlgrithmParams && File.Exists(cpfFile))
                PMComputingParameter = Serializer.FromXMLFile<AlgrithmParams>(cpfFile);

            if (recompute && ComputeBegin != null) ComputeBegin(this, EventArgs.Empty);
            List<CaculatedData> datas = new List<CaculatedData>();
            foreach (string line in File.ReadAllLines(Path.Combine(ProjectRoot, ComputedFileName)))
            {
                if (line.Trim().Length == 0) continue;
                datas.Add(CaculatedData.Parse(line));
                if (recompute && RawDataComputing != null) RawDataComputing(this, EventArgs.Empty);
            }
            datas = datas.OrderBy(d => d.AcquiredTime).ToList();
            if (datas.Count > 0)
            {
                DataBeginTime = datas.First().AcquiredTime;
                DataEndTime = datas.Last().AcquiredTime;
            }
            CaculatedDatas = datas;
            if (recompute && ComputeEnd != null) ComputeEnd(this, EventArgs.Empty);
        }
    }

    public class FluxProjectSettings
    {
        public FluxProjectSettings()
        {
            UseDefaultAlgrithmParams = true;
        }

        public double FluxSideAngle { get; set; }
        public ExtMethod ExtinctionCoefficientMethod { get; set; }
        public PMMethod ParticulateMatterMethod { get; set; }
        public bool UseDefaultAlgrithmParams { get; set; }
    }

    /// <summary>
    /// One computed record; Data holds its values as little-endian float32.
    /// </summary>
    public class CaculatedData
    {
        public FluxAlgrithm Algrithm { get; set; }
        public DateTime AcquiredTime { get; set; }
        public Binary Data { get; set; }
        public float Resolution { get; set; }
        public float Longitude { get; set; }
        public float Latitude { get; set; }
        public float Altitude { get; set; }

        public static CaculatedData Parse(string line)
        {
            string[] fields = line.Split(',');
            float[] values = fields.Skip(6).Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray();
            byte[] bytes = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return new CaculatedData()
            {
                AcquiredTime = DateTime.ParseExact(fields[0].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                Algrithm = (FluxAlgrithm)Enum.Parse(typeof(FluxAlgrithm), fields[1].Trim()),
                Resolution = float.Parse(fields[2], CultureInfo.InvariantCulture),
                Longitude = float.Parse(fields[3], CultureInfo.InvariantCulture),
                Latitude = float.Parse(fields[4], CultureInfo.InvariantCulture),
                Altitude = float.Parse(fields[5], CultureInfo.InvariantCulture),
                Data = new Binary(bytes)
            };
        }
    }
}
