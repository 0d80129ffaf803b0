/*
 * Sends a blocking GET and returns the whole reply body decoded as UTF-8, whatever charset the
 * reply declares. The response and reader are disposed before the text is returned. Network
 * failures and non-success statuses come out as WebException from GetResponse.
 */
using System.IO;
using System.Net;
using System.Text;

namespace ObvaLor
{
    /// <summary>
    /// 与转换服务通讯的公共方法
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>
        /// 以GET方式请求转换服务，返回应答文本；服务无法访问时抛出异常，由调用方提示
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <returns>应答文本</returns>
        public static string CommonLogin(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
