/*
 * Extra person data keyed by the string UserId, holding a SalesArea.
 */
namespace ZENDARIX.Project.Dtos.世达补录
{
    /// <summary>
    /// 人员扩展，UserId 为人员编号
    /// </summary>
    public class OR_PersonExtension
    {
        public string UserId { get; set; }
        public string SalesArea { get; set; }
    }
}
