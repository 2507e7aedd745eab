/*
 * Loads an .xlsx template into memory, lets SheetAbs subclasses fill its sheets, and writes the
 * result to a stream. The template file is only read in the constructor and closed at once, so
 * every change stays in the in-memory workbook. Call AddSheet2 for each sheet before ExportExcel.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace ZENDARIX.Project.Utils.ExportExcel.ExportExcelCore
{
    /// <summary>
    /// 按 Excel 模板导出
    /// </summary>
    public class ExportExcelAbs
    {
        private readonly IWorkbook _workbook;

        /// <param name="fileName">导出的文件名，文件由调用方写出</param>
        /// <param name="templatePath">模板路径</param>
        public ExportExcelAbs(string fileName, string templatePath)
        {
            using (var stream = File.OpenRead(templatePath))
            {
                _workbook = new XSSFWorkbook(stream);
            }
        }

        /// <summary>
        /// 模板的第 sheetIndex 个工作表改名为 sheetName 并交给 sheet 填充：
        /// sheet 声明了几个列表属性，SetData2 就依次以 1..n 调用几次，最后删除未使用的模板行
        /// </summary>
        /// <param name="cover">true覆盖 false填充</param>
        public void AddSheet2(SheetAbs sheet, string sheetName, int sheetIndex, bool cover)
        {
            _workbook.SetSheetName(sheetIndex, sheetName);
            sheet.Sheet = _workbook.GetSheetAt(sheetIndex);
            sheet.Cover = cover;
            // Only properties declared on the subclass itself count, and a list is any non-string
            // IEnumerable. Example: a sheet with List<A> and List<B> gets SetData2(1), then
            // SetData2(2), and then the leftover template rows for A and B are removed.
            var itemTypes = sheet.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .Where(p => SheetAbs.IsList(p.PropertyType))
                .Select(p => p.PropertyType.GetGenericArguments()[0])
                .ToList();
            for (var i = 1; i <= itemTypes.Count; i++)
            {
                sheet.SetData2(i);
            }
            // Removal comes after all filling, because rows are found by their placeholders and
            // the template must still be there while items are inserted.
            foreach (var itemType in itemTypes)
            {
                sheet.RemoveTemplateRow(itemType);
            }
        }

        public MemoryStream ExportExcel()
        {
            var stream = new MemoryStream();
            // The true argument leaves the stream open after writing, and rewinding it lets the
            // caller read from the start.
            _workbook.Write(stream, true);
            stream.Position = 0;
            return stream;
        }
    }
}
