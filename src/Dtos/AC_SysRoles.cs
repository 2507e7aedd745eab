/*
 * Role row; GetIsAdmin matches its Name against 管理员 through REF_User_Roles.
 */
namespace ZENDARIX.Project.Dtos
{
    /// <summary>
    /// 系统角色
    /// </summary>
    public class AC_SysRoles
    {
        public decimal Id { get; set; }
        public string Name { get; set; }
        public string RoleGroup { get; set; }
        public string BuName { get; set; }
    }
}
