/*
 * Customer row; the condition from GetCustomerPerm filters these rows by comparing IdCreater with
 * the allowed person ids.
 */
using System;

namespace ZENDARIX.Project.Dtos.世达
{
    /// <summary>
    /// 客户
    /// </summary>
    public class CUS_Customer
    {
        public decimal Id { get; set; }
        public string CompanyName { get; set; }
        public decimal? City { get; set; }
        public decimal? SalesRepresentativer { get; set; }
        public decimal? CustomerTypeId { get; set; }
        public decimal? IdCreater { get; set; }
        public DateTime? CreateTime { get; set; }
    }
}
