/*
 * Gives the inherited CPLPExporter behaviour interface type 44 and the v4 display names.
 */
namespace ObvaLor
{
    /// <summary>
    /// 解放君v4：转换服务以通用应答格式返回（与噼里啪会计相同），只另给接口类型与名称
    /// </summary>
    public class CJFJExporter : CPLPExporter
    {
        public CJFJExporter()
        {
            iType = 44;
            SoftName = "解放君v4";
            MsgName = "解放君v4";
        }
    }
}
