using Microsoft.AspNetCore.Authorization;

namespace Ralrolix.AppBase.Filters
{
    /// <summary>
    /// 接口的身份验证：请求须带有效的 Bearer 令牌，令牌的用户名（User.Identity.Name）是人员编号 PsnNum
    /// </summary>
    public class HHAuthIdentityAttribute : AuthorizeAttribute
    {
    }
}
