/*
 * Subclasses CPLPExporter and only sets interface type 43 and the display names, overwriting
 * whatever the base constructor assigned.
 */
namespace ObvaLor
{
    /// <summary>
    /// 账立得：转换服务以通用应答格式返回（与噼里啪会计相同），只另给接口类型与名称
    /// </summary>
    public class CZLDExporter : CPLPExporter
    {
        public CZLDExporter()
        {
            iType = 43;
            SoftName = "账立得";
            MsgName = "账立得";
        }
    }
}
