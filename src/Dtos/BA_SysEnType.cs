/*
 * Enumeration type row: an Id with Name and Describe text.
 */
namespace ZENDARIX.Project.Dtos
{
    /// <summary>
    /// 枚举类型
    /// </summary>
    public class BA_SysEnType
    {
        public decimal Id { get; set; }
        public string Name { get; set; }
        public string Describe { get; set; }
    }
}
