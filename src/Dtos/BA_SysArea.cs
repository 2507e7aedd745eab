/*
 * Area row whose Id, Name, LevelType and MergerName columns are filled by column name.
 */
namespace ZENDARIX.Project.Dtos
{
    /// <summary>
    /// 行政区域
    /// </summary>
    public class BA_SysArea
    {
        public decimal Id { get; set; }
        public string Name { get; set; }
        public int LevelType { get; set; }
        public string MergerName { get; set; }
    }
}
