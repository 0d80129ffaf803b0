/*
 * Subclasses CPLPExporter and only sets interface type 42 and the display names, overwriting
 * whatever the base constructor assigned.
 */
namespace ObvaLor
{
    /// <summary>
    /// 亿企赢：转换服务以通用应答格式返回（与噼里啪会计相同），只另给接口类型与名称
    /// </summary>
    public class CYQYExporter : CPLPExporter
    {
        public CYQYExporter()
        {
            iType = 42;
            SoftName = "亿企赢";
            MsgName = "亿企赢";
        }
    }
}
