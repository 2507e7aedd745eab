/*
 * Visit record row. IdCreater holds the creating person's id and is the field the IdCreater In
 * condition from DataControlMethod filters on. Creater is a separate text value, and VisitTime is
 * kept as a string.
 */
namespace Ralrolix.OS.Dtos
{
    /// <summary>
    /// 拜访记录
    /// </summary>
    public class DV_DayVisitRecord
    {
        public decimal? IdProject { get; set; }
        public decimal? IdVisitStage { get; set; }
        public decimal? IdVisitType { get; set; }
        public decimal? VisitState { get; set; }
        public string VisitTime { get; set; }
        public string VisitResult { get; set; }
        public decimal? OrderAmount { get; set; }
        public string Creater { get; set; }
        public decimal? IdCreater { get; set; }
        public string Memo { get; set; }
    }
}
