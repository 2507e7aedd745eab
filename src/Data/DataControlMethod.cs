/*
 * Works out whose records a person may see. GetDayPersonList walks OR_Person downward from one
 * person through IdSuperior, and ConvertDynamicPermissions turns the resulting ids into an In
 * condition on IdCreater for a SqlSugar query. GetCustomerPerm and DynamicPermissions both build
 * on that subordinate set from idPerson alone. GetIsAdmin is a separate role lookup done with raw
 * SQL.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using ZENDARIX.Dingtalk.Core;
using ZENDARIX.Project.Dtos;

namespace ZENDARIX.Project.Data
{
    /// <summary>
    /// 数据权限：非管理员只能看到本人及下属（逐级按 IdSuperior）创建的数据
    /// </summary>
    public class DataControlMethod
    {
        /// <summary>
        /// 人员的登录名（AC_SysUsers.UserName = OR_Person.PsnNum）是否拥有“管理员”角色
        /// </summary>
        public static bool GetIsAdmin(decimal idPerson)
        {
            var db = AllCore.sqlContext;
            // COUNT(*) returns exactly one row, so First() reads the number of matching role
            // links. Any count above zero gives true, including a user linked to the role more
            // than once.
            var count = db.Ado.SqlQuery<long>(
                "SELECT COUNT(*) FROM OR_Person p JOIN AC_SysUsers u ON u.UserName = p.PsnNum JOIN REF_User_Roles r ON r.IdSysUsers = u.Id JOIN AC_SysRoles s ON s.Id = r.IdSysRoles WHERE p.Id = @IdPerson AND s.Name = @RoleName",
                new { IdPerson = idPerson, RoleName = "管理员" });
            return count.First() > 0;
        }

        /// <summary>
        /// 本人及所有下属的人员主键；无此人员时为空
        /// </summary>
        public static List<decimal> GetDayPersonList(decimal idPerson)
        {
            // Loads every person once and expands the tree in memory, so there is no query per
            // level.
            var persons = AllCore.sqlContext.Queryable<OR_Person>().ToList();
            var result = persons.Where(w => w.Id == idPerson).Select(s => s.Id).ToList();
            // result grows while it is being iterated, which gives a breadth-first walk. Example:
            // 2 and 3 report to 1, and 4 reports to 2. Starting at 1 gives [1]; i=0 adds 2 and 3,
            // i=1 adds 4, and the remaining steps add nothing, so the result is [1,2,3,4]. The
            // Contains check keeps a cycle in IdSuperior from looping forever. An unknown id
            // leaves result empty, so the loop never runs.
            for (var i = 0; i < result.Count; i++)
            {
                result.AddRange(persons.Where(w => w.IdSuperior == result[i] && !result.Contains(w.Id)).Select(s => s.Id).ToList());
            }
            return result;
        }

        /// <summary>
        /// 客户权限：创建人在本人及下属之中
        /// </summary>
        public static List<IConditionalModel> GetCustomerPerm(string userName, decimal idPerson, ControllerBase controller, bool isAdmin)
        {
            return ConvertDynamicPermissions(GetDayPersonList(idPerson));
        }

        /// <summary>
        /// 菜单（拜访记录为 15）的权限人员
        /// </summary>
        public static List<decimal> DynamicPermissions(string userName, decimal idPerson, int menuId, ControllerBase controller, ref bool isAdmin)
        {
            return GetDayPersonList(idPerson);
        }

        /// <summary>
        /// 权限人员转为创建人条件；无人员时不给条件
        /// </summary>
        public static List<IConditionalModel> ConvertDynamicPermissions(List<decimal> idPersonList)
        {
            var list = new List<IConditionalModel>();
            // Example: ids [1,2,3] give FieldValue "1,2,3". An empty list returns no condition, so
            // a query given it is not filtered by creator at all.
            if (idPersonList.Count > 0)
            {
                list.Add(new ConditionalModel { FieldName = "IdCreater", ConditionalType = ConditionalType.In, FieldValue = string.Join(",", idPersonList) });
            }
            return list;
        }
    }
}
