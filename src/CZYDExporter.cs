/*
 * Subclasses CPLPExporter and only sets interface type 41 and the display names, overwriting
 * whatever the base constructor assigned.
 */
namespace ObvaLor
{
    /// <summary>
    /// 账益达：转换服务以通用应答格式返回（与噼里啪会计相同），只另给接口类型与名称
    /// </summary>
    public class CZYDExporter : CPLPExporter
    {
        public CZYDExporter()
        {
            iType = 41;
            SoftName = "账益达";
            MsgName = "账益达";
        }
    }
}
