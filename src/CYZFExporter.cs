/*
 * Subclasses CPLPExporter and only sets interface type 47 and the display names, overwriting
 * whatever the base constructor assigned.
 */
namespace ObvaLor
{
    /// <summary>
    /// 云账房(分年)：转换服务以通用应答格式返回（与噼里啪会计相同），只另给接口类型与名称
    /// </summary>
    public class CYZFExporter : CPLPExporter
    {
        public CYZFExporter()
        {
            iType = 47;
            SoftName = "云账房(分年)";
            MsgName = "云账房(分年)";
        }
    }
}
