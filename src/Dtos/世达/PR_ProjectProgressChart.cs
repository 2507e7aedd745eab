/*
 * Progress entry by one person on one project. Date is a string, so ordering by it sorts the text
 * unless it is parsed first.
 */
namespace ZENDARIX.Project.Dtos.世达
{
    /// <summary>
    /// 项目进度
    /// </summary>
    public class PR_ProjectProgressChart
    {
        public decimal? IdProject { get; set; }
        public decimal? IdPerson { get; set; }
        public string Date { get; set; }
        public string Task { get; set; }
        public decimal? FinishNumber { get; set; }
        public string Memo { get; set; }
    }
}
