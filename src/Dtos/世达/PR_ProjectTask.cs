/*
 * Completion state of one stage task on one project. IsFinish is nullable, so an unset row is
 * neither finished nor unfinished.
 */
namespace ZENDARIX.Project.Dtos.世达
{
    /// <summary>
    /// 项目阶段任务完成情况
    /// </summary>
    public class PR_ProjectTask
    {
        public decimal? IdProject { get; set; }
        public decimal? IdStage { get; set; }
        public decimal? IdTask { get; set; }
        public bool? IsFinish { get; set; }
        public string Memo { get; set; }
    }
}
