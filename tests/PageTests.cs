/*
 * Tests code that needs a live page by pairing each Fact with a public static job method of this
 * class. The Fact calls Run with the job's name and a query. PageHost serves Job.aspx in the
 * hosting domain, and the job builds the page-bound objects there and returns a string that the
 * Fact finds between result tags. Jobs may assert on their own: a failed assertion ends the page
 * with an error status, and PageHost.Run rethrows it in the test. Rows made through Rows carry a
 * random key and are deleted when the instance is disposed; files put on disk are removed in
 * finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ALREVIO.Files;
using GARTALIN;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs that take a page, run inside Mono's ASP.NET runtime: each test serves web/Job.aspx
    /// with one of the static job methods below, which run in the page's application domain.
    /// </summary>
    public class PageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own row list and key,
        /// and Dispose deletes that test's rows.
        /// </summary>
        private readonly Rows rows = new Rows();
        private readonly int key = Rows.Key();

        public void Dispose()
        {
            rows.Dispose();
        }

        /// <summary>
        /// Passing this class lets Job.aspx resolve the job name to one of the static methods
        /// below.
        /// </summary>
        private static PageResult Run(string job, string query = "", string cookies = null)
        {
            return PageHost.Run(typeof(PageTests), job, query, cookies);
        }

        private static AuditBusinessLogic Logic()
        {
            return new AuditBusinessLogic(DataBaseTypes.Oracle, "OraConn");
        }

        public static string Session(Page page)
        {
            // Builds the logic both from the page alone and from the page with a database type and
            // setting name, so both constructors face the same cookies. Each gives the model's
            // user, units and name, or "none" when there is no model, then SessionOut() and
            // IsSessionOut. The concatenation is evaluated left to right, so SessionOut() runs
            // before the property is read.
            return string.Join("|", new[] { new AuditBusinessLogic(page), new AuditBusinessLogic(page, DataBaseTypes.Oracle, "OraConn") }.Select(l =>
                (l.model == null ? "none" : l.model.MLogin_User_ID + "," + l.model.MAccount_Units + "," + l.model.MUserFName) + "," + l.SessionOut() + "," + l.IsSessionOut));
        }

        [Fact]
        public void SessionComesFromTheLoginCookies()
        {
            // All three cookies are sent, so both constructors are expected to fill the model and
            // neither may report the session as out.
            var r = Run("Session", "", "Login_User_ID=u1; Account_Units=ZH; UserFName=Wang");
            Assert.Contains("<result>u1,ZH,Wang,False,False|u1,ZH,Wang,False,False</result>", r.Body);
            Assert.DoesNotContain("returnLogin", r.Body);
        }

        [Fact]
        public void WithoutTheCookiesTheSessionIsOutAndThePageReturnsToLogin()
        {
            // Without UserFName the test expects no model, the session out for both, and a
            // returnLogin('1') script on the page.
            var r = Run("Session", "", "Login_User_ID=u1; Account_Units=ZH");
            Assert.Contains("<result>none,True,True|none,True,True</result>", r.Body);
            Assert.Contains("returnLogin('1')", r.Body);
        }

        public static string BackLogin(Page page)
        {
            // Only the constructor runs; what it leaves on the page is what the test checks, so
            // the job's own result is empty.
            new BackLogin(page);
            return "";
        }

        public static string BackLoginWap(Page page)
        {
            new BackLoginWap(page);
            return "";
        }

        [Fact]
        public void SessionExpiredPromptAppearsOnlyWhenTheQueryAsksForIt()
        {
            // The two classes write the prompt in different script forms, and without
            // rhloginbackid=1 neither writes it.
            Assert.Contains("alert('会话过期，请重新登录！');window.top.location.href='Login.aspx'", Run("BackLogin", "rhloginbackid=1").Body);
            Assert.Contains("showalert('会话过期，请重新登录！','','error',backLoginInFrame)", Run("BackLoginWap", "rhloginbackid=1").Body);
            Assert.DoesNotContain("会话过期", Run("BackLogin").Body);
            Assert.DoesNotContain("会话过期", Run("BackLoginWap").Body);
        }

        public static string Query(Page page)
        {
            var logic = new AuditBusinessLogic();
            return logic.IsQueryStringOK("a,b") + "," + logic.GetQueryValue("a");
        }

        [Fact]
        public void QueryStringIsOkOnlyWhenEveryNamedValueIsThere()
        {
            Assert.Contains("<result>True,1</result>", Run("Query", "a=1&b=2").Body);
            // A value of %20, a single space, counts as missing, so the check fails though b is in
            // the query; with no a, GetQueryValue gives an empty value.
            Assert.Contains("<result>False,1</result>", Run("Query", "a=1&b=%20").Body);
            Assert.Contains("<result>False,</result>", Run("Query", "b=2").Body);
        }

        public static string Dialog(Page page)
        {
            var logic = new AuditBusinessLogic();
            var forms = new Action[]
            {
                () => logic.ShowDialogs(page, "", "m", "info"),
                () => logic.ShowDialog_Question(page, "T", "m"),
                () => logic.ShowDialog_Warn(page, "T", "m"),
                () => logic.ShowDialog_Success(page, "T", "m"),
                () => logic.ShowDialog_Error(page, "T", "m"),
                () => logic.ShowDialog_Question(page, "m"),
                () => logic.ShowDialog_Warn(page, "m"),
                () => logic.ShowDialog_Success(page, "m"),
                () => logic.ShowDialog_Error(page, "m"),
                () => logic.ShowDialog_Successkq(page, "m"),
                () => logic.CloseDialog(page, "m"),
                () => logic.ShowDialogs(page, "it's", "line\n'x'", "info"),
            };
            // The index from ?form= picks one call, so each served page holds one dialog; the
            // order matches the scripts array of DialogsPutTheirScriptOnThePage.
            forms[int.Parse(page.Request.QueryString["form"])]();
            return "";
        }

        [Fact]
        public void DialogsPutTheirScriptOnThePage()
        {
            var scripts = new[]
            {
                "showalert('m','  信息提示  ','info')", "showalert('m','T','question')", "showalert('m','T','warn')",
                "showalert('m','T','success')", "showalert('m','T','error')", "showalert('m','  信息提示  ','question')",
                "showalert('m','  信息提示  ','warn')", "showalert('m','  信息提示  ','success')", "showalert('m','  错误信息提示  ','error')",
                "showalertkq('m','  信息提示  ','success')", "Close_dialog();",
                "showalert('line\\n\\u0027x\\u0027','it\\u0027s','info')",
            };
            for (int i = 0; i < scripts.Length; i++)
            {
                Assert.Contains(scripts[i], Run("Dialog", "form=" + i).Body);
            }
        }

        public static string ErrorLog(Page page)
        {
            string user = page.Request.QueryString["user"];
            Logic().WriteErrorLog("OrderPage", "Save", user, "disk full");
            try
            {
                // Thrown and caught here so the exception carries a stack naming this method; the
                // test expects PageTests.ErrorLog as the logged class and method.
                throw new InvalidOperationException("no order");
            }
            catch (Exception ex)
            {
                Logic().WriteErrorLog(ex, user);
            }
            return "";
        }

        [Fact]
        public void ErrorLogRecordsTheClientAddressTheMethodAndTheMessage()
        {
            string user = "w" + key;
            // Registered before the run, so every log row for this user is deleted afterwards
            // however the test ends; the key in the name keeps other runs' rows from matching.
            rows.Track("T_SYS_ERRORLOG", new { add_user = user });
            Run("ErrorLog", "user=" + user);
            Assert.Equal("127.0.0.1 OrderPage.Save disk full|127.0.0.1 PageTests.ErrorLog no order", Rows.Scalar(
                "select group_concat(concat(ipaddress, ' ', czlm, '.', ffm, ' ', log) order by log separator '|') from T_SYS_ERRORLOG where add_user=@user and add_time > now() - interval 1 minute", new { user }));
        }

        public static string Files(Page page)
        {
            // The label starts as "old", so an empty result shows that GetFile overwrote it even
            // when nothing was found.
            var label = new Label { Text = "old" };
            var files = new FilesComm();
            string pid = page.Request.QueryString["pid"], type = page.Request.QueryString["type"];
            // Without ?type= the three-argument overload runs; with it, the overload that also
            // takes the type number.
            if (type == null)
            {
                files.GetFile(page, label, pid);
            }
            else
            {
                files.GetFile(page, label, pid, int.Parse(type));
            }
            return label.Text;
        }

        private void File(int id, string pid, int type, string name, string size)
        {
            // The download test writes the stored file at Files/p{key}/{id}.bin under the web
            // directory to match filepath and filenew.
            rows.Add("FILELIST", new { id, pid, moduletype = type, fileold = name, filenew = id + ".bin", filepath = "p" + key, filesize = size, is_del = 0 });
        }

        [Fact]
        public void AttachmentsAreListedByParent()
        {
            string pid = "F" + key;
            File(key, pid, 1, "<合同>.pdf", "2KB");
            File(key + 1, pid, 2, "b.txt", "1KB");
            // A deleted row of type 2 under the same parent, which neither listing may show.
            rows.Add("FILELIST", new { id = key + 2, pid, moduletype = 2, fileold = "deleted.txt", is_del = 1 });
            string all = Run("Files", "pid=" + pid).Body;
            // The untyped listing shows each live file with its original name HTML-encoded,
            // followed by an image whose id is the row id.
            Assert.Contains("<result>&lt;合同&gt;.pdf(&nbsp;&nbsp;&nbsp;<img id='" + key + "'", all);
            Assert.Contains("b.txt(&nbsp;&nbsp;&nbsp;<img id='" + (key + 1) + "'", all);
            Assert.DoesNotContain("deleted", all);
            string typed = Run("Files", "type=2&pid=" + pid).Body;
            // The typed listing keeps only the type 2 row and shows it numbered and with its size.
            Assert.Contains("<result>附件1：b.txt（1KB）&nbsp;", typed);
            Assert.DoesNotContain("合同", typed);
            // An unknown parent leaves the label empty under both overloads.
            Assert.Contains("<result></result>", Run("Files", "pid=none").Body);
            Assert.Contains("<result></result>", Run("Files", "type=1&pid=none").Body);
        }

        public static string Download(Page page)
        {
            new FilesComm().Download(page, new HiddenField { Value = page.Request.QueryString["id"] });
            // Seen only when Download does not end the response; a sent file leaves the body as
            // exactly its contents.
            return "not sent";
        }

        [Fact]
        public void DownloadSendsTheStoredFileUnderItsOriginalName()
        {
            File(key, "F" + key, 1, "报告 1.txt", "1KB");
            // This row gets no file on disk, so its download must report the file as missing.
            File(key + 1, "F" + key, 1, "gone.txt", "1KB");
            string dir = Path.Combine(PageHost.WebDir, "Files", "p" + key);
            Directory.CreateDirectory(dir);
            System.IO.File.WriteAllText(Path.Combine(dir, key + ".bin"), "contents " + key);
            try
            {
                var r = Run("Download", "id=" + key);
                Assert.Equal("contents " + key, r.Body);
                // 报告 1.txt, URL-encoded: HttpUtility here would hand this domain's configuration to Mono's ASP.NET.
                Assert.Contains("Content-Disposition: attachment; filename=%e6%8a%a5%e5%91%8a+1.txt", r.Headers);
                Assert.Contains("application/octet-stream", r.Headers);
                var missing = Run("Download", "id=" + (key + 1));
                Assert.Contains("alert('文件已经不存在！');", missing.Body);
                Assert.Contains("<result>not sent</result>", missing.Body);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Both Excel jobs start from this sheet: A2 holds "a" at size 12, bold, with text format
        /// "@", and B2 holds "b". The tests expect the workbook saved as name.xls in the web
        /// directory.
        /// </summary>
        private static MRExcel Sheet(Page page, string name)
        {
            var excel = new MRExcel(page, "~/" + name + ".xls");
            excel.Cells(2, 1, "a", 12, true, "@");
            excel.Cells(2, 2, "b");
            return excel;
        }

        /// <summary>
        /// Applies each formatting call, then asserts on the first worksheet inside the hosting
        /// domain; a failed assertion comes back as an exception from PageHost.Run.
        /// </summary>
        public static string Excel(Page page)
        {
            string name = page.Request.QueryString["name"];
            var excel = Sheet(page, name);
            excel.CellHP(1, 1, 1, 3, "合并", XlLineStyle.xlContinuous, XlHAlign.xlHAlignCenter);
            excel.ColumnWidth("A", 20);
            excel.ColumnWidth("B", "C", 10);
            excel.RowsHeight("2", 30);
            excel.RowsHeight(3, 4, 18);
            // The assertions below expect A2 to end at size 9, not bold, with format "0.00", so
            // this call replaces what Sheet set.
            excel.CellsSome(2, 1, 2, 2, 9, false, "0.00", XlLineStyle.xlContinuous, XlHAlign.xlHAlignRight);
            excel.SetWrapText();
            excel.CellsXlLineType(1, 1, 2, 2, XlLineType.xlContinuous);
            excel.Cells(3, 1);
            // The picture files come from the shuziqm folder that the test fills. "nobody" has no
            // file there, and the test expects blank.jpg as that shape's file.
            excel.InsertPicture(name, 10f);
            excel.Cells(4, 2);
            excel.InsertPicture("nobody");
            excel.pageSetup.PageSetups(XlPageOrientation.xlLandscape, false, 2, 2, 2, 2);
            excel.WorkSheetCopy();
            excel.WorkSheetGet(2, "副本");
            excel.Cells(1, 1, "copy");

            var first = (_Worksheet)excel.m_objSheets.get_Item(1);
            var cell = (Range)first.Cells[2, 1];
            Assert.Equal(new object[] { "a", 9, false, "0.00", XlLineStyle.xlContinuous, XlHAlign.xlHAlignRight, true },
                new[] { cell.Value2, cell.Font.Size, cell.Font.Bold, cell.NumberFormat, cell.Borders.LineStyle, cell.HorizontalAlignment, cell.WrapText });
            Assert.Equal(new[] { 20.0, 10, 10 }, new[] { 1, 2, 3 }.Select(c => first.ColumnWidths[c]));
            Assert.False(first.RowHeights.ContainsKey(2));
            Assert.Equal(new[] { 50.0, 50 }, new[] { 3, 4 }.Select(r => first.RowHeights[r]));
            // Columns print as letters by adding the column number to '@', so 1 becomes A and 3
            // becomes C; the CellHP merge must cover A1:C1.
            Assert.Equal("A1:C1", string.Join(",", first.MergedAreas.Select(m => "" + (char)('@' + m.Column) + m.Row + ":" + (char)('@' + m.LastColumn) + m.LastRow)));
            Assert.Single(first.BordersAround);
            Assert.Equal(new[] { name + ".jpg", "blank.jpg" }, first.Shapes.Select(s => Path.GetFileName(s.Filename)));
            // The first picture sits at the left of 10 that was passed in; the second, given no
            // left, at its cell's left plus 2.
            Assert.Equal(new[] { 10f, Convert.ToSingle(((Range)first.Cells[4, 2]).Left) + 2 }, first.Shapes.Select(s => s.Left));
            Assert.Equal(XlPageOrientation.xlLandscape, first.PageSetup.Orientation);
            Assert.Equal(new object[] { false, 1, 1 }, new[] { first.PageSetup.Zoom, first.PageSetup.FitToPagesTall, first.PageSetup.FitToPagesWide });
            // 56.69 points is 2 × 72 / 2.54, so the margins of 2 are expected as centimetres; the
            // check compares two decimal places.
            Assert.Equal(56.69, first.PageSetup.TopMargin, 2);
            // WorkSheetCopy adds a second sheet and WorkSheetGet names it; Cells(1, 1, "copy")
            // then writes into that copy.
            Assert.Equal(new[] { "Sheet1", "副本" }, excel.m_objSheets.Select(s => s.Name));
            excel.pageSetup.PageSetupGo(XlPageOrientation.xlPortrait, false);
            Assert.Equal(new object[] { XlPageOrientation.xlPortrait, 100 }, new[] { first.PageSetup.Orientation, first.PageSetup.Zoom });

            Assert.Throws<ArgumentException>(() => excel.ToExcel());
            excel.ToDownLoad();
            return excel.ExcelState.ToString();
        }

        [Fact]
        public void ExcelExportKeepsWhatIsSetAndSavesTheValues()
        {
            string name = "x" + key, file = Path.Combine(PageHost.WebDir, name + ".xls");
            // The job's pictures are read from web/shuziqm, so both picture files are made there
            // before it runs.
            Directory.CreateDirectory(Path.Combine(PageHost.WebDir, "shuziqm"));
            System.IO.File.WriteAllText(Path.Combine(PageHost.WebDir, "shuziqm", name + ".jpg"), "jpg");
            System.IO.File.WriteAllText(Path.Combine(PageHost.WebDir, "shuziqm", "blank.jpg"), "jpg");
            try
            {
                var r = Run("Excel", "name=" + name);
                Assert.Contains("<result>False</result>", r.Body);
                Assert.Contains("showalert('导出失败！','  错误信息提示  ','error')", r.Body);
                // The saved file holds each sheet's rows as tab-separated lines: first the
                // original, whose A1 holds the merged text, then the copy with "copy" in A1.
                Assert.Equal("合并\t\na\tb\ncopy\t\na\tb\n", System.IO.File.ReadAllText(file));
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        public static string ExcelDownload(Page page)
        {
            var excel = Sheet(page, page.Request.QueryString["name"]);
            Assert.Throws<ArgumentException>(() => excel.ToExcel());
            excel.ExcelState = true;
            excel.ToDownLoad();
            return "not sent";
        }

        [Fact]
        public void SavedExportIsDownloadedOnceItsStateIsSet()
        {
            string name = "x" + key;
            try
            {
                var r = Run("ExcelDownload", "name=" + name);
                // The body is exactly the file, an empty first row and then a and b, with no
                // result tags, so the download ended the response before JobPage wrote.
                Assert.Equal("\t\na\tb\n", r.Body);
                Assert.Contains("Content-Disposition: attachment; filename=" + name + ".xls", r.Headers);
                Assert.Contains("application/ms-excel", r.Headers);
            }
            finally
            {
                System.IO.File.Delete(Path.Combine(PageHost.WebDir, name + ".xls"));
            }
        }

        [Fact]
        public void KillExcelProcessEndsWindowlessExcelProcesses()
        {
            // A copy of /bin/sleep named EXCEL gives a windowless process that runs for 60
            // seconds; KillExcelProcess is expected to end it within 10.
            string dir = Path.Combine(Path.GetTempPath(), "excel" + key), excel = Path.Combine(dir, "EXCEL");
            Directory.CreateDirectory(dir);
            System.IO.File.Copy("/bin/sleep", excel);
            try
            {
                using (var process = Process.Start(excel, "60"))
                {
                    AuditBusinessLogic.KillExcelProcess();
                    Assert.True(process.WaitForExit(10000));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
