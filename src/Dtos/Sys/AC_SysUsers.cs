/*
 * User row; GetIsAdmin joins UserName to OR_Person.PsnNum.
 */
namespace ZENDARIX.Project.Dtos.Sys
{
    /// <summary>
    /// 系统用户，UserName 为人员编号
    /// </summary>
    public class AC_SysUsers
    {
        public decimal Id { get; set; }
        public string UserName { get; set; }
    }
}
