/*
 * Standard task text defined for a combination of BuId, IdType and IdStage.
 */
namespace Ralrolix.OS.Dtos
{
    /// <summary>
    /// 阶段标准任务
    /// </summary>
    public class DV_StageTask
    {
        public decimal Id { get; set; }
        public decimal? BuId { get; set; }
        public decimal? IdType { get; set; }
        public decimal? IdStage { get; set; }
        public string Task { get; set; }
    }
}
