/*
 * Write.WriteIn creates a TextProvider and calls GetText, which returns an empty string that
 * WriteIn does not keep.
 */
using System.Web;
using System.Web.Configuration;

namespace System.PribeRex
{
    /// <summary>
    /// 写入
    /// </summary>
    public class Write
    {
        public void WriteIn(string content)
        {
            TextProvider textProvider = new TextProvider();
            textProvider.GetText();
        }
    }

    class TextProvider
    {
        public string GetText()
        {
            return "";
        }
    }
}
