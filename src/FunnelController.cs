/*
 * Serves the sales-funnel statistics API. Some endpoints fill dropdowns (business units, persons,
 * sales areas, provinces, role names), and two funnel endpoints count customers and completed
 * visits per stage. The dropdown values feed back into TerminalVisitFunnelreq: business-unit ids
 * are role ids, province ids are area ids, area strings are sales areas and person ids are person
 * keys. Both funnel endpoints resolve the login to a person key with GetIdPerson, check admin
 * status and apply customer and visit permissions. They then turn each optional filter into a set
 * of creator person ids and narrow customers and visits by creator. Every endpoint except
 * GetSaleAreaList catches exceptions, logs the message and returns a failure result instead of
 * throwing.
 */
using ZENDARIX.Project.Dtos;
using ZENDARIX.Project.Dtos.Sys;
using ZENDARIX.Project.Dtos.世达;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Ralrolix.AppBase.Dtos.ResDtos;
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrolix.AppBase.Filters;
using SqlSugar;
using ZENDARIX.Project.Dtos.世达补录;
using Ralrolix.OS.Dtos;
using ZENDARIX.Project.UtilsTwo;
using ZENDARIX.Dingtalk.Core;
using ZENDARIX.Project.Data;
using Ralrolix.OS.WebApi;






namespace Ralrolix.OS.WebApi
{
     /// <summary>
     /// Every action runs under HHAuthIdentity, and GetIdPerson and the permission helpers read
     /// User.Identity.Name, so the actions need an authenticated login name.
     /// </summary>
     [Route("api/Funnel")]
    [ApiController]
    [HHAuthIdentity]
    public class FunnelController : ControllerBase
    {
        #region 漏斗数据统计
        /// <summary>
        /// Filter input shared by both funnel endpoints. Each list is optional: a null or empty
        /// list skips its filter, and all supplied filters are combined with AND on the record's
        /// creator.
        /// </summary>
        public class TerminalVisitFunnelreq
        {
            /// <summary>
            /// Date text without a time part. The funnels append " 00:00:00" and convert it in
            /// memory with Convert.ToDateTime, so text it cannot parse makes the request fail.
            /// </summary>
            public string starttime { get; set; }
            /// <summary>
            /// Date text without a time part. " 23:59:59" is appended on the database side, so
            /// records from the whole end day are included.
            /// </summary>
            public string endtime { get; set; }
            /// <summary>
            /// 省份
            /// </summary>
            public List<decimal> ProvinceList { get; set; }
            /// <summary>
            /// 销售区域
            /// </summary>
            public List<string> AreaList { get; set; }    
            /// <summary>
            /// 人员选择列表
            /// </summary>
            public List<decimal> PersonIdlist { get; set; } 
            /// <summary>
            /// 事业部
            /// </summary>
            public List<decimal> buId { get; set; }
        }
        /// <summary>
        /// Funnel result. visitresult holds the stage labels, and cuscount holds one count per
        /// label at the same index: index 0 is a customer count and the later entries are visit
        /// counts.
        /// </summary>
        public class TerminalVisitFunnelret
        {
            /// <summary>
            /// 销售阶段X轴
            /// </summary>
            public List<string> visitresult { get; set; }
            /// <summary>
            /// 终端数量
            /// </summary>
            public List<int> cuscount { get; set; }
            /// <summary>
            /// 拜访数量
            /// </summary>
            public long visitcount { get; set; }
            /// <summary>
            /// 订单金额
            /// </summary>
            public decimal? ordermoney { get; set; }
        }

        #endregion
        #region 私有方法
        /// <summary>
        /// Maps the login name to OR_Person.Id by matching PsnNum. Returns 0 when no person
        /// matches, because FirstOrDefault on decimal yields 0.
        /// </summary>
        public decimal GetIdPerson()
        {
            var db = AllCore.sqlContext;
            var idlist = db.Ado.SqlQuery<decimal>("SELECT Id FROM  OR_Person WHERE PsnNum = @PsnNum", new { PsnNum = User.Identity.Name });
            return idlist.FirstOrDefault();
        }
        #endregion
        /// <summary>
        /// 漏斗事业部下拉
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetBUList")]
        public object GetBUList()
        {
            try
            {
                var db = AllCore.sqlContext;
                // Only roles in the "销售业务" group that have a BuName are offered. Their role Ids
                // are the values TerminalVisitFunnelreq.buId expects, since the funnels match buId
                // against IdSysRoles.
                var list = db.Queryable<AC_SysRoles>().Where(w => w.RoleGroup == "销售业务" && w.BuName != null).Select(s => new { Id = s.Id, name = s.Name }).ToList();
                return ResultData.Success(list);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "漏斗事业部下拉");
                return ResultData.Fail(ex.Message);
            }
        }



        /// <summary>
        /// 漏斗员工下拉列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetPersonList")]
        public object GetPersonList()
        {
            try
            {
                var db = AllCore.sqlContext;
                var id = GetIdPerson();//获取当前人员主键信息
                //是否是管理员
                var isAdmin = DataControlMethod.GetIsAdmin(id);
                // Admins get every person. Everyone else gets only the persons granted by the
                // permission helper, so the dropdown matches the people they may filter on.
                if (isAdmin)
                {
                    var list = db.Queryable<OR_Person>().Select(x => new { Id = x.Id, name = x.Name, psnnum = x.PsnNum }).ToList();
                    return ResultData.Success(list);
                }
                else
                {
                    var result = DataControlMethod.GetDayPersonList(id);//获取当前登录人的权限人员
                    // result holds the person ids from the permission helper, and Contains becomes
                    // an IN condition in SQL. If result is empty, the returned list is empty.
                    var personlist = db.Queryable<OR_Person>().Where(x => result.Contains(x.Id)).Select(x => new { Id = x.Id, name = x.Name, psnnum = x.PsnNum }).ToList();
                    return ResultData.Success(personlist);
                }             
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "漏斗员工下拉列表");
                return ResultData.Fail(ex.Message);
            } 
        }
        /// <summary>
        /// 获取大区列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetSaleAreaList")]
        public object GetSaleAreaList()
        {
            var db = AllCore.sqlContext;
            // Takes distinct area names and drops null and empty ones in memory. There is no
            // try/catch here, so a database error leaves the action as an exception rather than a
            // Fail result.
            var listArea = db.Queryable<OR_PersonExtension>().Distinct().Select(x => x.SalesArea).ToList();
            var list = listArea.Where(x => !string.IsNullOrEmpty(x)).ToList();
            return ResultData.Success(list);
        }
        /// <summary>
        /// 根据人员获取角色
        /// </summary>
        /// <param name="idperson"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetPersonRoles")]
        public object GetPersonRoles(string idperson)
        {
            try
            {
                var db = AllCore.sqlContext;
                if (!string.IsNullOrEmpty(idperson))
                {
                    // idperson is matched against PsnNum, not Id. First throws when no row
                    // matches, and the catch below turns that into a Fail result with the
                    // exception message.
                    var personid = db.Queryable<OR_Person>().Where(x => x.PsnNum == idperson).First().Id;
                    var person = db.Queryable<OR_Person>().Where(x => x.Id == personid).First();
                    var user = db.Queryable<AC_SysUsers>().First(f => f.UserName == person.PsnNum);
                    // Only role ids 437, 438 and 439 are considered. The result is the subset of
                    // those three roles the user holds, which may be empty.
                    var roleIdList = db.Queryable<REF_User_Roles>().Where(w => w.IdSysUsers == user.Id).Where(w => w.IdSysRoles == 437 || w.IdSysRoles == 438 || w.IdSysRoles == 439).Select(x => x.IdSysRoles).ToList();
                    var list = db.Queryable<AC_SysRoles>().Where(w => roleIdList.Contains(w.Id)).Select(s => s.Name).ToList();
                    return ResultData.Success(list);
                }
                else //无人员返回标准销售大区
                {                     
                    // With no person given, the names of the same three roles are returned.
                    var list = db.Queryable<AC_SysRoles>().Where(w => w.Id == 437 || w.Id == 438 || w.Id == 439).Select(s => s.Name).ToList();
                    return ResultData.Success(list);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "人员销售地图用角色");
                return ResultData.Fail(ex.Message);
            }
        }
        /// <summary>
        /// 漏斗省份下拉
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetProvince")]
        public object GetProvince()
        {
            try
            {
                var db = AllCore.sqlContext;
                // Areas with LevelType 1 are the ones offered as provinces. Their Ids are what
                // TerminalVisitFunnelreq.ProvinceList expects.
                var list = db.Queryable<BA_SysArea>().Where(w => w.LevelType == 1).Select(s => new { Id = s.Id, name = s.Name }).ToList();
                return ResultData.Success(list);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "漏斗省份下拉");
                return ResultData.Fail(ex.Message);
            }
        }

        [HttpPost]
        [Route("TerminalVisitFunnel")]
        public object TerminalVisitFunnel(TerminalVisitFunnelreq req)
        {
            try
            {
                var db = AllCore.sqlContext;
                // The area, role, user-role, user and person tables are loaded whole. The three
                // filter lookups below then run in memory against these lists, without further
                // queries.
                var sysarea = db.Queryable<BA_SysArea>().ToList();
                var roles = db.Queryable<AC_SysRoles>().ToList();
                var userroles = db.Queryable<REF_User_Roles>().ToList();
                var users = db.Queryable<AC_SysUsers>().ToList();
                var personlist = db.Queryable<OR_Person>().ToList();
                var id = GetIdPerson();//获取当前人员主键信息
                //是否是管理员
                var isAdmin = DataControlMethod.GetIsAdmin(id);
                //获取客户权限
                var list = DataControlMethod.GetCustomerPerm(User.Identity.Name, id, this, isAdmin);
                // customerlist stays a deferred query: no customer rows are read until Count is
                // called on the funnel's first stage.
                var customerlist = db.Queryable<CUS_Customer>();
                if (!isAdmin)
                {
                    // For non-admins the permission conditions are added to the customer query.
                    // When the permission list is empty, an always-false condition is added so
                    // that no customer is counted.
                    customerlist.WhereIF(list.Count == 0, x => false).Where(list);
                }
                //部
                List<decimal> idPersonList_bu = new List<decimal>();
                #region 部
                // Business-unit filter: role ids lead to user ids via REF_User_Roles, then login
                // names, then person ids, keeping only persons without a LeaveDate. If nobody
                // resolves, the list stays empty and the matching WhereIF below is skipped, so the
                // filter does not narrow anything.
                if (req.buId != null && req.buId.Count > 0)
                {
                    var userIdList_bu = userroles.Where(w => req.buId.Contains(w.IdSysRoles)).Select(s => s.IdSysUsers).ToList();
                    var idUserList_bu = users.Where(w => userIdList_bu.Contains(w.Id)).Select(s => s.UserName).ToList();
                    idPersonList_bu = personlist.Where(w => !w.LeaveDate.HasValue && idUserList_bu.Contains(w.PsnNum)).Select(s => s.Id).ToList();//人员
                }

                #endregion
                //大区
                List<decimal> areaPersonIdList = new List<decimal>();
                #region 大区
                if (req.AreaList != null && req.AreaList.Count > 0)
                {                    
                    // Sales areas are stored on OR_PersonExtension, and their UserId is compared
                    // with OR_Person.PsnNum to get person keys. Unlike the business-unit filter,
                    // this one does not check LeaveDate.
                    var useridlist = db.Queryable<OR_PersonExtension>().Where(x=>req.AreaList.Contains(x.SalesArea)).Distinct().Select(x => x.UserId).ToList();
                    areaPersonIdList = personlist.Where(x => useridlist.Contains(x.PsnNum)).Select(x => x.Id).ToList(); //人员
                }
                #endregion
                //省份
                List<decimal> idPersonList_pro = new List<decimal>();
                #region 省份
                if (req.ProvinceList != null && req.ProvinceList.Count > 0)
                {
                    // Province ids become names. Each name then collects every area whose
                    // MergerName contains it, plus the province name itself, so a province with
                    // two matching cities gives three names. Roles in the "销售地区" group that carry
                    // any of these names lead to users and then to persons.
                    var proNameList = sysarea.Where(f => req.ProvinceList.Contains(f.Id)).Select(x => x.Name).ToList();
                    foreach (var proName in proNameList)
                    {
                        var cityNameList = sysarea.Where(w => w.MergerName.Contains(proName)).Select(s => s.Name).ToList();
                        cityNameList.Add(proName);
                        var proRoleIdList = roles.Where(w => cityNameList.Contains(w.Name) && w.RoleGroup == "销售地区").Select(s => s.Id).ToList();//销售地区角色
                        var userIdList_pro = userroles.Where(w => proRoleIdList.Contains(w.IdSysRoles)).Select(s => s.IdSysUsers).ToList();//登录名
                        var idUserList_pro = users.Where(w => userIdList_pro.Contains(w.Id)).Select(s => s.UserName).ToList();//登录名
                        // AddRange across several provinces can add the same person more than
                        // once. This does not change the result, because the list is only used in
                        // Contains checks.
                        idPersonList_pro.AddRange(personlist.Where(w => idUserList_pro.Contains(w.PsnNum)).Select(s => s.Id).ToList());//人员
                    }
                }
                #endregion

                #region 潜在终端个数
                // Customers of type 88 form the top of this funnel. Each non-empty person list
                // narrows by IdCreater, so choosing a business unit and a province keeps only
                // creators that are in both sets.
                var listCus = customerlist.Where(x => x.CustomerTypeId == 88)
                     .WhereIF((idPersonList_bu.Count > 0), x => idPersonList_bu.Contains(Convert.ToDecimal(x.IdCreater)))
                      .WhereIF((areaPersonIdList.Count > 0), x => areaPersonIdList.Contains(Convert.ToDecimal(x.IdCreater)))
                     .WhereIF((idPersonList_pro.Count > 0), x => idPersonList_pro.Contains(Convert.ToDecimal(x.IdCreater)))
                     .WhereIF(req.PersonIdlist != null && req.PersonIdlist.Count > 0, x => req.PersonIdlist.Contains(Convert.ToDecimal(x.IdCreater)));
                #endregion

                #region 拜访记录
                // isAdmin is passed by ref, so the check below tests whatever value
                // DynamicPermissions leaves in it. That value can differ from the one used for the
                // customer query above.
                var dlist = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name, id, 15, this, ref isAdmin));
                var visitlist = db.Queryable<DV_DayVisitRecord>();
                if (!isAdmin)
                {
                    // Same pattern as the customer permissions: for non-admins, an empty condition
                    // list adds an always-false filter, so no visits are counted.
                    visitlist.WhereIF(dlist.Count == 0, x => false).Where(dlist);
                }
                // SQL fetches only type-88 visits in state 4 whose time is not after the end of
                // endtime, narrowed by the same creator lists. ToList runs the query here, so the
                // start-date and result filters on the next line run in memory.
                var visitlistres = visitlist.Where(x => x.IdVisitType == 88).Where(x => x.VisitState == 4).Where(x=> SqlFunc.ToDate(x.VisitTime) <= SqlFunc.ToDate(SqlFunc.MergeString(req.endtime," 23:59:59")))
                    .WhereIF((idPersonList_bu.Count > 0), x => idPersonList_bu.Contains(Convert.ToDecimal(x.IdCreater)))
                      .WhereIF((areaPersonIdList.Count > 0), x => areaPersonIdList.Contains(Convert.ToDecimal(x.IdCreater)))
                     .WhereIF((idPersonList_pro.Count > 0), x => idPersonList_pro.Contains(Convert.ToDecimal(x.IdCreater)))
                     .WhereIF(req.PersonIdlist != null && req.PersonIdlist.Count > 0, x => req.PersonIdlist.Contains(Convert.ToDecimal(x.IdCreater))).ToList();
                // The lower bound is inclusive from midnight of starttime. Visits with a null or
                // empty result, or a result containing "M0", are dropped, so visitcount and
                // ordermoney cover stages M1 and up only.
                var lastlist = visitlistres.Where(x => Convert.ToDateTime(x.VisitTime) >= Convert.ToDateTime(req.starttime+" 00:00:00")).Where(x => x.VisitResult != null && x.VisitResult != "" && !x.VisitResult.Contains("M0")).ToList();
                #endregion

                TerminalVisitFunnelret ret = new TerminalVisitFunnelret();
                // Seven labels. cuscount receives exactly seven entries below in the same order,
                // and they pair with these labels by index.
                ret.visitresult = new List<string>() { "M0-视野", "M1-敲门", "M2-进门" ,"M3-关键人" , "M4-意向确认" , "M5-订单谈判" ,"M6-订单"} ;
                ret.cuscount = new List<int>();
                // The M0 slot counts type-88 customers created up to the end of endtime, with no
                // start bound; it is not a visit count. Count is where the customer query actually
                // runs.
                ret.cuscount.Add(listCus.Where(x => x.CustomerTypeId == 88).Where(x => x.CreateTime <= SqlFunc.ToDate(SqlFunc.MergeString(req.endtime, " 23:59:59"))).Count());
                // Stages are matched by substring, so a result text that contains two codes counts
                // in both slots. Visits, not customers, are counted: one customer visited twice
                // with an M1 result adds 2.
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M1")).Count()); 
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M2")).Count());
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M3")).Count());
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M4")).Count());
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M5")).Count());
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M6")).Count());
                // Total of the visits that passed every filter. Because stages match by substring,
                // this can differ from the sum of cuscount[1] to cuscount[6].
                ret.visitcount = lastlist.Count();
                // OrderAmount is summed over the same in-memory visits. With no visits the sum is
                // 0.
                ret.ordermoney = lastlist.Select(x => x.OrderAmount).Sum();
                return ResultData.Success(ret);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "漏斗事业部下拉");
                return ResultData.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same flow as TerminalVisitFunnel, but with different customer and visit
        /// types and six stages. Filtering logic is repeated in both methods, so a change to one
        /// has to be mirrored in the other.
        /// </summary>
        [HttpPost]
        [Route("ChannelVisitFunnel")]
        public object ChannelVisitFunnel(TerminalVisitFunnelreq req)
        {
            try
            {
                var db = AllCore.sqlContext;
                var sysarea = db.Queryable<BA_SysArea>().ToList();
                var roles = db.Queryable<AC_SysRoles>().ToList();
                var userroles = db.Queryable<REF_User_Roles>().ToList();
                var users = db.Queryable<AC_SysUsers>().ToList();
                var personlist = db.Queryable<OR_Person>().ToList();
                var id = GetIdPerson();//获取当前人员主键信息
                //是否是管理员
                var isAdmin = DataControlMethod.GetIsAdmin(id);
                //获取客户权限
                var list = DataControlMethod.GetCustomerPerm(User.Identity.Name, id, this, isAdmin);
                var customerlist = db.Queryable<CUS_Customer>();
                if (!isAdmin)
                {
                    customerlist.WhereIF(list.Count == 0, x => false).Where(list);
                }
                //部
                List<decimal> idPersonList_bu = new List<decimal>();
                #region 部
                if (req.buId != null && req.buId.Count > 0)
                {
                    var userIdList_bu = userroles.Where(w => req.buId.Contains(w.IdSysRoles)).Select(s => s.IdSysUsers).ToList();
                    var idUserList_bu = users.Where(w => userIdList_bu.Contains(w.Id)).Select(s => s.UserName).ToList();
                    idPersonList_bu = personlist.Where(w => !w.LeaveDate.HasValue && idUserList_bu.Contains(w.PsnNum)).Select(s => s.Id).ToList();//人员
                }

                #endregion
                //大区
                List<decimal> areaPersonIdList = new List<decimal>();
                #region 大区
                if (req.AreaList != null && req.AreaList.Count > 0)
                {
                    var useridlist = db.Queryable<OR_PersonExtension>().Where(x => req.AreaList.Contains(x.SalesArea)).Distinct().Select(x => x.UserId).ToList();
                    areaPersonIdList = personlist.Where(x => useridlist.Contains(x.PsnNum)).Select(x => x.Id).ToList(); //人员
                }
                #endregion
                //省份
                List<decimal> idPersonList_pro = new List<decimal>();
                #region 省份
                if (req.ProvinceList != null && req.ProvinceList.Count > 0)
                {
                    var proNameList = sysarea.Where(f => req.ProvinceList.Contains(f.Id)).Select(x => x.Name).ToList();
                    foreach (var proName in proNameList)
                    {
                        var cityNameList = sysarea.Where(w => w.MergerName.Contains(proName)).Select(s => s.Name).ToList();
                        cityNameList.Add(proName);
                        var proRoleIdList = roles.Where(w => cityNameList.Contains(w.Name) && w.RoleGroup == "销售地区").Select(s => s.Id).ToList();//销售地区角色
                        var userIdList_pro = userroles.Where(w => proRoleIdList.Contains(w.IdSysRoles)).Select(s => s.IdSysUsers).ToList();//登录名
                        var idUserList_pro = users.Where(w => userIdList_pro.Contains(w.Id)).Select(s => s.UserName).ToList();//登录名
                        idPersonList_pro.AddRange(personlist.Where(w => idUserList_pro.Contains(w.PsnNum)).Select(s => s.Id).ToList());//人员
                    }
                }
                #endregion

                #region 潜在渠道个数
                // Channel customers are those of type 87 or 86, while the visits below use type 87
                // only.
                var listCus = customerlist.Where(x => x.CustomerTypeId == 87 || x.CustomerTypeId == 86)
                     .WhereIF((idPersonList_bu.Count > 0), x => idPersonList_bu.Contains(Convert.ToDecimal(x.IdCreater)))
                      .WhereIF((areaPersonIdList.Count > 0), x => areaPersonIdList.Contains(Convert.ToDecimal(x.IdCreater)))
                     .WhereIF((idPersonList_pro.Count > 0), x => idPersonList_pro.Contains(Convert.ToDecimal(x.IdCreater)))
                     .WhereIF(req.PersonIdlist != null && req.PersonIdlist.Count > 0, x => req.PersonIdlist.Contains(Convert.ToDecimal(x.IdCreater)));
                #endregion

                #region 拜访记录
                var dlist = DataControlMethod.ConvertDynamicPermissions(DataControlMethod.DynamicPermissions(User.Identity.Name, id, 15, this, ref isAdmin));
                var visitlist = db.Queryable<DV_DayVisitRecord>();
                if (!isAdmin)
                {
                    visitlist.WhereIF(dlist.Count == 0, x => false).Where(dlist);
                }
                // SQL fetches type-87 visits in state 4 up to the end of endtime, narrowed by the
                // creator lists. As in the terminal funnel, later filters run in memory after
                // ToList.
                var visitlistres = visitlist.Where(x => x.IdVisitType == 87).Where(x => x.VisitState == 4).Where(d => SqlFunc.ToDate(d.VisitTime) <= SqlFunc.ToDate(SqlFunc.MergeString(req.endtime, " 23:59:59")))
                    .WhereIF((idPersonList_bu.Count > 0), x => idPersonList_bu.Contains(Convert.ToDecimal(x.IdCreater)))
                      .WhereIF((areaPersonIdList.Count > 0), x => areaPersonIdList.Contains(Convert.ToDecimal(x.IdCreater)))
                     .WhereIF((idPersonList_pro.Count > 0), x => idPersonList_pro.Contains(Convert.ToDecimal(x.IdCreater)))
                     .WhereIF(req.PersonIdlist != null && req.PersonIdlist.Count > 0, x => req.PersonIdlist.Contains(Convert.ToDecimal(x.IdCreater))).ToList();
                // Same inclusive start-of-day bound and exclusion of empty or "M0" results as the
                // terminal funnel.
                var lastlist = visitlistres.Where(x => Convert.ToDateTime(x.VisitTime) >= Convert.ToDateTime(req.starttime+ " 00:00:00")).Where(x => x.VisitResult != null && x.VisitResult != "" && !x.VisitResult.Contains("M0")).ToList();
                #endregion

                TerminalVisitFunnelret ret = new TerminalVisitFunnelret();
                // Six labels. cuscount receives six entries: the customer count, then M1 to M5.
                // The two funnels therefore have stage lists of different lengths, and each
                // cuscount must stay aligned with its own labels.
                ret.visitresult = new List<string>() { "M0-视野", "M1-敲门", "M2-意向确认" ,"M3-日常拜访" , "M4-年度谈判" , "M5-签约"} ;
                ret.cuscount = new List<int>();
                // The M0 slot counts type 87 and 86 customers created up to the end of endtime,
                // again without a start bound.
                ret.cuscount.Add(listCus.Where(x => x.CustomerTypeId == 87 || x.CustomerTypeId == 86).Where(x => x.CreateTime <= SqlFunc.ToDate(SqlFunc.MergeString(req.endtime, " 23:59:59"))).Count());
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M1")).Count());
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M2")).Count());
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M3")).Count());
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M4")).Count());
                ret.cuscount.Add(lastlist.Where(x => x.VisitResult != null && x.VisitResult.Contains("M5")).Count());
                // visitcount and ordermoney cover only visits with results M1 and above that fall
                // inside the requested range.
                ret.visitcount = lastlist.Count();
                ret.ordermoney = lastlist.Select(x => x.OrderAmount).Sum();
                return ResultData.Success(ret);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.Message, "漏斗事业部下拉");
                return ResultData.Fail(ex.Message);
            }
        }
    }
}
