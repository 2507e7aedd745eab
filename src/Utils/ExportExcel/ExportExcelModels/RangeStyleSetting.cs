namespace ZENDARIX.Project.Utils.ExportExcel.ExportExcelModels
{
    /// <summary>
    /// 插入列表行时的样式
    /// </summary>
    public class RangeStyleSetting
    {
        /// <summary>
        /// 单元格自动换行
        /// </summary>
        public bool WrapText { get; set; }

        /// <summary>
        /// 行高（磅）
        /// </summary>
        public int RowHeight { get; set; }
    }
}
