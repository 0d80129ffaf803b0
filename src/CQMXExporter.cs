/*
 * Subclasses CPLPExporter and only sets interface type 49 and the display names, overwriting
 * whatever the base constructor assigned.
 */
namespace ObvaLor
{
    /// <summary>
    /// 启明星：转换服务以通用应答格式返回（与噼里啪会计相同），只另给接口类型与名称
    /// </summary>
    public class CQMXExporter : CPLPExporter
    {
        public CQMXExporter()
        {
            iType = 49;
            SoftName = "启明星";
            MsgName = "启明星";
        }
    }
}
