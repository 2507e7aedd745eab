/*
 * Contact row holding a name and mobile phone under a decimal Id.
 */
namespace ZENDARIX.Project.Dtos.世达
{
    /// <summary>
    /// 联系人
    /// </summary>
    public class CUS_Contacts
    {
        public decimal Id { get; set; }
        public string Name { get; set; }
        public string MobilePhone { get; set; }
    }
}
