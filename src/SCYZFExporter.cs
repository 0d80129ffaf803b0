/*
 * Subclasses CPLPExporter and only sets interface type 46 and the display names, overwriting
 * whatever the base constructor assigned.
 */
namespace ObvaLor
{
    /// <summary>
    /// 云账房(多年)：转换服务以通用应答格式返回（与噼里啪会计相同），只另给接口类型与名称
    /// </summary>
    public class SCYZFExporter : CPLPExporter
    {
        public SCYZFExporter()
        {
            iType = 46;
            SoftName = "云账房(多年)";
            MsgName = "云账房(多年)";
        }
    }
}
