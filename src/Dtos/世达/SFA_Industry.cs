/*
 * Industry row: an Id and its IndustryName.
 */
namespace ZENDARIX.Project.Dtos.世达
{
    /// <summary>
    /// 行业
    /// </summary>
    public class SFA_Industry
    {
        public decimal Id { get; set; }
        public string IndustryName { get; set; }
    }
}
