/*
 * Project row. Most references to other rows are nullable decimal ids. IdTerminalLevel,
 * IdDealerStr and IdProjectPersonStr are strings instead, so they cannot be compared directly with
 * decimal keys. PR_ProjectHistory derives from this class, so a property added here also appears
 * on every history snapshot.
 */
namespace ZENDARIX.Project.Dtos.世达
{
    /// <summary>
    /// 项目
    /// </summary>
    public class PR_Project
    {
        public decimal Id { get; set; }
        public string ProjectName { get; set; }
        public decimal? BuId { get; set; }
        public decimal? IdTerminalCustomer { get; set; }
        public string IdTerminalLevel { get; set; }
        public string IdDealerStr { get; set; }
        public string IdProjectPersonStr { get; set; }
        public decimal? IdStage { get; set; }
        public decimal? IdProjectType { get; set; }
        public decimal? IdCooperateType { get; set; }
        public decimal? TargetAmount { get; set; }
        public decimal? Possibility { get; set; }
        public string KeyDemand { get; set; }
        public string KeyFactor { get; set; }
        public string SuccessCause { get; set; }
        public string PauseCause { get; set; }
        public string FailCause { get; set; }
    }
}
