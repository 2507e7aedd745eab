/*
 * Fills one template worksheet by plain text substitution. ReplaceSheetData swaps {Property}
 * placeholders in string cells for an object's values. InsertListRow writes one list item per
 * call, based on the row whose cells name that item type's properties. The first InsertListRow for
 * a type snapshots that row, and later calls reuse the snapshot, so a template row that was
 * overwritten or moved is never searched for again. ExportExcelAbs.AddSheet2 sets Sheet and Cover,
 * calls SetData2 once per list, and then calls RemoveTemplateRow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NPOI.SS.UserModel;
using ZENDARIX.Project.Utils.ExportExcel.ExportExcelModels;

namespace ZENDARIX.Project.Utils.ExportExcel.ExportExcelCore
{
    /// <summary>
    /// 模板中的一个工作表：单元格里的“{属性名}”由数据替换，列表按模板行逐行写入
    /// </summary>
    public abstract class SheetAbs
    {
        /// <summary>
        /// Snapshot of one template row. Written counts the items already output for the type, so
        /// the next item goes to RowIndex + Written.
        /// </summary>
        private class TemplateRow
        {
            public int RowIndex;
            public float Height;
            public List<Tuple<int, string, ICellStyle>> Cells;
            public int Written;
        }

        /// <summary>
        /// One snapshot per item type, kept for the life of this sheet object.
        /// </summary>
        private readonly Dictionary<Type, TemplateRow> _templateRows = new Dictionary<Type, TemplateRow>();
        /// <summary>
        /// Wrap-text copies keyed by the source style's index, so each source style is cloned at
        /// most once and the workbook's style count does not grow with every row.
        /// </summary>
        private readonly Dictionary<short, ICellStyle> _wrapStyles = new Dictionary<short, ICellStyle>();

        internal ISheet Sheet { get; set; }

        /// <summary>
        /// true 从模板行起向下覆盖写入；false 在模板行上方插入，下面的行下移
        /// </summary>
        internal bool Cover { get; set; }

        public abstract void SetData();

        /// <summary>
        /// AddSheet2 calls this with 1 through the number of list properties; the index is the only
        /// thing it passes to say which list to fill.
        /// </summary>
        public abstract void SetData2(int index);

        /// <summary>
        /// 用对象的非列表属性替换表中所有“{属性名}”，null 替换为空
        /// </summary>
        public void ReplaceSheetData(object data)
        {
            // Scans every string cell, including list template rows. A placeholder such as {Name}
            // that exists both on data and on a list item type is therefore filled in the template
            // row as well.
            var values = Placeholders(data);
            foreach (var cell in StringCells())
            {
                var text = Fill(cell.StringCellValue, values);
                if (text != cell.StringCellValue)
                {
                    cell.SetCellValue(text);
                }
            }
        }

        /// <summary>
        /// 按含有该项占位符的模板行写入一行，沿用模板行的单元格样式
        /// </summary>
        public void InsertListRow(object item, RangeStyleSetting style = null)
        {
            var template = GetTemplateRow(item.GetType());
            var values = Placeholders(item);
            // Example: with the template at row 5, the third item (Written = 2) goes to row 7.
            var rowIndex = template.RowIndex + template.Written;
            // Insert mode shifts the template row and everything below it down one row before
            // writing, so the template stays beneath the written rows and keeps its placeholders.
            // Cover mode writes the first item over the template row itself and later items over
            // the rows below it.
            if (!Cover)
            {
                Sheet.ShiftRows(rowIndex, Sheet.LastRowNum, 1, true, false);
            }
            // In cover mode the target row may not exist yet, for example past the sheet's last
            // row, so it is created.
            var row = Sheet.GetRow(rowIndex) ?? Sheet.CreateRow(rowIndex);
            foreach (var templateCell in template.Cells)
            {
                // Only columns in the snapshot are written; other cells of an overwritten row keep
                // their old content.
                var cell = row.GetCell(templateCell.Item1) ?? row.CreateCell(templateCell.Item1);
                // Template cells that were not strings were snapshotted with null text, so they
                // are written as a null string rather than the template's number or formula.
                cell.CellStyle = style != null && style.WrapText ? WrapStyle(templateCell.Item3) : templateCell.Item3;
                cell.SetCellValue(templateCell.Item2 == null ? null : Fill(templateCell.Item2, values));
            }
            // Any non-null style takes its height from RowHeight, even its default of 0; only a
            // null style keeps the template row's height.
            row.HeightInPoints = style != null ? style.RowHeight : template.Height;
            template.Written++;
        }

        /// <summary>
        /// 删除仍带有该项占位符的模板行（未使用的模板行）
        /// </summary>
        internal void RemoveTemplateRow(Type itemType)
        {
            // Removes only the first row that still holds one of the type's placeholders. In cover
            // mode the template was overwritten, so usually nothing is found and the method
            // returns.
            var row = FindRow(itemType);
            if (row == null)
            {
                return;
            }
            var rowIndex = row.RowNum;
            Sheet.RemoveRow(row);
            // Rows below the removed one move up, so no blank line is left behind. If the removed
            // row was the last row, nothing is shifted.
            if (rowIndex < Sheet.LastRowNum)
            {
                Sheet.ShiftRows(rowIndex + 1, Sheet.LastRowNum, -1, true, false);
            }
        }

        internal static bool IsList(Type type)
        {
            // Strings are IEnumerable<char>, so they are excluded here to keep text properties
            // usable as placeholders.
            return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);
        }

        private TemplateRow GetTemplateRow(Type itemType)
        {
            if (!_templateRows.TryGetValue(itemType, out var template))
            {
                var row = FindRow(itemType) ?? throw new InvalidOperationException("模板中没有 " + itemType.Name + " 的行");
                // Throws InvalidOperationException when no string cell names any property of the
                // type. The snapshot keeps each cell's column, text (string cells only) and style,
                // so later writes do not depend on the template row staying in place.
                template = new TemplateRow
                {
                    RowIndex = row.RowNum,
                    Height = row.HeightInPoints,
                    Cells = row.Cells.Select(c => Tuple.Create(c.ColumnIndex, c.CellType == CellType.String ? c.StringCellValue : null, c.CellStyle)).ToList()
                };
                _templateRows[itemType] = template;
            }
            return template;
        }

        private IRow FindRow(Type itemType)
        {
            // A row matches when any string cell contains any {Property} key of the type, scanning
            // top to bottom and left to right. The first hit wins, so two item types that share a
            // property name can resolve to the same row.
            var keys = itemType.GetProperties().Select(p => "{" + p.Name + "}").ToList();
            return StringCells().FirstOrDefault(c => keys.Any(k => c.StringCellValue.Contains(k)))?.Row;
        }

        private IEnumerable<ICell> StringCells()
        {
            // Rows that do not exist (GetRow returns null) are skipped.
            for (var i = Sheet.FirstRowNum; i <= Sheet.LastRowNum; i++)
            {
                foreach (var cell in Sheet.GetRow(i)?.Cells ?? new List<ICell>())
                {
                    if (cell.CellType == CellType.String)
                    {
                        yield return cell;
                    }
                }
            }
        }

        private ICellStyle WrapStyle(ICellStyle style)
        {
            if (!_wrapStyles.TryGetValue(style.Index, out var wrapStyle))
            {
                // The clone copies the source style's formatting, and only wrapping is switched
                // on.
                wrapStyle = Sheet.Workbook.CreateCellStyle();
                wrapStyle.CloneStyleFrom(style);
                wrapStyle.WrapText = true;
                _wrapStyles[style.Index] = wrapStyle;
            }
            return wrapStyle;
        }

        private static Dictionary<string, string> Placeholders(object data)
        {
            // Every non-list public property becomes a key. Values are converted with the current
            // culture and null becomes empty text; for example a decimal 12.50 gives "12.50".
            return data.GetType().GetProperties().Where(p => !IsList(p.PropertyType))
                .ToDictionary(p => "{" + p.Name + "}", p => Convert.ToString(p.GetValue(data)) ?? "");
        }

        private static string Fill(string text, Dictionary<string, string> values)
        {
            // Matching is ordinal and case-sensitive, so {name} does not match Name. Keys are
            // applied one after another to the changing text, so a value that itself contains
            // another {Key} can be replaced by a later key.
            foreach (var value in values)
            {
                text = text.Replace(value.Key, value.Value);
            }
            return text;
        }
    }
}
