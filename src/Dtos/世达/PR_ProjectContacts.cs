/*
 * Link row from a project to a contact, with the contact's function as a further id.
 */
namespace ZENDARIX.Project.Dtos.世达
{
    /// <summary>
    /// 项目联系人
    /// </summary>
    public class PR_ProjectContacts
    {
        public decimal? IdProject { get; set; }
        public decimal? IdContacts { get; set; }
        public decimal? IdContactsFunction { get; set; }
    }
}
