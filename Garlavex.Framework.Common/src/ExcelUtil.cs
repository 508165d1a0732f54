/*
 * Builds an .xls workbook in memory with NPOI's HSSF model from a DataTable or a collection of
 * objects, and returns it as a stream positioned at 0. Every Export overload ends in either the
 * six-argument Export or the ExcelGrid list version. Per grid, these write an optional merged
 * title row, an optional grouped caption row, a caption row and one row per record, carrying a row
 * index forward so several grids stack on one sheet. SetCellValue picks each cell's value type and
 * style from the column's .NET type name. The per-thread cached styles are rebuilt whenever a
 * different workbook is being written, and column widths grow from captions and minimums to the
 * longest value.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;
using System.Linq;
using System.Reflection;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using System.Text;
using System.Collections.Generic;

namespace Garlavex.Framework.Common
{
    /// <summary>
    /// Excel操作工具类
    /// </summary>
    public class ExcelUtil
    {
        /// <summary>
        /// Cached styles are shared across calls and reused only while they belong to the workbook
        /// being built; a new workbook gets fresh styles through IsBelongTo. Each thread keeps its
        /// own, so exports running at the same time do not take each other's styles.
        /// </summary>
        [ThreadStatic] private static HSSFCellStyle _TitleCellStyle;
        [ThreadStatic] private static HSSFCellStyle _HeadCellStyle;
        [ThreadStatic] private static HSSFCellStyle _StrCellStyle;
        [ThreadStatic] private static HSSFCellStyle _DateCellStyle;
        [ThreadStatic] private static HSSFCellStyle _NumberCellStyle;
        [ThreadStatic] private static HSSFCellStyle _DecimalCellStyle;

        /// <summary>
        /// Column types written as numbers; a custom style on such a column is aligned right.
        /// </summary>
        private static readonly string[] NumericTypes = { "Int16", "Int32", "Int64", "Byte", "Decimal", "Double" };

        /// <summary>
        /// Passes empty main-column, width and format dictionaries, so the layout is an optional
        /// title, one caption row and the data rows.
        /// </summary>
        public static MemoryStream Export(object dataSource, string strHeaderText, Dictionary<string, string> dcColumnInfo)
        {
            return Export(dataSource,
                          strHeaderText,
                          new Dictionary<string, string>(),
                          dcColumnInfo,
                          new Dictionary<string, int>(),
                          new Dictionary<string, string>());
        }

        /// <summary>
        /// Adds grouped captions; the keys of dcMainColumnInfo must be the same set as the keys of
        /// dcColumnInfo, or CheckColumns throws.
        /// </summary>
        public static MemoryStream Export(object dataSource, string strHeaderText, Dictionary<string, string> dcMainColumnInfo, Dictionary<string, string> dcColumnInfo)
        {
            return Export(dataSource,
                          strHeaderText,
                          dcMainColumnInfo,
                          dcColumnInfo,
                          new Dictionary<string, int>(),
                          new Dictionary<string, string>());
        }

        /// <summary>
        /// dcColWidth gives minimum widths in characters by column key; columns it lacks start at 0
        /// and take their width from captions and content.
        /// </summary>
        public static MemoryStream Export(object dataSource, string strHeaderText, Dictionary<string, string> dcColumnInfo, Dictionary<string, int> dcColWidth)
        {
            return Export(dataSource,
                          strHeaderText,
                          new Dictionary<string, string>(),
                          dcColumnInfo,
                          dcColWidth,
                          new Dictionary<string, string>());
        }

        /// <summary>
        /// Keys of dcColumnInfo choose and order the output columns, and its values are the caption
        /// texts. A dataSource that is neither a DataTable nor an ICollection leaves the sheet
        /// empty, but a workbook is still written and returned.
        /// </summary>
        public static MemoryStream Export(object dataSource, string strHeaderText, Dictionary<string, string> dcMainColumnInfo, Dictionary<string, string> dcColumnInfo, Dictionary<string, int> dcColWidth, Dictionary<string, string> dcFormat)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet();

            SetExcelFileAttribute(workbook);

            Dictionary<string, HSSFCellStyle> dcStyle = new Dictionary<string, HSSFCellStyle>();
            // Each format entry gets its own style, shared by every cell of that column. The
            // format text is registered as the style's data format, and SetCellValue reads it back
            // to detect Bool and Percent.
            foreach (var item in dcFormat)
            {
                HSSFCellStyle style = DataCellStyle(workbook, HorizontalAlignment.Left, item.Value);

                dcStyle.Add(item.Key, style);
            }

            if (dataSource is DataTable)
            {
                var dt = dataSource as DataTable;
                AddDataTable(workbook, sheet, strHeaderText, dt, dcMainColumnInfo, dcColumnInfo, dcColWidth, dcStyle);
            }
            else if (dataSource is ICollection)
            {
                var data = dataSource as ICollection;
                AddCollection(workbook, sheet, strHeaderText, data, dcMainColumnInfo, dcColumnInfo, dcColWidth, dcStyle);
            }

            // The caller owns the returned stream; rewinding it lets a reader start at the first
            // byte without seeking.
            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            ms.Flush();
            ms.Seek(0, SeekOrigin.Begin);

            return ms;
        }

        /// <summary>
        /// Grids are written one under another on a single sheet, each starting on the row after
        /// the previous grid ends, with no gap. Formats are built per grid, so the same key can
        /// carry different styles in different grids.
        /// </summary>
        public static MemoryStream Export(List<ExcelGrid> ltExcelGrid)
        {
            HSSFWorkbook workbook = new HSSFWorkbook();
            SetExcelFileAttribute(workbook);

            HSSFSheet sheet = (HSSFSheet)workbook.CreateSheet();
            int rowIndex = 0;
            foreach (var grid in ltExcelGrid)
            {
                Dictionary<string, HSSFCellStyle> dcStyle = new Dictionary<string, HSSFCellStyle>();
                foreach (var item in grid.ColumnFormats)
                {
                    HSSFCellStyle style = DataCellStyle(workbook, HorizontalAlignment.Left, item.Value);
                    dcStyle.Add(item.Key, style);
                }

                if (grid.Data is DataTable)
                {
                    var dt = grid.Data as DataTable;
                    // The returned index is the first free row, which is where the next grid
                    // starts.
                    rowIndex = AddDataTable(workbook, sheet, grid.Header, dt, grid.MainColumns, grid.Columns, grid.MinColumnWidths, dcStyle, rowIndex);
                }
                else if (grid.Data is ICollection)
                {
                    var data = grid.Data as ICollection;
                    rowIndex = AddCollection(workbook, sheet, grid.Header, data, grid.MainColumns, grid.Columns, grid.MinColumnWidths, dcStyle, rowIndex);
                }
            }

            MemoryStream ms = new MemoryStream();
            workbook.Write(ms);
            ms.Flush();
            ms.Seek(0, SeekOrigin.Begin);

            return ms;
        }

        /// <summary>
        /// Returns the index of the row after the last data row. Example from rowIndex 0 with a
        /// header, grouped captions and 3 rows: title at 0, grouped captions at 1, captions at 2,
        /// data at 3 to 5, returns 6.
        /// </summary>
        private static int AddDataTable(HSSFWorkbook workbook, HSSFSheet sheet, string header, DataTable dt,
                                        Dictionary<string, string> dcMainColumnInfo, Dictionary<string, string> dcColumnInfo,
                                        Dictionary<string, int> dcColWidth, Dictionary<string, HSSFCellStyle> dcStyle, int rowIndex = 0)
        {
            if (!string.IsNullOrEmpty(header))
            {
                AddHead(workbook, sheet, header, rowIndex, dcColumnInfo);
                rowIndex++;
            }

            //校验列名的正确性
            CheckColumns(dcMainColumnInfo, dcColumnInfo);

            // AddMainColumn fills lstMergeCol with the ungrouped columns, and AddColumn reads it
            // to merge those columns across both caption rows, so the two calls must run in this
            // order on adjacent rows.
            List<string> lstMergeCol = new List<string>();
            // rowIndex advances only when a grouped row was written, so AddColumn lands on the
            // next row, or on the same row when there are no groups.
            AddMainColumn(workbook, sheet, dcMainColumnInfo, lstMergeCol, ref rowIndex);
            AddColumn(workbook, sheet, dcColumnInfo, lstMergeCol, rowIndex);
            rowIndex++;

            // Widths start at each column's minimum and are raised below to the longest value
            // measured in code page 936 bytes, where ASCII characters count one byte and Chinese
            // characters two.
            int[] arrColWidth = GetColWidth(dcColumnInfo, dcColWidth);

            var columns = dt.Columns;
            foreach (DataRow row in dt.Rows)
            {
                HSSFRow dataRow = (HSSFRow)sheet.CreateRow(rowIndex);

                int cellIndex = 0;
                foreach (var col in dcColumnInfo)
                {
                    // Every key of dcColumnInfo must name a column of dt; the cell type comes from
                    // that column's DataType, not from the value.
                    DataColumn column = columns[col.Key];
                    HSSFCell newCell = (HSSFCell)dataRow.CreateCell(cellIndex);

                    string strValue = ConvertUtil.ToString(row[column], string.Empty);

                    HSSFCellStyle style = dcStyle.ContainsKey(col.Key) ? dcStyle[col.Key] : null;

                    SetCellValue(workbook, newCell, column.DataType.Name, strValue, style);

                    int length = Encoding.GetEncoding(936).GetBytes(strValue).Length;
                    arrColWidth[cellIndex] = (length > arrColWidth[cellIndex] ? length : arrColWidth[cellIndex]);

                    cellIndex++;
                }

                rowIndex++;
            }

            // With no rows only the caption-based widths from AddColumn remain.
            if (dt.Rows.Count > 0) AutoColumn(sheet, arrColWidth);
            return rowIndex;
        }

        /// <summary>
        /// Same layout as AddDataTable, but each key is read as a property of each item by
        /// reflection, and the type name comes from the property's declared type.
        /// </summary>
        private static int AddCollection(HSSFWorkbook workbook, HSSFSheet sheet, string header, ICollection data,
                                         Dictionary<string, string> dcMainColumnInfo, Dictionary<string, string> dcColumnInfo,
                                         Dictionary<string, int> dcColWidth, Dictionary<string, HSSFCellStyle> dcStyle, int rowIndex = 0)
        {
            if (!string.IsNullOrEmpty(header))
            {
                AddHead(workbook, sheet, header, rowIndex, dcColumnInfo);
                rowIndex++;
            }

            //校验列名的正确性
            CheckColumns(dcMainColumnInfo, dcColumnInfo);

            List<string> lstMergeCol = new List<string>();
            AddMainColumn(workbook, sheet, dcMainColumnInfo, lstMergeCol, ref rowIndex);
            AddColumn(workbook, sheet, dcColumnInfo, lstMergeCol, rowIndex);
            rowIndex++;

            int[] arrColWidth = GetColWidth(dcColumnInfo, dcColWidth);

            foreach (var item in data)
            {
                HSSFRow dataRow = (HSSFRow)sheet.CreateRow(rowIndex);

                int cellIndex = 0;
                Type type = item.GetType();
                foreach (string key in dcColumnInfo.Keys)
                {
                    HSSFCell newCell = (HSSFCell)dataRow.CreateCell(cellIndex);

                    // Reads the property named by key from this item, so items of different
                    // classes can share one list if they expose the same property names.
                    object value = type.InvokeMember(key, BindingFlags.GetProperty, null, item, null);

                    string typeName = "";
                    // Matched by exact name. A nullable property such as int? has the type name
                    // Nullable`1, so it falls to the default branch of SetCellValue and is written
                    // as text.
                    foreach (PropertyInfo pi in type.GetProperties())
                    {
                        if (pi.Name == key)
                        {
                            typeName = pi.PropertyType.Name;
                            break;
                        }
                    }
                    // A null property value becomes an empty string, which the numeric branches of
                    // SetCellValue write as 0 and the DateTime branch leaves blank.
                    string strValue = value == null ? string.Empty : value.ToString();

                    HSSFCellStyle style = dcStyle.ContainsKey(key) ? dcStyle[key] : null;

                    SetCellValue(workbook, newCell, typeName, strValue, style);

                    int length = Encoding.GetEncoding(936).GetBytes(strValue).Length;
                    arrColWidth[cellIndex] = (length > arrColWidth[cellIndex] ? length : arrColWidth[cellIndex]);

                    cellIndex++;
                }

                rowIndex++;
            }

            if (data.Count > 0) AutoColumn(sheet, arrColWidth);
            return rowIndex;
        }

        /// <summary>
        /// 设置Excel单元格的值
        /// </summary>
        /// <param name="workbook">单元格所在的工作簿</param>
        /// <param name="cell">Excel单元格</param>
        /// <param name="type">列的数据类型</param>
        /// <param name="value">要插入的值</param>
        /// <param name="customStyle">自定义的单元格格式</param>
        private static void SetCellValue(HSSFWorkbook workbook, HSSFCell cell, string type, string value, HSSFCellStyle customStyle)
        {
            // With a custom style all four variables hold the same object, shared by the whole
            // column, so it is aligned once by the column's type: numbers right, the rest left.
            HSSFCellStyle StrCellStyle = customStyle == null ? GetStrCellStyle(workbook) : customStyle;
            HSSFCellStyle NumberCellStyle = customStyle == null ? GetNumberCellStyle(workbook) : customStyle;
            HSSFCellStyle DateCellStyle = customStyle == null ? GetDateCellStyle(workbook) : customStyle;
            HSSFCellStyle DecimalCellStyle = customStyle == null ? GetDecimalCellStyle(workbook) : customStyle;

            // Without a custom style the cached shared styles are realigned on each call, so the
            // alignment they carry always matches their kind.
            if (customStyle == null)
            {
                StrCellStyle.Alignment = HorizontalAlignment.Left;
                NumberCellStyle.Alignment = HorizontalAlignment.Right;
                DateCellStyle.Alignment = HorizontalAlignment.Left;
                DecimalCellStyle.Alignment = HorizontalAlignment.Right;
            }
            else
            {
                customStyle.Alignment = NumericTypes.Contains(type) ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            }

            string formatValue = string.Empty;

            // Bool and Percent formats replace the value with text and switch the cell to the
            // shared text style, so these cells do not keep the column's custom style.
            if (customStyle != null)
            {
                var format = customStyle.GetDataFormatString();
                if (IsCustomFormat(format, value, out formatValue))
                {
                    cell.SetCellValue(formatValue);
                    cell.CellStyle = GetStrCellStyle(workbook);
                    return;
                }
            }

            // Type names are short .NET names, so any type not listed, including an empty name, is
            // written as text.
            switch (type)
            {
                case "String":
                    cell.SetCellValue(value);
                    cell.CellStyle = StrCellStyle;
                    break;
                case "DateTime":
                    DateTime dateV;
                    // An empty or unparsable value leaves the cell blank.
                    if (DateTime.TryParse(value, out dateV)) cell.SetCellValue(dateV);
                    cell.CellStyle = DateCellStyle;
                    break;
                case "Boolean":
                    var boolV = false;
                    // A value other than true or false, such as 1 or an empty string, parses as
                    // false.
                    bool.TryParse(value, out boolV);
                    cell.SetCellValue(boolV);
                    cell.CellStyle = StrCellStyle;
                    break;
                case "Int16":
                case "Int32":
                case "Int64":
                case "Byte":
                    // All integer types go through long; an empty or unparsable value is written
                    // as 0.
                    long intV = 0;
                    long.TryParse(value, out intV);
                    cell.SetCellValue(intV);
                    cell.CellStyle = NumberCellStyle;
                    break;
                case "Decimal":
                case "Double":
                    // Decimal is stored as a double, so digits beyond double precision are lost;
                    // an empty or unparsable value gives 0. With the default 0.00 format, 3.456
                    // displays as 3.46 while the cell keeps 3.456.
                    double doubV = 0;
                    double.TryParse(value, out doubV);
                    cell.SetCellValue(doubV);
                    cell.CellStyle = DecimalCellStyle;
                    break;
                case "DBNull":
                    cell.SetCellValue("");
                    cell.CellStyle = StrCellStyle;
                    break;
                default:
                    cell.SetCellValue(value);
                    cell.CellStyle = StrCellStyle;
                    break;
            }
        }

        /// <summary>
        /// Returns one slot per output column, in dcColumn's order, holding the minimum width in
        /// characters from dcColWidth, or 0 when absent. Keys of dcColWidth that are not columns
        /// are ignored.
        /// </summary>
        private static int[] GetColWidth(Dictionary<string, string> dcColumn, Dictionary<string, int> dcColWidth)
        {
            int[] arrColWidth = new int[dcColumn.Count];
            int colIndex = 0;
            foreach (var col in dcColumn)
            {
                if (dcColWidth.ContainsKey(col.Key))
                {
                    arrColWidth[colIndex] = dcColWidth[col.Key];
                }
                colIndex++;
            }
            return arrColWidth;
        }

        /// <summary>
        /// Writes the title into column 0 of a 30-point-high row and merges it across as many
        /// columns as dcColumns has.
        /// </summary>
        private static void AddHead(HSSFWorkbook workbook, HSSFSheet sheet, string header, int rowIndex, Dictionary<string, string> dcColumns)
        {
            HSSFRow headerRow = (HSSFRow)sheet.CreateRow(rowIndex);
            headerRow.HeightInPoints = 30;
            headerRow.CreateCell(0).SetCellValue(header);
            HSSFCellStyle titleStyle = GetTitleCellStyle(workbook);
            headerRow.GetCell(0).CellStyle = titleStyle;
            sheet.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, 0, dcColumns.Count - 1));
        }

        /// <summary>
        /// Writes the grouped caption row at rowIndex and advances rowIndex. With no main columns
        /// it writes nothing and leaves rowIndex and listMergeCol unchanged.
        /// </summary>
        private static void AddMainColumn(HSSFWorkbook workbook, HSSFSheet sheet, Dictionary<string, string> dcColumnInfo, List<string> listMergeCol, ref int rowIndex)
        {
            if (dcColumnInfo.Count == 0) return;

            HSSFRow inHeaderRow = (HSSFRow)sheet.CreateRow(rowIndex);
            HSSFCellStyle headStyle = GetHeadCellStyle(workbook);
            int cellIndex = 0;

            // Each run of adjacent columns of one group, in dictionary order, is keyed by its first
            // column's key; its count is the merge width. An ungrouped column is keyed by its own
            // key and later merged downwards in AddColumn.
            Dictionary<string, int> dcGroup = new Dictionary<string, int>();
            string runKey = null;
            foreach (var column in dcColumnInfo)
            {
                if (!string.IsNullOrEmpty(column.Value))
                {
                    // Only a caption equal to the current run's caption continues the run, so
                    // equal captions separated by another column start a new group.
                    if (runKey != null && dcColumnInfo[runKey] == column.Value)
                    {
                        dcGroup[runKey] += 1;
                    }
                    else
                    {
                        runKey = column.Key;
                        dcGroup[runKey] = 1;
                    }
                }
                else
                {
                    runKey = column.Key;
                    dcGroup[column.Key] = 1;
                    listMergeCol.Add(column.Key);
                }
            }

            // Example: A and B captioned Info, C empty and D captioned Cost give the groups A:2,
            // C:1 and D:1. Info is merged over columns 0 to 1, column 2 waits for its caption from
            // AddColumn, and Cost sits alone in column 3.
            foreach (var group in dcGroup)
            {
                ICell cell = inHeaderRow.CreateCell(cellIndex);
                cell.CellStyle = headStyle;
                // An ungrouped column's cell is filled from below; a group one column wide gets its
                // caption but no merge.
                if (!listMergeCol.Contains(group.Key)) cell.SetCellValue(dcColumnInfo[group.Key]);
                if (group.Value != 1)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, cellIndex, cellIndex + group.Value - 1));
                }
                cellIndex = cellIndex + group.Value;
            }

            rowIndex = rowIndex + 1;
        }

        /// <summary>
        /// 添加列
        /// </summary>
        private static void AddColumn(HSSFWorkbook workbook, HSSFSheet sheet, Dictionary<string, string> dcColumnInfo, List<string> listMergeCol, int rowIndex)
        {
            // A column listed in listMergeCol puts its caption in the cell above, which
            // AddMainColumn created, and merges that cell with the one below. A grouped layout
            // therefore needs this row directly under the main row.
            HSSFRow inHeaderRow = (HSSFRow)sheet.CreateRow(rowIndex);
            HSSFCellStyle headStyle = GetHeadCellStyle(workbook);
            int cellIndex = 0;

            foreach (var column in dcColumnInfo)
            {
                if (listMergeCol.Contains(column.Key))
                {
                    IRow row = sheet.GetRow(rowIndex - 1);
                    row.GetCell(cellIndex).SetCellValue(column.Value);
                    sheet.AddMergedRegion(new CellRangeAddress(rowIndex - 1, rowIndex, cellIndex, cellIndex));
                }
                else
                {
                    ICell cell = inHeaderRow.CreateCell(cellIndex);
                    cell.CellStyle = headStyle;
                    cell.SetCellValue(column.Value);
                }

                //Excel列表头自适应
                int length = Encoding.GetEncoding(936).GetBytes(column.Value).Length;
                // Twice the byte length, in 1/256 of a character; a column whose width an earlier
                // grid set is only widened. For example, a 4-byte caption gives 2048, which is 8
                // characters.
                if (sheet.Sheet.ColumnInfos.FindColumnInfo(cellIndex) == null || length * 2 * 256 > sheet.GetColumnWidth(cellIndex))
                {
                    sheet.SetColumnWidth(cellIndex, length * 2 * 256);
                }
                cellIndex++;
            }
        }

        /// <summary>
        /// 设置输出文件的属性
        /// </summary>
        /// <param name="workbook">要设置的HSSFWorkbook对象</param>
        private static void SetExcelFileAttribute(HSSFWorkbook workbook)
        {
            //手动创建属性信息
            DocumentSummaryInformation dsi = PropertySetFactory.CreateDocumentSummaryInformation();
            // Company, author, title and the other text properties are set empty, so the file
            // carries none of them; only the creation time is filled, from the local clock.
            dsi.Company = "";
            workbook.DocumentSummaryInformation = dsi;

            SummaryInformation si = PropertySetFactory.CreateSummaryInformation();
            si.Author = "";
            si.ApplicationName = "";
            si.LastAuthor = "";
            si.Comments = "";
            si.Title = "";
            si.Subject = "";
            si.CreateDateTime = DateTime.Now;
            workbook.SummaryInformation = si;
        }

        /// <summary>
        /// 检查excel列标题
        /// </summary>
        private static void CheckColumns(Dictionary<string, string> dicMainColumn, Dictionary<string, string> dicColumn)
        {
            // Compared only when groups exist. The keys of both dictionaries are sorted and joined
            // with commas, so order does not matter but the sets must match. Example: main keys
            // B,A and column keys A,B both give "A,B" and pass, while adding C to only one side
            // throws.
            if (dicMainColumn.Count > 0)
            {
                var arr1 = dicMainColumn.Select(o => o.Key).OrderBy(o => o);
                var arr2 = dicColumn.Select(o => o.Key).OrderBy(o => o);

                var str1 = string.Join(",", arr1);
                var str2 = string.Join(",", arr2);

                if (str1 != str2)
                {
                    throw new Exception("Excel主标题与子标题不对应");
                }
            }
        }

        /// <summary>
        /// Turns character widths into 1/256 units with one character of padding, caps them at 100
        /// characters and only widens columns. Example: a 14-byte longest value gives (14+1)*256 =
        /// 3840, which is 15 characters.
        /// </summary>
        private static void AutoColumn(HSSFSheet sheet, int[] arrColWidth)
        {
            const int maxWidth = 256 * 100;
            for (int i = 0; i < arrColWidth.Length; i++)
            {
                var length = (arrColWidth[i] + 1) * 256;
                var width = sheet.GetColumnWidth(i);
                if (length > width) sheet.SetColumnWidth(i, (length > maxWidth ? maxWidth : length));
            }
        }

        /// <summary>
        /// Each getter reuses its cached style while it belongs to this workbook, and otherwise
        /// builds a new one there, since HSSF styles are tied to the workbook that made them.
        /// Caption cells use 14-point bold, centred.
        /// </summary>
        private static HSSFCellStyle GetHeadCellStyle(HSSFWorkbook workbook)
        {
            if (_HeadCellStyle == null)
            {
                _HeadCellStyle = DataCellStyle(workbook, HorizontalAlignment.Center, string.Empty, 14, (short)FontBoldWeight.Bold);
            }
            else if (!IsBelongTo(workbook, _HeadCellStyle))
            {
                _HeadCellStyle = DataCellStyle(workbook, HorizontalAlignment.Center, string.Empty, 14, (short)FontBoldWeight.Bold);
            }

            return _HeadCellStyle;
        }

        private static HSSFCellStyle GetTitleCellStyle(HSSFWorkbook workbook)
        {
            if (_TitleCellStyle == null)
            {
                // Title cells use 20-point bold, centred.
                _TitleCellStyle = DataCellStyle(workbook, HorizontalAlignment.Center, string.Empty, 20, (short)FontBoldWeight.Bold);
            }
            else if (!IsBelongTo(workbook, _TitleCellStyle))
            {
                _TitleCellStyle = DataCellStyle(workbook, HorizontalAlignment.Center, string.Empty, 20, (short)FontBoldWeight.Bold);
            }

            return _TitleCellStyle;
        }

        private static HSSFCellStyle GetStrCellStyle(HSSFWorkbook workbook)
        {
            if (_StrCellStyle == null)
            {
                _StrCellStyle = DataCellStyle(workbook, HorizontalAlignment.Left, string.Empty);
            }
            else if (!IsBelongTo(workbook, _StrCellStyle))
            {
                _StrCellStyle = DataCellStyle(workbook, HorizontalAlignment.Left, string.Empty);
            }

            return _StrCellStyle;
        }

        private static HSSFCellStyle GetDateCellStyle(HSSFWorkbook workbook)
        {
            if (_DateCellStyle == null)
            {
                // The date pattern shows only when the DateTime branch wrote a parsed date; a
                // blank cell just carries the style.
                _DateCellStyle = DataCellStyle(workbook, HorizontalAlignment.Left, "yyyy-MM-dd hh:mm:ss");
            }
            else if (!IsBelongTo(workbook, _DateCellStyle))
            {
                _DateCellStyle = DataCellStyle(workbook, HorizontalAlignment.Left, "yyyy-MM-dd hh:mm:ss");
            }

            return _DateCellStyle;
        }

        private static HSSFCellStyle GetDecimalCellStyle(HSSFWorkbook workbook)
        {
            if (_DecimalCellStyle == null)
            {
                _DecimalCellStyle = DataCellStyle(workbook, HorizontalAlignment.Right, "0.00");
            }
            else if (!IsBelongTo(workbook, _DecimalCellStyle))
            {
                _DecimalCellStyle = DataCellStyle(workbook, HorizontalAlignment.Right, "0.00");
            }

            return _DecimalCellStyle;
        }

        private static HSSFCellStyle GetNumberCellStyle(HSSFWorkbook workbook)
        {
            if (_NumberCellStyle == null)
            {
                _NumberCellStyle = DataCellStyle(workbook, HorizontalAlignment.Right, string.Empty);
            }
            else if (!IsBelongTo(workbook, _NumberCellStyle))
            {
                _NumberCellStyle = DataCellStyle(workbook, HorizontalAlignment.Right, string.Empty);
            }

            return _NumberCellStyle;
        }

        /// <summary>
        /// Creates a new style and a new font in the workbook on every call, both centred
        /// vertically. An empty format keeps the default data format. Font size is in points, 10 by
        /// default, and weight stays 0 unless a bold weight is passed.
        /// </summary>
        private static HSSFCellStyle DataCellStyle(HSSFWorkbook workbook, HorizontalAlignment horizontal, string format, short fontSize = 10, short fontWeight = 0)
        {
            HSSFCellStyle DataStyle = (HSSFCellStyle)workbook.CreateCellStyle();

            if (!string.IsNullOrEmpty(format))
            {
                HSSFDataFormat customFormat = (HSSFDataFormat)workbook.CreateDataFormat();
                DataStyle.DataFormat = customFormat.GetFormat(format);
            }

            DataStyle.Alignment = horizontal;
            DataStyle.VerticalAlignment = VerticalAlignment.Center;
            HSSFFont font = (HSSFFont)workbook.CreateFont();
            font.FontHeightInPoints = fontSize;
            font.Boldweight = fontWeight;
            DataStyle.SetFont(font);

            return DataStyle;
        }

        /// <summary>
        /// 判断单元格格式所属的工作簿
        /// </summary>
        private static bool IsBelongTo(HSSFWorkbook workbook, HSSFCellStyle style)
        {
            // VerifyBelongsToWorkbook throws when the style was made by another workbook, and any
            // exception here counts as not belonging.
            try
            {
                style.VerifyBelongsToWorkbook(workbook);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only for the Bool and Percent formats, with formatValue holding the text to
        /// show; any other format returns false with an empty formatValue, leaving typed writing to
        /// SetCellValue. For Bool, "1" shows a check mark and any other value empty text.
        /// </summary>
        private static bool IsCustomFormat(string format, string value, out string formatValue)
        {
            formatValue = string.Empty;
            bool result = true;
            switch (format)
            {
                case "Bool":
                    if (value == "1") formatValue = "√";
                    break;
                case "Percent":
                    // If value converts to 12.345, rounding away from zero to two places gives
                    // 12.35, so the cell shows 12.35%.
                    formatValue = string.Format("{0}%", Math.Round(ConvertUtil.ToDecimal(value, 0), 2, MidpointRounding.AwayFromZero));
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }
    }

    /// <summary>
    /// Excel文件格式对象
    /// </summary>
    public class ExcelGrid
    {
        /// <summary>
        /// All dictionaries start empty, so Export can walk ColumnFormats and pass the others
        /// without null checks. Header and Data stay null: a null Header skips the title row, and a
        /// null Data adds nothing for this grid.
        /// </summary>
        public ExcelGrid()
        {
            Columns = new Dictionary<string, string>();
            MainColumns = new Dictionary<string, string>();
            MinColumnWidths = new Dictionary<string, int>();
            ColumnFormats = new Dictionary<string, string>();
        }

        /// <summary>
        /// 表头标题
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// 列名字典，Key为英文列名，Value为中文列名
        /// </summary>
        public Dictionary<string, string> Columns { get; set; }

        /// <summary>
        /// 主列名字典，Key为英文列名，Value为中文列名
        /// </summary>
        public Dictionary<string, string> MainColumns { get; set; }

        /// <summary>
        /// 最小列宽字典，Key为列名，Value为字符数
        /// </summary>
        public Dictionary<string, int> MinColumnWidths { get; set; }

        /// <summary>
        /// 列格式的字典
        /// </summary>
        public Dictionary<string, string> ColumnFormats { get; set; }

        /// <summary>
        /// 数据源
        /// </summary>
        public object Data { get; set; }
    }
}
