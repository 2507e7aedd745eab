namespace ZENDARIX.Project.Dtos.世达
{
    /// <summary>
    /// 项目历史：每个阶段一份项目快照，其余列与 PR_Project 相同
    /// </summary>
    public class PR_ProjectHistory : PR_Project
    {
        public decimal? IdProject { get; set; }
    }
}
