/*
 * The same link as PR_ProjectContacts, but it points at a PR_ProjectHistory snapshot instead of a
 * live project.
 */
namespace ZENDARIX.Project.Dtos.世达
{
    /// <summary>
    /// 项目联系人历史
    /// </summary>
    public class PR_ProjectContactsHistory
    {
        public decimal? IdProjectHistory { get; set; }
        public decimal? IdContacts { get; set; }
        public decimal? IdContactsFunction { get; set; }
    }
}
