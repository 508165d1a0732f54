/*
 * Tests ExcelUtil by exporting to an in-memory .xls, reopening it with NPOI, and checking cell
 * text, cell types and merged regions. Tests FileUtil by writing a temporary file and reading it
 * back. The Excel tests share a two-row DataTable whose column order differs from the caption
 * dictionary. This shows that the captions, not the table's columns, decide which columns appear
 * and in what order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Garlavex.Framework.Common;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace Garlavex.Tests
{
    public class ExcelUtilTests
    {
        /// <summary>
        /// Plain object for the collection overloads. Its property names match the caption keys
        /// Name and Qty.
        /// </summary>
        public class Item
        {
            public string Name { get; set; }
            public int Qty { get; set; }
        }

        /// <summary>
        /// HSSFWorkbook reads the binary .xls format. These reads therefore also confirm that
        /// Export writes that format and returns a stream positioned so it can be read from the
        /// start.
        /// </summary>
        static ISheet Read(MemoryStream ms) => new HSSFWorkbook(ms).GetSheetAt(0);

        /// <summary>
        /// Matches only on the first row and both column bounds, ignoring the region's last row.
        /// </summary>
        static bool Merged(ISheet sheet, int row, int firstCol, int lastCol)
        {
            for (int i = 0; i < sheet.NumMergedRegions; i++)
            {
                var r = sheet.GetMergedRegion(i);
                if (r.FirstRow == row && r.FirstColumn == firstCol && r.LastColumn == lastCol) return true;
            }
            return false;
        }

        /// <summary>
        /// Maps field names to captions. Day is left out, so exports built from this map have four
        /// columns unless a test adds Day.
        /// </summary>
        static Dictionary<string, string> Columns() =>
            new Dictionary<string, string> { { "Name", "名称" }, { "Qty", "数量" }, { "Rate", "比例" }, { "Paid", "已付" } };

        /// <summary>
        /// The second row holds DBNull in Name and Day and "0" in Paid, to cover empty and false
        /// cells.
        /// </summary>
        static DataTable Table()
        {
            var dt = new DataTable();
            dt.Columns.Add("Paid", typeof(string));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Qty", typeof(int));
            dt.Columns.Add("Rate", typeof(decimal));
            dt.Columns.Add("Day", typeof(DateTime));
            dt.Rows.Add("1", "苹果", 3, 12.345m, new DateTime(2026, 3, 1));
            dt.Rows.Add("0", DBNull.Value, 5, 1m, DBNull.Value);
            return dt;
        }

        [Fact]
        public void DataTableExportWritesTitleCaptionsNumbersAndFormats()
        {
            var formats = new Dictionary<string, string> { { "Paid", "Bool" }, { "Rate", "Percent" } };
            var columns = Columns();
            columns.Add("Day", "日期");
            // Empty groups give a single caption row, so the title is on row 0, the captions on
            // row 1 and the data starts on row 2.
            var sheet = Read(ExcelUtil.Export(Table(), "销售", new Dictionary<string, string>(), columns, new Dictionary<string, int>(), formats));

            Assert.Equal("销售", sheet.GetRow(0).GetCell(0).StringCellValue);
            // Adding Day makes five columns, so the title spans columns 0 to 4.
            Assert.True(Merged(sheet, 0, 0, 4));
            Assert.Equal(new[] { "名称", "数量", "比例", "已付" }, new[] { 0, 1, 2, 3 }.Select(i => sheet.GetRow(1).GetCell(i).StringCellValue));

            var row = sheet.GetRow(2);
            Assert.Equal("苹果", row.GetCell(0).StringCellValue);
            Assert.Equal(CellType.Numeric, row.GetCell(1).CellType);
            Assert.Equal(3, row.GetCell(1).NumericCellValue);
            // With the Percent format, 12.345 becomes the text "12.35%": the value is rounded to
            // two places and written without being multiplied by 100.
            Assert.Equal("12.35%", row.GetCell(2).StringCellValue);
            // The Bool format writes √ for "1" and an empty string for "0", which the second data
            // row checks.
            Assert.Equal("√", row.GetCell(3).StringCellValue);
            Assert.Equal("", sheet.GetRow(3).GetCell(0).StringCellValue);
            Assert.Equal("", sheet.GetRow(3).GetCell(3).StringCellValue);
            Assert.Equal(new DateTime(2026, 3, 1), row.GetCell(4).DateCellValue);
            // An empty date is left blank, not written as a date before 1900.
            Assert.Equal(CellType.Blank, sheet.GetRow(3).GetCell(4).CellType);
        }

        [Fact]
        public void ExportsOnSeveralThreadsAtOnceEachKeepTheirOwnStyles()
        {
            var dt = Table();
            // Styles shared across threads would keep being made anew for the other workbook, until
            // one holds more than .xls allows.
            for (int i = 0; i < 3000; i++) dt.Rows.Add("1", "梨", i, 1m, DateTime.Today);
            // Exceptions are collected instead of thrown, because an unhandled exception on a
            // plain Thread ends the whole test process instead of failing this test. The bag
            // accepts adds from all four threads at once.
            var errors = new System.Collections.Concurrent.ConcurrentBag<Exception>();
            var threads = Enumerable.Range(0, 4).Select(_ => new System.Threading.Thread(() =>
            {
                try
                {
                    // Four threads each export the same 3002-row table five times, using the
                    // three-argument overload, which takes no groups or formats.
                    for (int i = 0; i < 5; i++) Read(ExcelUtil.Export(dt, "销售", Columns()));
                }
                catch (Exception ex)
                {
                    errors.Add(ex);
                }
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            Assert.Empty(errors);
        }

        [Fact]
        public void CollectionExportMergesGroupHeaders()
        {
            var data = new List<Item> { new Item { Name = "梨", Qty = 7 } };
            var columns = new Dictionary<string, string> { { "Name", "名称" }, { "Qty", "数量" } };
            var groups = new Dictionary<string, string> { { "Name", "商品" }, { "Qty", "商品" } };
            // With an empty title no title row is written, so the group row is row 0.
            var sheet = Read(ExcelUtil.Export(data, "", groups, columns));

            Assert.Equal("商品", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.True(Merged(sheet, 0, 0, 1));
            Assert.Equal("数量", sheet.GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal("梨", sheet.GetRow(2).GetCell(0).StringCellValue);
            Assert.Equal(7, sheet.GetRow(2).GetCell(1).NumericCellValue);
        }

        [Fact]
        public void UngroupedColumnIsMergedOverBothHeaderRows()
        {
            var columns = new Dictionary<string, string> { { "Name", "名称" }, { "Qty", "数量" }, { "Rate", "比例" } };
            var groups = new Dictionary<string, string> { { "Name", "" }, { "Qty", "数值" }, { "Rate", "数值" } };
            var sheet = Read(ExcelUtil.Export(Table(), "", groups, columns));

            Assert.Equal("名称", sheet.GetRow(0).GetCell(0).StringCellValue);
            // A column with an empty group name puts its own caption on row 0, merged down over
            // the caption row.
            Assert.True(Merged(sheet, 0, 0, 0));
            Assert.Equal("数值", sheet.GetRow(0).GetCell(1).StringCellValue);
            Assert.True(Merged(sheet, 0, 1, 2));
            Assert.Equal("比例", sheet.GetRow(1).GetCell(2).StringCellValue);

            // An ungrouped column between two columns of one group splits it in two.
            groups = new Dictionary<string, string> { { "Name", "商品" }, { "Qty", "" }, { "Rate", "商品" } };
            sheet = Read(ExcelUtil.Export(Table(), "", groups, columns));
            // Groups merge only across neighbouring columns, so the two 商品 cells stay separate.
            Assert.Equal(new[] { "商品", "数量", "商品" }, new[] { 0, 1, 2 }.Select(i => sheet.GetRow(0).GetCell(i).StringCellValue));
            Assert.True(Merged(sheet, 0, 1, 1));
            Assert.Equal("比例", sheet.GetRow(1).GetCell(2).StringCellValue);
        }

        [Fact]
        public void MainColumnsThatDoNotMatchThrow()
        {
            var groups = new Dictionary<string, string> { { "Name", "商品" } };
            // One group entry against four captions is rejected with exactly this message.
            var ex = Assert.Throws<Exception>(() => ExcelUtil.Export(Table(), "销售", groups, Columns()));
            Assert.Equal("Excel主标题与子标题不对应", ex.Message);
        }

        [Fact]
        public void GridsAreStackedOnOneSheet()
        {
            var first = new ExcelGrid { Header = "一", Data = Table(), Columns = Columns() };
            // second.Columns is used without being assigned, so a new ExcelGrid must already hold
            // a Columns dictionary.
            var second = new ExcelGrid { Header = "二", Data = new List<Item> { new Item { Name = "桃", Qty = 1 } } };
            second.Columns.Add("Name", "名称");
            // All grids are written one after another on a single sheet, with no blank row between
            // them.
            var sheet = Read(ExcelUtil.Export(new List<ExcelGrid> { first, second }));

            // Title, captions and two rows for the first grid, so the second begins on row 4.
            Assert.Equal("二", sheet.GetRow(4).GetCell(0).StringCellValue);
            Assert.Equal("名称", sheet.GetRow(5).GetCell(0).StringCellValue);
            Assert.Equal("桃", sheet.GetRow(6).GetCell(0).StringCellValue);
        }
    }

    public class FileUtilTests
    {
        [Fact]
        public void SavedFileReadsBackTheSameBytes()
        {
            // GetTempFileName creates an empty file, and finally deletes it even when an assertion
            // fails.
            string path = Path.GetTempFileName();
            try
            {
                var bytes = new byte[] { 0, 1, 2, 250, 255 };
                // Saving 100 bytes and then 5 checks that a later save replaces the file instead
                // of leaving the tail of the longer content.
                FileUtil.SeveFile(new byte[100], path);
                FileUtil.SeveFile(bytes, path);
                Assert.Equal(bytes, FileUtil.GetFile(path));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
