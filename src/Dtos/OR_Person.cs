/*
 * Person row; GetDayPersonList follows IdSuperior from each superior down to collect subordinates.
 */
using System;

namespace ZENDARIX.Project.Dtos
{
    /// <summary>
    /// 人员
    /// </summary>
    public class OR_Person
    {
        public decimal Id { get; set; }
        public string Name { get; set; }
        public string PsnNum { get; set; }
        public DateTime? LeaveDate { get; set; }
        public decimal? IdSuperior { get; set; }
    }
}
