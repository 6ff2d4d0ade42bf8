/*
 * Maps a single data type to the Chinese name and unit the views show for it, each through one
 * switch on the exact value.
 */
using LidarWare.Tools;

namespace FluxUI.Common
{
    /// <summary>
    /// 数据类型的显示名称和单位
    /// </summary>
    public static class PMFluxDataTypeNameConverter
    {
        /// <summary>
        /// A combined selection matches no case, so PM10Flux | PM25Flux falls to the default and,
        /// because the enum is [Flags], comes out as "PM10Flux, PM25Flux".
        /// </summary>
        public static string GetAlgrithmStringName(FluxAlgrithm algrithm)
        {
            switch (algrithm)
            {
                case FluxAlgrithm.PM10Flux: return "PM10 通量";
                case FluxAlgrithm.PM25Flux: return "PM2.5 通量";
                case FluxAlgrithm.Beta532_Sum: return "532nm 回波信号和";
                case FluxAlgrithm.Beta1064_Sum: return "1064nm 回波信号和";
                case FluxAlgrithm.SR532: return "532nm 散射比";
                case FluxAlgrithm.Depolar532: return "532nm 退偏比";
                case FluxAlgrithm.Lr532: return "532nm 激光雷达比";
                case FluxAlgrithm.Lr355: return "355nm 激光雷达比";
                case FluxAlgrithm.ParticlConc: return "颗粒物浓度";
                case FluxAlgrithm.Beta532_Mol: return "532nm 分子后向散射系数";
                case FluxAlgrithm.Beta532_Part: return "532nm 颗粒物后向散射系数";
                case FluxAlgrithm.Ext1064: return "1064nm 消光系数";
                case FluxAlgrithm.Ext532: return "532nm 消光系数";
                case FluxAlgrithm.Ext354: return "354nm 消光系数";
                case FluxAlgrithm.Ext532_Part: return "532nm 颗粒物消光系数";
                case FluxAlgrithm.Ext355_Part: return "355nm 颗粒物消光系数";
                case FluxAlgrithm.Cloud: return "云层高度";
                case FluxAlgrithm.PBL: return "边界层高度";
                case FluxAlgrithm.WindSpeed: return "风速";
                // W1064, V532, A532 and the two flux rose types have no Chinese name and show
                // their enum names.
                default: return algrithm.ToString();
            }
        }

        public static string GetUnitByAlgrithm(FluxAlgrithm algrithm)
        {
            // Types that share a unit are grouped as fall-through cases, so a new type with an
            // existing unit needs only one more case label.
            switch (algrithm)
            {
                case FluxAlgrithm.PM10Flux:
                case FluxAlgrithm.PM25Flux: return "μg/(m²·s)";
                case FluxAlgrithm.Lr532:
                case FluxAlgrithm.Lr355: return "sr";
                case FluxAlgrithm.ParticlConc: return "μg/m³";
                case FluxAlgrithm.Beta532_Mol:
                case FluxAlgrithm.Beta532_Part: return "km⁻¹·sr⁻¹";
                case FluxAlgrithm.Ext1064:
                case FluxAlgrithm.Ext532:
                case FluxAlgrithm.Ext354:
                case FluxAlgrithm.Ext532_Part:
                case FluxAlgrithm.Ext355_Part: return "km⁻¹";
                case FluxAlgrithm.Cloud:
                case FluxAlgrithm.PBL: return "m";
                case FluxAlgrithm.WindSpeed: return "m/s";
                // Beta532_Sum, Beta1064_Sum, SR532, Depolar532, W1064, V532, A532, the flux rose
                // types and any combined value get an empty string here, never null.
                default: return "";
            }
        }
    }
}
