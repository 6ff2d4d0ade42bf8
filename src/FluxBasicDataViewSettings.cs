namespace FluxUI.Common
{
    /// <summary>
    /// The height bands of the flux views, kept as FluxBasicDataView.Settings in the project
    /// folder: RangeLength bands from RangeMin to RangeMax metres.
    /// </summary>
    public class FluxBasicDataViewSettings
    {
        public int RangeMin { get; set; }
        public int RangeMax { get; set; }
        public int RangeLength { get; set; }
    }
}
