using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using MyExcel = Microsoft.Office.Interop.Excel;
using GARTALIN;

namespace GARTALIN
{
    /// <summary>
    /// Wraps one Excel instance for one page request and can export once. ToExport releases and
    /// nulls the application, workbook and worksheet, so any helper called after export works on
    /// null or released objects.
    /// </summary>
    public class MRExcel
    {
        /// <summary>
        /// Excel instance started by the constructor; ToExport quits it, releases it and sets it to
        /// null.
        /// </summary>
        private MyExcel.Application excel;//Excel应用程序
        /// <summary>
        /// Last range picked by a Cells, CellsSome, CellHP or CellsXlLineType call. SetWrapText and
        /// InsertPicture act on it, so one of those calls must run first. It is null until then.
        /// </summary>
        public MyExcel.Range m_objRange;
        /// <summary>
        /// Workbook created in the constructor; ToExport saves a copy of it and then closes it
        /// without saving.
        /// </summary>
        private MyExcel._Workbook xBk;
        /// <summary>
        /// Sheet that every cell, size and picture helper writes to. WorkSheetGet switches it, and
        /// ToExport replaces it with the sheet being exported.
        /// </summary>
        public MyExcel._Worksheet worksheet;
        private string filename;
        /// <summary>
        /// Same instance as excel, but ToExport does not clear it, so after export it still refers
        /// to the released object.
        /// </summary>
        public MyExcel.Application excelMR;
        private System.Web.UI.Page page;
        private bool _ExcelState;
        /// <summary>
        /// Built on the sheet that is active at construction, and it keeps that sheet even after
        /// WorkSheetGet changes worksheet.
        /// </summary>
        public PageSetup pageSetup;
        /// <summary>
        /// Sheet collection of the workbook; WorkSheetGet and ToExport look sheets up here by
        /// 1-based index.
        /// </summary>
        public MyExcel.Sheets m_objSheets;
        /// <summary>
        /// Starts at 1 and rises by one for each copy made through WorkSheetCopy; no other member
        /// changes it.
        /// </summary>
        public int WorkSheetCount;
        public bool ExcelState
        {
            get {return _ExcelState;}
            set { _ExcelState = value; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="filename">服务器端文件名,使用相对路径.../开始</param>
        public MRExcel(System.Web.UI.Page p, string filename)
        {
            page = p;
            _ExcelState = false;
            // Mapped here so that every later save and read uses one fixed physical path.
            this.filename = p.Server.MapPath(filename);
            m_objRange = null;
            // Starts a new Excel process via COM. It stays alive until ToExport quits it or
            // KillExcelProcess ends it.
            excel = new MyExcel.Application();
            excelMR = excel;
            xBk = excel.Workbooks.Add(true);
            m_objSheets = xBk.Worksheets;
            // The new workbook's active sheet becomes the current sheet for all helpers.
            worksheet = (MyExcel._Worksheet)xBk.ActiveSheet;
            // PageSetup captures this sheet object, not the field, so later sheet switches do not
            // reach it.
            pageSetup = new PageSetup(worksheet, excel);
            WorkSheetCount = 1;
        }

        #region 创建多工作表
        //工作表复制
        public void WorkSheetCopy()
        {
            // Before is missing and After is sheet 1, so the copy of the current sheet goes
            // directly after the first sheet, at index 2. The worksheet field still points at the
            // original.
            worksheet.Copy(Missing.Value, xBk.Worksheets[1]);
            WorkSheetCount++;
        }
        //工作表复制并更改名称
        private void WorkSheetCopy(string Name)
        {
            // After the counter is raised, the sheet found at index WorkSheetCount is the one that
            // gets renamed.
            worksheet.Copy(Missing.Value, xBk.Worksheets[1]);
            WorkSheetCount++;
            ((MyExcel._Worksheet)m_objSheets.get_Item(WorkSheetCount)).Name = Name;
        }
        //工作表复制多张
        public void WorkSheetCopy(int count)
        {
            // Each pass inserts another copy right after sheet 1. A count of zero or less adds
            // nothing.
            for (int i = 1; i <= count; i++)
            {
                worksheet.Copy(Missing.Value, xBk.Worksheets[1]);
                WorkSheetCount++;
            }
        }
        //获取当前工作簿
        public void WorkSheetGet(int index)
        {
            // Index is 1-based, and all later helpers write to this sheet; an index past the last
            // sheet makes the COM call throw.
            worksheet = (MyExcel._Worksheet)m_objSheets.get_Item(index);
        }
        //获取当前工作簿并更改名称
        public void WorkSheetGet(int index, string Name)
        {
            
            // Excel rejects a sheet name that is already in use, so a duplicate Name throws after
            // worksheet has already been switched.
            worksheet = (MyExcel._Worksheet)m_objSheets.get_Item(index);
            worksheet.Name = Name;         
        }
        #endregion

        /// <summary>
        /// 杀死所有的Excel进程
        /// </summary>
        private void KillExcelProcess()
        {
            // Any failure while listing or killing processes is ignored, so cleanup never makes
            // the export fail.
            try
            {
                System.Diagnostics.Process[] myProcesses;
                // Finds every process named EXCEL on the machine, not only the instance this
                // object started.
                myProcesses = System.Diagnostics.Process.GetProcessesByName("EXCEL");
                if (myProcesses != null && myProcesses.Length > 0)
                {
                    foreach (System.Diagnostics.Process myProcess in myProcesses)
                    {
                        // A process whose main window title contains "Microsoft Excel" is left
                        // running. A windowless instance has an empty title, so it matches and is
                        // killed. A Kill that throws jumps to the catch and skips the remaining
                        // processes.
                        if (myProcess != null && !myProcess.MainWindowTitle.Contains("Microsoft Excel"))
                        {
                            myProcess.Kill();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Exports with sheet 1 active. The finally kills leftover Excel processes even when saving
        /// throws, and the exception still reaches the caller.
        /// </summary>
        public void ToExcel()
        {
            try
            {
                ToExport();
            }
            finally
            {
                KillExcelProcess();              
            }
        }
        /// <summary>
        /// Same as ToExcel() but saves with sheet index active, so the file opens on that sheet.
        /// </summary>
        public void ToExcel(int index)
        {
            try
            {
                ToExport(index);
            }
            finally
            {
                KillExcelProcess();
            }
        }
        public void ToExcel(bool downLoad)
        {
            try
            {
                ToExport();
            }
            finally
            {
                KillExcelProcess();
            }
            if (downLoad) 
            {
                ToDownLoad();
            }
        }
        /// <summary>
        /// Combines the chosen active sheet with the optional download, with the same order: save,
        /// kill processes, then send.
        /// </summary>
        public void ToExcel(bool downLoad, int index)
        {
            try
            {
                ToExport(index);
            }
            finally
            {
                KillExcelProcess();
            }
            if (downLoad)
            {
                ToDownLoad();
            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        protected void ToExport()
        {
            // Activating sheet 1 makes it the sheet shown when the saved file is opened; the sheet
            // picked last by WorkSheetGet is not kept as current.
            worksheet = (MyExcel._Worksheet)m_objSheets.get_Item(1);
            worksheet.Activate();
            #region 不显示Excel
            excel.Visible = false;
            #endregion
            // SaveCopyAs writes the workbook to filename while the open workbook stays unsaved,
            // which lets Close(false) below discard it without a prompt.
            xBk.SaveCopyAs(filename);
            #region 关闭文件
            // Close without saving, then Quit. Releasing each COM wrapper and calling GC.Collect
            // drops the .NET references so the Excel process can exit.
            xBk.Close(false, null, null);
            excel.Quit();
            System.Runtime.InteropServices.Marshal.ReleaseComObject(xBk);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheet);
            xBk = null;
            excel = null;
            worksheet = null;
            #endregion
            _ExcelState = true;
            GC.Collect();
        }
        /// <summary>
        /// 导出
        /// </summary>
        protected void ToExport(int index)
        {
            // index is 1-based. An out-of-range index throws here, before anything is saved, so
            // ExcelState stays false.
            worksheet = (MyExcel._Worksheet)m_objSheets.get_Item(index);
            worksheet.Activate();
            #region 不显示Excel
            excel.Visible = false;
            #endregion
            xBk.SaveCopyAs(filename);
            #region 关闭文件
            xBk.Close(false, null, null);
            excel.Quit();
            System.Runtime.InteropServices.Marshal.ReleaseComObject(xBk);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(excel);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(worksheet);
            xBk = null;
            excel = null;
            worksheet = null;
            #endregion
            _ExcelState = true;
            GC.Collect();
        }
        /// <summary>
        /// 下载导出文件
        /// </summary>
        public void ToDownLoad()
        {
            // rh supplies the error dialog shown on the page when nothing can be sent.
            AuditBusinessLogic rh = new AuditBusinessLogic();
            // False means no export has completed on this instance, so an error message is shown
            // and the response is left untouched.
            if (!ExcelState)
            {
                rh.ShowDialog_Error(page,"导出失败！");
                return;
            }
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(filename);
            if (fileInfo.Exists)
            {
                // Clearing drops any page output already buffered, so the response body holds only
                // the file bytes.
                page.Response.Clear();
                page.Response.Charset = "GB2312";
                page.Response.ContentEncoding = System.Text.Encoding.UTF8;
                // The attachment disposition makes the browser download the file. The name is
                // URL-encoded so non-ASCII file names survive in the header.
                page.Response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileInfo.Name));
                // Length comes from the file on disk, so the browser knows the full size in
                // advance.
                page.Response.AddHeader("Content-Length", fileInfo.Length.ToString());
                page.Response.ContentType = "application/ms-excel";
                page.Response.WriteFile(fileInfo.FullName);
                // Response.End stops page processing after the file is written. In ASP.NET it does
                // this by throwing ThreadAbortException, so code after the ToExcel call does not
                // run.
                page.Response.End();
            }
            else
            {
                // The export succeeded but the file is not at filename, so the same error message
                // is shown.
                rh.ShowDialog_Error(page, "导出失败！");
            }       
        }

        #region 块合并、赋值、设置格式
        //横向合并单元格,不变格式
        public void CellHP(int Cells1, int Cells2, int Cells3, int Cells4)
        {
            // The block runs from row Cells1, column Cells2 to row Cells3, column Cells4, all
            // 1-based; for example (1,1,1,5) is A1:E1. Merge(0) passes Across as false, so the
            // whole rectangle becomes one cell rather than one per row, and Excel keeps only the
            // top-left value.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            m_objRange.Merge(0);
        }
        //横向合并单元格,动态格式
        public void CellHP(int Cells1, int Cells2, int Cells3, int Cells4, MyExcel.XlLineStyle XlLineStyles)
        {
            // Merges first, then sets the line style on every cell of the block, so the merged
            // area gets borders.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //横向合并单元格
            m_objRange.Merge(0);
            //添加表格线
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
        }
        //横向合并单元格,不变格式
        public void CellHP(int Cells1, int Cells2, int Cells3, int Cells4, string value, MyExcel.XlLineStyle XlLineStyles)
        {
            // The value is assigned after the merge, so it lands in the single merged cell.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //横向合并单元格
            m_objRange.Merge(0);
            //赋值
            m_objRange.Value2 = value;
            //添加表格线
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
        }
        //横向合并单元格,动态格式
        public void CellHP(int Cells1, int Cells2, int Cells3, int Cells4, string value, MyExcel.XlLineStyle XlLineStyles, MyExcel.XlHAlign XlHAligns)
        {
            // Order is merge, value, borders, then alignment; for example xlHAlignCenter centres
            // the text across the merged width.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //横向合并单元格
            m_objRange.Merge(0);
            //赋值
            m_objRange.Value2 = value;
            //添加表格线
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //设置行水平居中
            m_objRange.HorizontalAlignment = XlHAligns;
        }
        //横向合并单元格,动态格式
        public void CellHP(int Cells1, int Cells2, int Cells3, int Cells4, string value, MyExcel.XlHAlign XlHAligns)
        {
            // Same as the bordered overload but leaves the existing borders alone.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //横向合并单元格
            m_objRange.Merge(0);
            //赋值
            m_objRange.Value2 = value;
            //设置行水平居中
            m_objRange.HorizontalAlignment = XlHAligns;
        }
        //横向合并单元格
        public void CellHP(int Cells1, int Cells2, int Cells3, int Cells4, string value, object FontSize)
        {
            // FontSize is passed straight to Font.Size, so a number such as 12 works. The value is
            // written before the size is set.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //横向合并单元格
            m_objRange.Merge(0);
            //赋值
            m_objRange.Value2 = value;
            //设置字体大小
            m_objRange.Font.Size = FontSize;
        }
        //横向合并单元格
        public void CellHP(int Cells1, int Cells2, int Cells3, int Cells4, string value)
        {
            // Merge and fill only; fonts, borders and alignment keep their current values.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            m_objRange.Merge(0);
            m_objRange.Value2 = value;
        }
        //单元格设置动态格式
        public void CellsSome(int Cells1, int Cells2, int Cells3, int Cells4, object FontSize, object FontBold, object NumberFormat, MyExcel.XlLineStyle XlLineStyles, MyExcel.XlHAlign XlHAligns)
        {
            // CellsSome overloads select a block and style it without merging or writing values,
            // and keep the block in m_objRange. For example NumberFormat "@" keeps later input as
            // text, while "0.00" shows two decimals.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //设置字体大小
            m_objRange.Font.Size = FontSize;
            //设置是否粗体
            m_objRange.Font.Bold = FontBold;
            //设置类型
            m_objRange.NumberFormat = NumberFormat;
            //添加表格线
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //设置行水平居中
            m_objRange.HorizontalAlignment = XlHAligns;
        }
        //单元格设置动态格式
        public void CellsSome(int Cells1, int Cells2, int Cells3, int Cells4, object FontBold, object NumberFormat, MyExcel.XlLineStyle XlLineStyles, MyExcel.XlHAlign XlHAligns)
        {
            // Same as the full overload without changing the font size.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //设置是否粗体
            m_objRange.Font.Bold = FontBold;
            //设置类型
            m_objRange.NumberFormat = NumberFormat;
            //添加表格线
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //设置行水平居中
            m_objRange.HorizontalAlignment = XlHAligns;
        }
        //单元格设置动态格式
        public void CellsSome(int Cells1, int Cells2, int Cells3, int Cells4, object NumberFormat, MyExcel.XlLineStyle XlLineStyles, MyExcel.XlHAlign XlHAligns)
        {
            // Sets format, borders and alignment only; the font is unchanged.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //设置类型
            m_objRange.NumberFormat = NumberFormat;
            //添加表格线
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //设置行水平居中
            m_objRange.HorizontalAlignment = XlHAligns;
        }
        //单元格设置动态格式
        public void CellsSome(int Cells1, int Cells2, int Cells3, int Cells4, object FontSize, object FontBold, object NumberFormat)
        {
            // Font and number format only; borders and alignment are unchanged.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //设置字体大小
            m_objRange.Font.Size = FontSize;
            //设置是否粗体
            m_objRange.Font.Bold = FontBold;
            //设置类型
            m_objRange.NumberFormat = NumberFormat;
        }
        //单元格设置动态格式
        public void CellsSome(int Cells1, int Cells2, int Cells3, int Cells4, object FontSize)
        {
            // Changes only the font size of every cell in the block.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //设置字体大小
            m_objRange.Font.Size = FontSize;
        }
        //单元格设置动态格式
        public void CellsSome(int Cells1, int Cells2, int Cells3, int Cells4, MyExcel.XlLineStyle XlLineStyles)
        {
            // Draws lines on all edges of every cell in the block, inner ones included, unlike
            // CellsXlLineType.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //添加表格线
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
        }
        //单元格设置动态格式
        public void CellsSome(int Cells1, int Cells2, int Cells3, int Cells4)
        {
            // Only selects the block into m_objRange, for example before SetWrapText or
            // InsertPicture.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
        }
        //单元格设置动态格式
        public void CellsSome(int Cells1, int Cells2, int Cells3, int Cells4, object FontSize, object FontBold)
        {
            // Font size and bold only, with no value, format or borders.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //设置字体大小
            m_objRange.Font.Size = FontSize;
            //设置是否粗体
            m_objRange.Font.Bold = FontBold;

        }
        //单元格设置动态格式
        public void CellsSome(int Cells1, int Cells2, int Cells3, int Cells4, MyExcel.XlLineStyle XlLineStyles, MyExcel.XlHAlign XlHAligns)
        {
            // Borders and alignment without touching fonts or format.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //添加表格线
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //设置行水平居中
            m_objRange.HorizontalAlignment = XlHAligns;
        }
        //单元格设置动态格式
        public void CellsSome(int Cells1, int Cells2, int Cells3, int Cells4, MyExcel.XlHAlign XlHAligns)
        {
            // Alignment only, applied to the whole block.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);
            //设置行水平居中
            m_objRange.HorizontalAlignment = XlHAligns;
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, object FontBold, object NumberFormat, MyExcel.XlHAlign XlHAligns)
        {
            // Cells overloads target one cell at row Cells1, column Cells2, with no merge. Here
            // the NumberFormat is set before the value, so the format is in place when Excel takes
            // the string.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.Font.Bold = FontBold;
            //设置是否粗体
            m_objRange.NumberFormat = NumberFormat;
            //设置类型
            m_objRange.Value2 = value;
            //赋值
            m_objRange.HorizontalAlignment = XlHAligns;
            //设置行水平居中
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, object FontBold, object NumberFormat, MyExcel.XlLineStyle XlLineStyles, MyExcel.XlHAlign XlHAligns)
        {
            // On a single cell, the line style draws all four of its edges.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.Font.Bold = FontBold;
            //设置是否粗体
            m_objRange.NumberFormat = NumberFormat;
            //设置类型
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //添加表格线
            m_objRange.Value2 = value;
            //赋值
            m_objRange.HorizontalAlignment = XlHAligns;
            //设置行水平居中
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, object FontBold, object NumberFormat, MyExcel.XlLineStyle XlLineStyles)
        {
            // For example NumberFormat "@" with value "012345" keeps the leading zero, because the
            // cell is already text when the value arrives.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];//取得當前sheet的單元格range
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.Font.Bold = FontBold;
            //设置是否粗体
            m_objRange.NumberFormat = NumberFormat;//先设置类型，在赋值，要不然电话都会有科学记数法产生。
            //设置类型
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //添加表格线
            m_objRange.Value2 = value;
            //赋值
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, object FontBold, object NumberFormat)
        {
            // The same order as above, without borders or alignment.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.Font.Bold = FontBold;
            //设置是否粗体
            m_objRange.NumberFormat = NumberFormat;
            //设置类型
            m_objRange.Value2 = value;
            //赋值
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, object FontBold)
        {
            // Leaves the cell's number format as it is, so Excel may read a numeric-looking string
            // as a number.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.Font.Bold = FontBold;
            //设置是否粗体
            m_objRange.Value2 = value;
            //赋值
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize)
        {
            // Only the font size and the value.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.Value2 = value;
            //赋值
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value)
        {
            // Writes through the Cells indexer without updating m_objRange, so a later SetWrapText
            // or InsertPicture still acts on the range selected before.
            worksheet.Cells[Cells1, Cells2] = value;
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2)
        {
            // Only selects the cell into m_objRange for the range-based helpers that follow.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, bool isUserRange)
        {
            // True routes the write through m_objRange and so updates it; false writes directly
            // and leaves m_objRange as it was.
            if (isUserRange == true)
            {
                m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
                //赋值
                m_objRange.Value2 = value;
            }
            else
            {
                worksheet.Cells[Cells1, Cells2] = value;
            }
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, object NumberFormat, MyExcel.XlLineStyle XlLineStyles, MyExcel.XlHAlign XlHAligns)
        {
            // Like the full overload but leaves the bold setting unchanged.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.NumberFormat = NumberFormat;
            //设置类型
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //添加表格线
            m_objRange.Value2 = value;
            //赋值
            m_objRange.HorizontalAlignment = XlHAligns;
            //设置行水平居中
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, object NumberFormat, MyExcel.XlHAlign XlHAligns)
        {
            // Font size, format, value and alignment, with no borders.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.NumberFormat = NumberFormat;
            //设置类型
            m_objRange.Value2 = value;
            //赋值
            m_objRange.HorizontalAlignment = XlHAligns;
            //设置行水平居中
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, MyExcel.XlLineStyle XlLineStyles, MyExcel.XlHAlign XlHAligns)
        {
            // The number format is untouched here, so a numeric-looking value may be converted by
            // Excel.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //添加表格线
            m_objRange.Value2 = value;
            //赋值
            m_objRange.HorizontalAlignment = XlHAligns;
            //设置行水平居中
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, MyExcel.XlLineStyle XlLineStyles)
        {
            // Font size, borders and value only.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //添加表格线
            m_objRange.Value2 = value;
            //赋值
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, MyExcel.XlHAlign XlHAligns)
        {
            // Font size, value and alignment only.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.Value2 = value;
            //赋值
            m_objRange.HorizontalAlignment = XlHAligns;
            //设置行水平居中
        }
        //行格赋值动态格式
        public void Cells(int Cells1, int Cells2, string value, object FontSize, object FontBold, MyExcel.XlLineStyle XlLineStyles)
        {
            // Font size, bold, borders and value, with no format or alignment.
            m_objRange = (MyExcel.Range)worksheet.Cells[Cells1, Cells2];
            m_objRange.Font.Size = FontSize;
            //设置字体大小
            m_objRange.Font.Bold = FontBold;
            //设置是否粗体
            m_objRange.Cells.Borders.LineStyle = XlLineStyles;
            //添加表格线
            m_objRange.Value2 = value;
            //赋值
        }
        #endregion
        #region 块画线
        //单元格画线
        public void CellsXlLineType(int Cells1, int Cells2, int Cells3, int Cells4, MyExcel.XlLineType XlLineTypes)
        {
            // Uses the same corner order as CellHP. BorderAround draws only the outer edge of the
            // block and leaves the inner lines as they are. The caller picks the line type, for
            // example xlContinuous; the weight is thin, the colour index automatic, and black is
            // passed as the colour.
            m_objRange = worksheet.get_Range(worksheet.Cells[Cells1, Cells2], worksheet.Cells[Cells3, Cells4]);

            m_objRange.BorderAround(XlLineTypes, MyExcel.XlBorderWeight.xlThin, MyExcel.XlColorIndex.xlColorIndexAutomatic, System.Drawing.Color.Black.ToArgb());//边框线类型，宽度，颜色
        }
        #endregion
        #region 行高列宽
        //调整列宽
        public void ColumnWidth(string ColumnsName, double Width)
        {
            ((MyExcel.Range)worksheet.Columns[ColumnsName, Type.Missing]).ColumnWidth = Width;
        }
        //调整列宽
        public void ColumnWidth(string Columns1, string Columns2, double Width)
        {
            ((MyExcel.Range)worksheet.Columns[(Columns1 + ":" + Columns2), Type.Missing]).ColumnWidth = Width;
        }
        //调整行宽
        public void RowsHeight(string Rows, double Height)
        {
            ((MyExcel.Range)worksheet.Rows[Rows, Type.Missing]).RowHeight = Height;
        }
        //调整行宽
        public void RowsHeight(int Rows1, int Rows2, double Height)
        {
            ((MyExcel.Range)worksheet.Rows[(Rows1 + ":" + Rows2), Type.Missing]).RowHeight = Height;
        }
        //文字自动换行（相对于当前单元格）
        public void SetWrapText()
        {
            //把单元格设置自动换行  
            m_objRange.WrapText = true;
            //自动调整单元格的高度以适应文本  
            m_objRange.EntireRow.AutoFit();

        }
        #endregion

        /// <summary>
        /// 根据公式组合一个公式并返回
        /// </summary>
        private string GetNumberFormat(string a, string b, int row, int cols)
        {
            // Builds a weighted-average formula whose last row is cols - 1. For example a "C", b
            // "D", row 5, cols 10 gives =SUMPRODUCT(C5:C9,D5:D9)/SUM(D5:D9).
            return String.Format("=SUMPRODUCT({0}{2}:{0}{3},{1}{2}:{1}{3})/SUM({1}{2}:{1}{3})", a, b, row, cols - 1);
        }


        /// <summary>
        /// 根据公式组合一个公式并返回
        /// </summary>
        private string GetNumberFormats(string a, int row, int cols)
        {
            // For example a "C", row 5, cols 10 gives =SUM(C5:C9); the second number is again one
            // less than cols.
            return String.Format("=SUM({0}{1}:{0}{2})", a, row, cols - 1);
        }

        /// <summary>
        /// 根据公式组合一个公式并返回
        /// </summary>
        private string GetNumberFormatsM(string a, int row, int cols)
        {
            // For example a "C", row 5, cols 10 gives =AVERAGE(C5:C9).
            return String.Format("=AVERAGE({0}{1}:{0}{2})", a, row, cols - 1);
        }

        /// <summary>
        /// 插入图片
        /// </summary>
        public void InsertPicture(string shr, float picLeft, float PictuteWidth, float PictureHeight)
        {
            // Every InsertPicture overload needs m_objRange already set. The try covers
            // everything, so a null range, a bad image or an Excel error just leaves the sheet
            // without a picture.
            try
            {
                m_objRange.Select();
                // The image is chosen by shr under ~/shuziqm. When that file is missing, blank.jpg
                // is used, so the row is still sized the same way.
                string ImagePath = page.Server.MapPath("~/shuziqm/" + shr + ".jpg");
                if (System.IO.File.Exists(ImagePath) == false)
                {
                    ImagePath = page.Server.MapPath("~/shuziqm/blank.jpg");
                }
                // For example PictureHeight 80 gives a row height of 65 and an image 60 high
                // placed at the row's top plus 1, leaving 4 below it.
                m_objRange.RowHeight = PictureHeight * 0.75 + 5;
                // picLeft shifts the image to the right from the left edge of the selected range.
                float imgleft = Convert.ToSingle(m_objRange.Left) + picLeft;
                ///照片左边起始位置
                float imgtop = Convert.ToSingle(m_objRange.Top) + 1;
                ///照片上边起始位置
                worksheet.Shapes.AddPicture(ImagePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, imgleft, imgtop, PictuteWidth * 0.75F, PictureHeight * 0.75F);
            }
            catch { }
        }

        /// <summary>
        /// 插入图片
        /// </summary>
        public void InsertPicture(string shr, float PictuteWidth, float PictureHeight)
        {
            try
            {
                m_objRange.Select();
                string ImagePath = page.Server.MapPath("~/shuziqm/" + shr + ".jpg");
                if (System.IO.File.Exists(ImagePath) == false)
                {
                    ImagePath = page.Server.MapPath("~/shuziqm/blank.jpg");
                }
                // Row height is 0.75 of PictureHeight plus 5, so the scaled image fits with a
                // small margin.
                m_objRange.RowHeight = PictureHeight * 0.75 + 5;
                // A fixed offset of 2 from the range's left edge is used here instead of picLeft.
                float imgleft = Convert.ToSingle(m_objRange.Left) + 2;///照片左边起始位置
                float imgtop = Convert.ToSingle(m_objRange.Top) + 1;///照片上边起始位置
                // LinkToFile is false and SaveWithDocument is true, so the image is embedded and
                // the downloaded file does not depend on the server path. Both sizes are scaled by
                // 0.75; for example a width of 200 becomes 150.
                worksheet.Shapes.AddPicture(ImagePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, imgleft, imgtop, PictuteWidth * 0.75F, PictureHeight * 0.75F);
            }
            catch { }
        }

        /// <summary>
        /// 插入图片
        /// </summary>
        public void InsertPicture(string shr)
        {
            try
            {
                m_objRange.Select();
                string ImagePath = page.Server.MapPath("~/shuziqm/" + shr + ".jpg");
                if (System.IO.File.Exists(ImagePath) == false)
                {
                    ImagePath = page.Server.MapPath("~/shuziqm/blank.jpg");
                }
                // A fixed row height of 50 holds the 45-high default image placed at top plus 1.
                m_objRange.RowHeight = 50;
                float imgleft = Convert.ToSingle(m_objRange.Left) + 2;///照片左边起始位置
                float imgtop = Convert.ToSingle(m_objRange.Top) + 1;///照片上边起始位置
                // The default size is 150 × 0.75 = 112.5 wide and 60 × 0.75 = 45 high.
                worksheet.Shapes.AddPicture(ImagePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, imgleft, imgtop, 150 * 0.75F, 60 * 0.75F);
            }
            catch { }
        }

        /// <summary>
        /// 插入图片
        /// </summary>
        public void InsertPicture(string shr, float picLeft)
        {
            try
            {
                m_objRange.Select();
                string ImagePath = page.Server.MapPath("~/shuziqm/" + shr + ".jpg");
                if (System.IO.File.Exists(ImagePath) == false)
                {
                    ImagePath = page.Server.MapPath("~/shuziqm/blank.jpg");
                }
                m_objRange.RowHeight = 50;
                // Same as the two-size default, but with the caller's left offset.
                float imgleft = Convert.ToSingle(m_objRange.Left) + picLeft;///照片左边起始位置
                float imgtop = Convert.ToSingle(m_objRange.Top) + 1;///照片上边起始位置
                worksheet.Shapes.AddPicture(ImagePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, imgleft, imgtop, 150 * 0.75F, 60 * 0.75F);
            }
            catch { }
        }

        //页码设置
        public class PageSetup
        {
            /// <summary>
            /// The sheet captured at construction; switching sheets on the outer class does not
            /// change it.
            /// </summary>
            private MyExcel._Worksheet worksheet;
            private MyExcel.Application excel;
            /// <summary>
            /// The Excel application is kept only for InchesToPoints in the margin overload.
            /// </summary>
            public PageSetup(MyExcel._Worksheet worksheet, MyExcel.Application excel)
            {
                this.worksheet = worksheet;
                this.excel = excel;
            }
            //y页码设置
            public void PageSetups(MyExcel.XlPageOrientation Orientation, bool IsZoom, double TopMargin, double RightMargin, double BottomMargin, double LeftMargin)
            {
                // Orientation is set outside the try, so a failure there reaches the caller. Later
                // steps sit in one try, and the first failure silently skips all the rest.
                worksheet.PageSetup.Orientation = Orientation; //纸张方向
                try
                {
                    // Margins are given in centimetres. For example 2 cm becomes 0.787 inch, which
                    // InchesToPoints turns into about 56.7 points.
                    double oneCm = 0.393700787401575; //1厘米对应的英寸数
                    // IsZoom false turns off percentage zoom and fits the sheet to one page wide
                    // and one tall; true leaves the zoom as it is. This step shares the try with
                    // the margins, so a failure here also skips them.
                    if (IsZoom == false)
                    {
                        worksheet.PageSetup.Zoom = IsZoom;
                        worksheet.PageSetup.FitToPagesTall = 1;   //设置该属性之前必需现将Zoom设置为False
                        worksheet.PageSetup.FitToPagesWide = 1;   //设置该属性之前必需现将Zoom设置为False
                    }
                    //正确的规则应该是点，除以 72 得到的是英寸 工作表的边距有相应的方法用来把厘米/磅 变成英制单位
                    worksheet.PageSetup.TopMargin = excel.InchesToPoints(oneCm * TopMargin);      //顶端
                    worksheet.PageSetup.BottomMargin = excel.InchesToPoints(oneCm * BottomMargin);   //底端
                    worksheet.PageSetup.LeftMargin = excel.InchesToPoints(oneCm * LeftMargin);     //左
                    worksheet.PageSetup.RightMargin = excel.InchesToPoints(oneCm * RightMargin);;   //右
                }
                catch { }
            }
            //y页码设置
            public void PageSetups(MyExcel.XlPageOrientation Orientation, bool IsZoom)
            {
                worksheet.PageSetup.Orientation = Orientation; //纸张方向
                try
                {
                    // Same fit-to-one-page rule as the margin overload, without touching the
                    // margins.
                    if (IsZoom == false)
                    {
                        worksheet.PageSetup.Zoom = IsZoom;
                        worksheet.PageSetup.FitToPagesTall = 1;   //设置该属性之前必需现将Zoom设置为False
                        worksheet.PageSetup.FitToPagesWide = 1;   //设置该属性之前必需现将Zoom设置为False
                    }
                }
                catch { }
            }
            //y页码设置
            public void PageSetups(MyExcel.XlPageOrientation Orientation)
            {
                // Orientation only; zoom and margins keep their values.
                worksheet.PageSetup.Orientation = Orientation; //纸张方向
            }
            //y页码设置
            public void PageSetupGo(MyExcel.XlPageOrientation Orientation)
            {
                // Behaves exactly like PageSetups with orientation only.
                worksheet.PageSetup.Orientation = Orientation; //纸张方向
            }
            //页码设置
            public void PageSetupGo(MyExcel.XlPageOrientation Orientation, bool isOnePage)
            {
                worksheet.PageSetup.Orientation = Orientation; //纸张方向
                try
                {
                    // true fits the sheet onto one page. false sets Zoom to 100, which prints at
                    // actual size and turns fit-to-pages off. Any failure in either branch is
                    // ignored.
                    if (isOnePage)
                    {
                        worksheet.PageSetup.Zoom = false;
                        worksheet.PageSetup.FitToPagesTall = 1;  //设置该属性之前必需现将Zoom设置为False
                        worksheet.PageSetup.FitToPagesWide = 1;  //设置该属性之前必需现将Zoom设置为False
                    }
                    else
                    {
                        worksheet.PageSetup.Zoom = 100;
                    }
                }
                catch
                {

                }
            }
        }
    }
}
