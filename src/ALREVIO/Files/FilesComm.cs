/*
 * Lists and downloads attachments recorded in the FILELIST table for an ASP.NET page. Both GetFile
 * overloads query the rows of one parent id (pid), HTML-encode each stored original name, and
 * write generated HTML into a Label. That HTML has icons calling the client functions
 * downloadFile, SeePreFile and, in the second overload, DeletesFile, which the page must define.
 * Download reads one row by the id held in a HiddenField, maps filepath and filenew under ~/Files,
 * and streams that file as an attachment named after fileold. Every query goes through the shared
 * rhBLL instance on the Oracle connection "OraConn".
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.IO;
using System.Data.OleDb;
using GARTALIN;
namespace ALREVIO.Files
{
    public class FilesComm
    {
        /// <summary>
        /// Shared by all three methods, each of which builds SQL text and passes it to GetDataTable
        /// or GetDataSet.
        /// </summary>
        private readonly GARTALIN.AuditBusinessLogic rhBLL = new GARTALIN.AuditBusinessLogic(DataBaseTypes.Oracle, "OraConn");

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; null comes back as null.
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取附件--带删除按钮
        /// </summary>
        public void GetFile(System.Web.UI.Page page, System.Web.UI.WebControls.Label lblFileList,string pid)
        {
            // Cleared first so a repeated call replaces the list, since the later += only appends
            // to this empty text.
            lblFileList.Text = "";//清空列表

            string fname = "";//附件列表
            string sql = "";
           
            // Starts empty so that when pid is blank or the query throws, Rows.Count is 0 and
            // nothing is written.
            DataTable ds = new DataTable();//获取上传的附件 数据集
            //不为空
            if (pid.Trim() != "")
            {
                try
                {
                    // Only rows with IS_DEL=0 are listed, so attachments marked deleted are
                    // hidden.
                    sql = string.Format("select t.id, t.fileold,t.filenew,t.filepath from FILELIST t where t.pid='{0}'  and IS_DEL=0", EscapeSql(pid));
                    ds = rhBLL.GetDataTable(sql);  
                }
                catch
                {
                    rhBLL.ShowDialogs(page, "错误信息提示", "获取附件失败！", "error");
                }
            }
            try
            {
                if (ds.Rows.Count > 0)
                {
                    string id; 
                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        // The row id becomes the img element's id, and the inline downloadFile(id)
                        // handler passes that element id.
                        id = ds.Rows[i]["id"].ToString();
                        string fileold = HttpUtility.HtmlEncode(ds.Rows[i]["fileold"].ToString());

                        string _fname = fileold + "(&nbsp;&nbsp;&nbsp;<img id='"+ id +"' src='/Image/Next_Up.gif' name=select onclick ='javascript:downloadFile(id)' alt='下载' width='14px' height='20px' style='cursor:hand'> <span onclick=\"SeePreFile('" + id + "')\" style='cursor:hand'>&nbsp;&nbsp;&nbsp;查看文件</span>)";
                        // Each entry is followed by two line breaks, so entries are separated by a
                        // blank line.
                        fname = fname + _fname + "</br></br>" ;
                    }
                    lblFileList.Text += fname;
                }

            }
            catch
            {
                rhBLL.ShowDialogs(page, "错误信息提示", "获取附件失败！", "error");
            }
        }

        public void GetFile(System.Web.UI.Page page, System.Web.UI.WebControls.Label lblFileList,string pid,int ftype)
        {
            lblFileList.Text = "";//清空列表
          
            string fname = "";//附件列表
            string sql = "";
            
            System.Data.DataTable ds = new System.Data.DataTable();//获取上传的附件 数据集
            if (pid.Trim() != "")
            {
                try
                {
                    // Adds a moduletype filter so only attachments of one module are listed; the
                    // int ftype is formatted inside quotes.
                    sql = string.Format("select t.id,t.FILESIZE, t.fileold,t.filenew,t.filepath from FILELIST t where t.pid='{0}' and t.moduletype='{1}' and IS_DEL=0", EscapeSql(pid), ftype);  
                    ds = rhBLL.GetDataTable(sql);
                }
                catch
                {
                    rhBLL.ShowDialogs(page, "错误信息提示", "获取附件失败！", "error");
                }
            }
            try
            {
                if (ds.Rows.Count > 0)
                {
                    for (int i = 0; i < ds.Rows.Count; i++)
                    {
                        string fileold = HttpUtility.HtmlEncode(ds.Rows[i]["fileold"].ToString());
                        string FILESIZE = HttpUtility.HtmlEncode(ds.Rows[i]["FILESIZE"].ToString());
                        string _fname = "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;<img id='" + ds.Rows[i]["id"].ToString() + "' src='/style/images/icons/downs.png' name=select onclick ='javascript:downloadFile(id)' alt='下载' title='下载'  width='16px' height='16px' style='cursor:hand'> &nbsp;&nbsp;&nbsp;<img   src='/style/images/icons/delete2.gif' name=select onclick ='javascript:DeletesFile(" + ds.Rows[i]["id"].ToString() + ")' alt='删除' title='删除' width='16px' height='16px' style='cursor:hand'>&nbsp;&nbsp;&nbsp;<img   src='/style/images/icons/View.png' name=select onclick ='javascript:SeePreFile(" + ds.Rows[i]["id"].ToString() + ")' alt='查看文件' title='查看文件'  width='16px' height='16px' style='cursor:hand'> ";
                        // Entries are numbered from 1, e.g. the third row reads 附件3, then the
                        // encoded size in full-width parentheses.
                        fname = fname + "附件" + (i + 1) + "：" + fileold + "（" + FILESIZE + "）" + _fname + "</br>";
                    }
                    lblFileList.Text += fname;
                }

            }
            catch
            {
                rhBLL.ShowDialogs(page, "错误信息提示", "获取附件失败！", "error");
            }
        }

        /// <summary>
        /// 下载
        /// </summary>
        public void Download(System.Web.UI.Page page, HiddenField hiddelfileid)
        {
            // Looks the row up by id alone, with no IS_DEL condition.
            string strSql = string.Format("select t.fileold,t.filenew,t.filepath from FILELIST t where t.id='{0}'", EscapeSql(hiddelfileid.Value));
            DataSet dsDownFile = rhBLL.GetDataSet(strSql);
            // A missing row and a missing disk file both end with the same alert script and no
            // download.
            if (dsDownFile.Tables[0].Rows.Count == 0)
            {
                page.RegisterClientScriptBlock("", "<script>alert('文件已经不存在！');</script>");
                return;
            }

            string FileName = dsDownFile.Tables[0].Rows[0]["fileold"].ToString();
            // The disk path joins filepath and filenew, e.g. filepath docs and filenew a1.pdf map
            // ~/Files/docs/a1.pdf.
            FileInfo Fi = new FileInfo(page.Server.MapPath("~/Files/" + dsDownFile.Tables[0].Rows[0]["filepath"].ToString() + "/" + dsDownFile.Tables[0].Rows[0]["filenew"].ToString()));

            if (!Fi.Exists)
            {
                page.RegisterClientScriptBlock("", "<script>alert('文件已经不存在！');</script>");
                return;
            }

            page.Response.Charset = "GB2312";
            page.Response.Buffer = true;
            page.EnableViewState = false;
            page.Response.ContentEncoding = System.Text.Encoding.UTF8;
            // The original name is URL-encoded so non-ASCII names can be carried in the header.
            page.Response.AddHeader("Content-Disposition", "attachment; filename=" + page.Server.UrlEncode(FileName));
            page.Response.AddHeader("Content-Length", Fi.Length.ToString());
            page.Response.ContentType = "application/octet-stream";
            page.Response.WriteFile(Fi.FullName);
            page.Response.Flush();
            page.Response.Clear();
            // End stops the page after the flushed file bytes, so no page markup is appended to
            // the download.
            page.Response.End();
        }

    }
}
