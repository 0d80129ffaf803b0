/*
 * Declares a record holding one KMDM code with four decimal amounts, and an interface for account
 * exporters that show a verification picture, log in while filling a ListView of account sets, and
 * export one account set by its ids.
 */
using System.Web; //HttpUtility
using Newtonsoft.Json;
using RestSharp;
using System.Windows.Forms;
using NPOI;
using NPOI.HSSF;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

namespace ObvaLor
{
    /// <summary>
    /// As a struct, each assignment copies it; KMDM starts null and the amounts start at zero.
    /// </summary>
    public struct CKMYERecord
    {
        public string KMDM;
        public decimal QCJF;
        public decimal QCDF;
        public decimal BNJF;
        public decimal BNDF;
    }
    public interface IAcctExporter
    {
        bool DisplayVerifyPic(ref PictureBox pbVerify); //获取验证码图片

        /*************登录*/
        string Login(
            string username, //登录用户名
            string password, //登录用户密码
            ref ListView lvAcct, //账套列表
            string enterpriseno = "", //运营平台账号
            string verifycode = ""//验证码
            );

        ///*******************导出一个账套到文件
        //返回:"ok"或错误信息
        string ExportOneAcct(
            string userId, //userId
            string bookId, //bookId
            string AcctName, //账套名称   
            string extInfo = ""
            );
    }
}
