/*
 * Visit stage row: an Id and its Name.
 */
namespace Ralrolix.OS.Dtos
{
    /// <summary>
    /// 拜访阶段
    /// </summary>
    public class DV_VisitStage
    {
        public decimal Id { get; set; }
        public string Name { get; set; }
    }
}
