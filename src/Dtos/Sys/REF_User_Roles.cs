/*
 * Link row pairing an AC_SysUsers id with an AC_SysRoles id.
 */
namespace ZENDARIX.Project.Dtos.Sys
{
    /// <summary>
    /// 用户角色关系
    /// </summary>
    public class REF_User_Roles
    {
        public decimal IdSysUsers { get; set; }
        public decimal IdSysRoles { get; set; }
    }
}
