/*
 * Holds a qudaoCust string paired with a qudaoSales string.
 */
namespace Ralrolix.OS.Dtos.ExportProjectDto
{
    /// <summary>
    /// 渠道商及其销售代表
    /// </summary>
    public class qudaoSalesModel
    {
        public string qudaoCust { get; set; }
        public string qudaoSales { get; set; }
    }
}
