/*
 * Chooses between exporting the whole time span or a custom period.
 */
namespace FluxUI.Common
{
    /// <summary>
    /// 导出的时间范围：全部时间，或自选的时间段
    /// </summary>
    public enum TimeFragementType
    {
        All,
        Custom,
    }
}
