/*
 * Gives the inherited CPLPExporter behaviour interface type 45 and the v5 display names.
 */
namespace ObvaLor
{
    /// <summary>
    /// 解放君v5：转换服务以通用应答格式返回（与噼里啪会计相同），只另给接口类型与名称
    /// </summary>
    public class CJFJV5Exporter : CPLPExporter
    {
        public CJFJV5Exporter()
        {
            iType = 45;
            SoftName = "解放君v5";
            MsgName = "解放君v5";
        }
    }
}
