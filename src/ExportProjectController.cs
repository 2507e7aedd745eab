/*
 * Builds a project-detail report as a downloadable PDF, either from a project's current record or
 * from its saved record for one stage. Each export action reads the project row through the shared
 * SqlSugar context. It then gathers the related customers, dealers, contacts, stage tasks,
 * progress entries and visits, and packs them into one Sheet1 model. ExportExcelAbs fills the
 * Excel template with that model. The workbook is written under ImportData with a unique name from
 * ToLocalFileName, converted to PDF, and both temporary files are deleted before the PDF bytes are
 * returned.
 */
using ZENDARIX.Dingtalk.Core;
using ZENDARIX.Project.Dtos;
using ZENDARIX.Project.Dtos.世达;
using ZENDARIX.Project.Utils.ExportExcel.ExportExcelCore;
using ZENDARIX.Project.UtilsTwo;
using Ralrolix.OS.Dtos;
using Ralrolix.OS.Dtos.ExportProjectDto;
using static Ralrolix.OS.WebApi.Template_Models.Template_ProjectDetails;
using static Ralrolix.OS.WebApi.Template_Models.Template_ProjectDetails.Sheet1;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralrolix.AppBase.Filters;
using Ralrolix.AppBase.Dtos.ResDtos;

namespace Ralrolix.OS.WebApi
{
    /// <summary>
    /// Every action is served under api/ExportProject, and the HHAuthIdentity filter on the class
    /// applies to each of them.
    /// </summary>
    [Route("api/ExportProject")]
    [ApiController]
    [HHAuthIdentity]
    public class ExportProjectController : ControllerBase
    {


        /// <summary>
        /// test
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("ProjectTest")]
        public object ProjectTest()
        {
            // The converter is called with two empty paths, and its result is ignored.
            ToPDF.XLSConvertToPDF_New("", "");


            // Returns the literal string "true" whatever the conversion call did.
            return "true";
        }

        /// <summary>
        /// 项目详情_导出
        /// </summary>
        /// <param name="id">项目id</param>
        /// <returns></returns>
        [HttpGet]
        [Route("ProjectDetailsExport")]
        public object ProjectDetailsExport(string id)
        {

            // Every failure in the steps below, including a bad id or a failed PDF conversion,
            // ends in the catch block and is returned as a ResultData failure instead of a file.
            try
            {
                // All queries in this action share this one context.
                var sqlDb = AllCore.sqlContext;
                // The route passes the id as text, and Convert.ToDecimal throws on non-numeric
                // input, which the catch turns into a failure result.
                var idd = Convert.ToDecimal(id);
                var data = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.PR_Project>().First(f => f.Id == idd);

                #region 表1

                // Fixed markers "11" to "77" are written in order, so the last marker in the log
                // shows how far the queries got before an error.
                LogHelper.WriteLog("11", "OP");

                //客户层级
                var idlist = data.IdTerminalLevel?.Replace("，", ",")?.Split(',');
                // Level ids in the project's text are compared as strings against each enum row's
                // Id.ToString(), after full-width commas are turned into ASCII commas. For example
                // "3，5" becomes ["3","5"], and the names are joined with "、".
                var zhongLevels= sqlDb.Queryable<ZENDARIX.Project.Dtos.BA_SysEnType>().Where(w => idlist.Contains(w.Id.ToString())).Select(s => s.Name).ToList();
                var zhongLevel = string.Join("、", zhongLevels);

                LogHelper.WriteLog("22", "OP");

                //中客户销售代表
                var salesId = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.CUS_Customer>().First(f => f.Id == data.IdTerminalCustomer)?.SalesRepresentativer ?? 0m;

                LogHelper.WriteLog("33", "OP");

                // salesId is 0 when the terminal customer row or its representative is missing; if
                // no person matches, the name becomes an empty string.
                var zhongSales = sqlDb.Queryable<ZENDARIX.Project.Dtos.OR_Person>().First(f => f.Id == salesId)?.Name ?? "";

                LogHelper.WriteLog("44", "OP");

                //渠道商
                var idDealerList = data.IdDealerStr == "" ? null : data.IdDealerStr?.Replace("，", ",")?.Split(',');
                // Inner join of dealer customers to their sales representatives, so a dealer
                // without a matching person is left out. Both dealer columns later come from this
                // same list, so the n-th name in each refers to the same dealer.
                var qudaoSales = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.CUS_Customer, ZENDARIX.Project.Dtos.OR_Person>((c, p) => c.SalesRepresentativer == p.Id)
                    .Where((c, p) => idDealerList.Contains(c.Id.ToString()))
                    .Select((c, p) => new qudaoSalesModel { qudaoCust=c.CompanyName,qudaoSales=p.Name })
                    .ToList();

                LogHelper.WriteLog("55", "OP");

                #endregion

                #region 表2

                //联系人
                var ListData1 = sqlDb.Queryable<PR_ProjectContacts, CUS_Contacts, BA_SysEnType>(
                    (a, b, c) => a.IdContacts == b.Id && a.IdContactsFunction == c.Id)
                    .Where((a, b, c) => a.IdProject == idd)
                    .Select((a, b, c) => new Item1
                    {
                        contactsName = b.Name,
                        contactsPhone = b.MobilePhone,
                        contactsFunction = c.Name
                    }).ToList();

                // The contacts query above uses inner joins on both the contact and the
                // contact-function enum, so a project contact missing either match is not listed.
                LogHelper.WriteLog("66", "OP");

                //进度
                var progressList = sqlDb.Queryable<PR_ProjectProgressChart, ZENDARIX.Project.Dtos.OR_Person>(
                    (s, p) => new JoinQueryInfos(JoinType.Left, s.IdPerson == p.Id))
                    .Where((s, p) => s.IdProject == idd)
                    .Select((s, p) => new Item3
                    {
                        date = s.Date,
                        personName = p.Name,
                        task = s.Task,
                        finishNumber = s.FinishNumber.ToString() + "%",
                        memo3 = s.Memo,
                    }).ToList();

                // The progress query above left-joins the person, so an entry whose person is
                // missing still appears with a null name. FinishNumber 40 is shown as "40%".
                LogHelper.WriteLog("77", "OP");

                #endregion

                #region 表4

                // The customer name is read once and copied into every visit row below.
                var customerName = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.CUS_Customer>()
                    .First(f => f.Id == data.IdTerminalCustomer)?.CompanyName ?? "";

                // Only visits recorded for the project's current stage are included.
                var ListData4 = sqlDb.Queryable<DV_DayVisitRecord>()
                    .Where(w => w.IdProject == idd && w.IdVisitStage == data.IdStage)
                    .Select(s => new Item4
                    {
                        date4 = s.VisitTime,
                        personName4 = s.Creater,
                        customerName = customerName,
                        visitSummary = s.Memo,
                    }).ToList();

                #endregion

                // Resolves the enum id for the "项目" entry with description "客户类型"; it falls back
                // to 0 when no such row exists, and then the stage-task filter below matches only
                // tasks typed 0.
                var projectTypeId = sqlDb.Queryable<ZENDARIX.Project.Dtos.BA_SysEnType>().First(w => w.Name == "项目" && w.Describe == "客户类型")?.Id ?? 0m;

                #region 表3

                // These stage-task ids define the rows of the task table. The selection is by
                // business unit, the project type id above and the current stage, and rows keep
                // the order the query returns.
                var IdList = sqlDb.Queryable<DV_StageTask>().Where(w => w.BuId == data.BuId && w.IdType == projectTypeId && w.IdStage == data.IdStage).Select(s => s.Id).ToList();
                var taskList = new List<Item2>();
                // Loads every stage task so the loop can look up task text in memory by id.
                var stageTasks = sqlDb.Queryable<DV_StageTask>().ToList();
                // Completion state comes from this project's task rows for the current stage,
                // matched to stage tasks by IdTask.
                var projectTasks = sqlDb.Queryable<PR_ProjectTask>().Where(f => f.IdProject == idd && f.IdStage == data.IdStage).ToList();

                foreach (var item in IdList)
                {
                    var task = stageTasks.FirstOrDefault(f => f.Id == item)?.Task;
                    // ?? binds tighter than ?:, so this is (IsFinish ?? false) ? "是" : "否". A
                    // stage task with no project-task row, or with IsFinish false, shows "否".
                    var isFinish = projectTasks.FirstOrDefault(f => f.IdTask == item)?.IsFinish ?? false ? "是" : "否";
                    // The memo is an empty string when the project has no row for this task.
                    var memo2 = projectTasks.FirstOrDefault(f => f.IdTask == item)?.Memo ?? "";

                    taskList.Add(new Item2
                    {
                        taskName = task,
                        isFinish = isFinish,
                        memo2 = memo2,
                    });
                }

                //项目人员 field: members
                var idperList = string.IsNullOrWhiteSpace(data.IdProjectPersonStr) ? new decimal[] { } : Array.ConvertAll(data.IdProjectPersonStr?.Replace("，", ",")?.Split(','), decimal.Parse);

                // The person list above comes from the comma-separated ids after full-width commas
                // are normalised; blank text gives an empty array, so no names match. A
                // non-numeric id makes decimal.Parse throw into the catch.
                var projectPersons = sqlDb.Queryable<ZENDARIX.Project.Dtos.OR_Person>().Where(w => idperList.ToList().Contains(w.Id)).Select(s => s.Name).ToList();
                var projectPersonStr = string.Join("、", projectPersons);

                #endregion

                // Sheet1 carries the header fields and the four tables that the template is filled
                // with. Several header fields are looked up inline here, each falling back to an
                // empty string when the row is missing. customerCity comes from a left join of the
                // terminal customer to its area. For example, TargetAmount 50 shows as "50万元", and
                // Possibility 80 shows as "80%".
                var projectStageData = new Sheet1()
                {
                    projectName = data.ProjectName,
                    buName = sqlDb.Queryable<ZENDARIX.Project.Dtos.AC_SysRoles>().First(f => f.Id == data.BuId)?.Name ?? "",
                    zhongCustomerName = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.CUS_Customer>().First(f => f.Id == data.IdTerminalCustomer)?.CompanyName ?? "",
                    customerCity = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.CUS_Customer, BA_SysArea>((x, y) => new object[] { JoinType.Left, x.City == y.Id })
                        .Where(x => x.Id == data.IdTerminalCustomer)
                        .Select((x, y) => y.Name).First(),
                    zhongLevel = zhongLevel,
                    zhongSales = zhongSales,
                    projectPersonStr = projectPersonStr,
                    targetAmount = data.TargetAmount.ToString() + "万元",
                    possibility = data.Possibility.ToString() + "%",
                    projectStage = sqlDb.Queryable<DV_VisitStage>().First(f => f.Id == data.IdStage)?.Name ?? "",
                    projectType = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.SFA_Industry>().First(f => f.Id == data.IdProjectType)?.IndustryName ?? "",
                    cooperationMode = sqlDb.Queryable<ZENDARIX.Project.Dtos.BA_SysEnType>().First(f => f.Id == data.IdCooperateType)?.Name ?? "",
                    qudaoCustomerName = string.Join(",", qudaoSales.Select(s=>s.qudaoCust)),  //渠道商  渠道商销售代表 逗号连接
                    qudaoSales = string.Join(",", qudaoSales.Select(s=>s.qudaoSales)),
                    keyDemand = data.KeyDemand,
                    keyFactor = data.KeyFactor,
                    successCause=data.SuccessCause,
                    pauseCause=data.PauseCause,
                    failCause=data.FailCause,
                    //失败原因

                    ListData1 = ListData1,
                    ListData2 = taskList,
                    ListData3 = progressList,
                    ListData4 = ListData4
                };

                // The first argument is the workbook's download name; the second is the template
                // path under the application base directory.
                var exportExcel = new ExportExcelAbs(data.ProjectName + "_项目详情.xlsx", AppDomain.CurrentDomain.BaseDirectory + "Template_Files/Template_ProjectDetails.xlsx");

                //重载AddSheet 加入了是否cover参数 true覆盖 false填充
                exportExcel.AddSheet2(projectStageData, "项目详情", 0, false);

                // The filled workbook comes back as an in-memory stream; its bytes are copied to
                // disk below because the converter works on file paths.
                var excelFile = exportExcel.ExportExcel();

                // The ImportData folder under the base directory is created when missing, so the
                // file write below has a target.
                var ImportData = "/ImportData";
                var pathIm = AppDomain.CurrentDomain.BaseDirectory + ImportData;
                if (!Directory.Exists(pathIm))
                {
                    Directory.CreateDirectory(pathIm);
                }
                // The unique suffix keeps two exports of the same project from writing to the same
                // temporary file.
                var localFileName = ToLocalFileName(data.ProjectName + "_项目详情");
                var fullFileNameXLS = pathIm + "/" + localFileName + ".xlsx";

                // FileMode.Create replaces any file with this name. The stream is closed before
                // conversion so the converter reads a complete workbook.
                var fileStream = new FileStream(fullFileNameXLS, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fileStream);
                bw.Write(excelFile.ToArray());
                fileStream.Close();
                excelFile.Close();

                #region pdf

                var fullFileNamePDF = pathIm + "/" + localFileName + ".pdf";
                // The converter reports success with the string "true"; any other value is treated
                // as an error message.
                var convertResult = ToPDF.XLSConvertToPDF_New(fullFileNameXLS, fullFileNamePDF);
                if (convertResult == "true")
                {
                    // The workbook is removed only after a successful conversion; on failure the
                    // thrown message reaches the catch and is returned to the caller.
                    System.IO.File.Delete(fullFileNameXLS);
                }
                else
                {
                    throw new Exception(convertResult);
                }

                // The PDF is read into memory first so the file on disk can be deleted before the
                // response is sent.
                var pdfFile = ToPDF.File_to_MemoryStream(fullFileNamePDF);
                System.IO.File.Delete(fullFileNamePDF);

                // Returned as a generic binary download named after the project, not after the
                // suffixed local file.
                return File(pdfFile, "application/octet-stream", $"{ data.ProjectName }_项目详情.pdf");

                #endregion

            }
            catch (Exception e)
            {
                // Only the exception message is logged and returned; the action's object return
                // type lets a failure result replace the file.
                LogHelper.WriteLog(e.Message, "项目详情_导出 id:");
                return ResultData.Fail(e.Message);
            }
        }

        /// <summary>
        /// 历史项目详情_导出
        /// </summary>
        /// <param name="id">项目id</param>
        /// <returns></returns>
        [HttpGet]
        [Route("ProjectHistoryDetailsExport")]
        public object ProjectHistoryDetailsExport(string id,string idStage)
        {

            // Works like the current-project export, but the header fields and the contact and
            // progress tables come from the saved record for one stage. The task completion states
            // and the visits are still read from the live project tables.
            try
            {
                var sqlDb = AllCore.sqlContext;
                var idd = Convert.ToDecimal(id);
                // The stage id must also be numeric, or Convert.ToDecimal throws into the catch.
                var idStaged = Convert.ToDecimal(idStage);
                // The saved record is matched by project id and stage id, and First takes a single
                // row.
                var data = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.PR_ProjectHistory>().First(f => f.IdProject == idd && f.IdStage==idStaged);

                #region 表1

                // Same ordered log markers as the current-project export.
                LogHelper.WriteLog("11", "OP");

                //客户层级
                var idlist = data.IdTerminalLevel?.Replace("，", ",")?.Split(',');
                // Level names are resolved from the saved record's own id list, not from the live
                // project.
                var zhongLevels = sqlDb.Queryable<ZENDARIX.Project.Dtos.BA_SysEnType>().Where(w => idlist.Contains(w.Id.ToString())).Select(s => s.Name).ToList();
                var zhongLevel = string.Join("、", zhongLevels);

                LogHelper.WriteLog("22", "OP");

                //中客户销售代表
                var salesId = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.CUS_Customer>().First(f => f.Id == data.IdTerminalCustomer)?.SalesRepresentativer ?? 0m;

                LogHelper.WriteLog("33", "OP");

                var zhongSales = sqlDb.Queryable<ZENDARIX.Project.Dtos.OR_Person>().First(f => f.Id == salesId)?.Name ?? "";

                LogHelper.WriteLog("44", "OP");

                //渠道商
                var idDealerList = data.IdDealerStr == "" ? null : data.IdDealerStr?.Replace("，", ",")?.Split(',');
                // Dealers come from the saved record's list, but they are joined to live customer
                // and person rows.
                var qudaoSales = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.CUS_Customer, ZENDARIX.Project.Dtos.OR_Person>((c, p) => c.SalesRepresentativer == p.Id)
                    .Where((c, p) => idDealerList.Contains(c.Id.ToString()))
                    .Select((c, p) => new qudaoSalesModel { qudaoCust = c.CompanyName, qudaoSales = p.Name })
                    .ToList();

                // Contacts below are linked by the saved record's own Id, not by the project id.
                // Their projection has no phone number, so contactsPhone stays unset.
                LogHelper.WriteLog("55", "OP");

                #endregion

                #region 表2

                //联系人
                var ListData1 = sqlDb.Queryable<PR_ProjectContactsHistory, CUS_Contacts, BA_SysEnType>(
                    (a, b, c) => a.IdContacts == b.Id && a.IdContactsFunction == c.Id)
                    .Where((a, b, c) => a.IdProjectHistory == data.Id)
                    .Select((a, b, c) => new Item1
                    {
                        contactsName = b.Name,
                        contactsFunction = c.Name
                    }).ToList();
                //原表结构 没有 手机号

                LogHelper.WriteLog("66", "OP");

                //进度
                var progressList = sqlDb.Queryable<PR_ProjectProgressChartHistory, ZENDARIX.Project.Dtos.OR_Person>(
                    (s, p) => new JoinQueryInfos(JoinType.Left, s.IdPerson == p.Id))
                    .Where((s, p) => s.IdProjectHistory == data.Id)
                    .Select((s, p) => new Item3
                    {
                        date = s.Date,
                        personName = p.Name,
                        task = s.Task,
                        finishNumber = s.FinishNumber.ToString() + "%",
                        memo3 = s.Memo,
                    }).ToList();

                // Progress entries above are likewise keyed by the saved record's Id and left-join
                // the person.
                LogHelper.WriteLog("77", "OP");

                #endregion

                #region 表4

                // The customer name is copied into every visit row, as in the current-project
                // export.
                var customerName = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.CUS_Customer>()
                    .First(f => f.Id == data.IdTerminalCustomer)?.CompanyName ?? "";

                // Visits are read from the live visit table, filtered by project id and the saved
                // record's stage.
                var ListData4 = sqlDb.Queryable<DV_DayVisitRecord>()
                    .Where(w => w.IdProject == idd && w.IdVisitStage == data.IdStage)
                    .Select(s => new Item4
                    {
                        date4 = s.VisitTime,
                        personName4 = s.Creater,
                        customerName = customerName,
                        visitSummary = s.Memo,
                    }).ToList();

                #endregion

                // Same project-type enum lookup, falling back to 0 when absent.
                var projectTypeId = sqlDb.Queryable<ZENDARIX.Project.Dtos.BA_SysEnType>().First(w => w.Name == "项目" && w.Describe == "客户类型")?.Id ?? 0m;

                #region 表3

                // Task rows are selected by the saved record's business unit and stage.
                var IdList = sqlDb.Queryable<DV_StageTask>().Where(w => w.BuId == data.BuId && w.IdType == projectTypeId && w.IdStage == data.IdStage).Select(s => s.Id).ToList();
                var taskList = new List<Item2>();
                var stageTasks = sqlDb.Queryable<DV_StageTask>().ToList();
                // Completion states come from the live project-task table for this project and
                // stage.
                var projectTasks = sqlDb.Queryable<PR_ProjectTask>().Where(w => w.IdProject == idd && w.IdStage == data.IdStage).ToList();

                foreach (var item in IdList)
                {
                    var task = stageTasks.FirstOrDefault(f => f.Id == item)?.Task;
                    // As in the other export, this reads (IsFinish ?? false) ? "是" : "否", so an
                    // unmatched task shows "否".
                    var isFinish = projectTasks.FirstOrDefault(f => f.IdTask == item)?.IsFinish ?? false ? "是" : "否";
                    var memo2 = projectTasks.FirstOrDefault(f => f.IdTask == item)?.Memo ?? "";

                    taskList.Add(new Item2
                    {
                        taskName = task,
                        isFinish = isFinish,
                        memo2 = memo2,
                    });
                }

                //项目人员 field: members
                var idperList = string.IsNullOrWhiteSpace(data.IdProjectPersonStr) ? new decimal[] { } : Array.ConvertAll(data.IdProjectPersonStr?.Replace("，", ",")?.Split(','), decimal.Parse);

                // Person ids are parsed from the saved record's text in the same way as above.
                var projectPersons = sqlDb.Queryable<ZENDARIX.Project.Dtos.OR_Person>().Where(w => idperList.ToList().Contains(w.Id)).Select(s => s.Name).ToList();
                var projectPersonStr = string.Join("、", projectPersons);

                #endregion

                #region 表6

                //标准拜访
                var stageName = sqlDb.Queryable<DV_VisitStage>().First(f => f.Id == data.IdStage)?.Name ?? "";
                // The stage name cannot be null here. Split('-')[0] keeps the text before the
                // first hyphen, or the whole name when there is none. For example "S2-Proposal"
                // gives "S2", and an empty name gives "".
                var stage = stageName?.Split('-')[0] ?? "";

                #endregion

                // Unlike the current-project export, customerCity is not set, and projectStage
                // reuses the stage name read above.
                var projectStageData = new Sheet1()
                {
                    projectName = data.ProjectName,
                    buName = sqlDb.Queryable<ZENDARIX.Project.Dtos.AC_SysRoles>().First(f => f.Id == data.BuId)?.Name ?? "",
                    zhongCustomerName = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.CUS_Customer>().First(f => f.Id == data.IdTerminalCustomer)?.CompanyName ?? "",
                    zhongLevel = zhongLevel,
                    zhongSales = zhongSales,
                    projectPersonStr = projectPersonStr,
                    targetAmount = data.TargetAmount.ToString() + "万元",
                    possibility = data.Possibility.ToString() + "%",
                    projectStage = stageName,
                    projectType = sqlDb.Queryable<ZENDARIX.Project.Dtos.世达.SFA_Industry>().First(f => f.Id == data.IdProjectType)?.IndustryName ?? "",
                    cooperationMode = sqlDb.Queryable<ZENDARIX.Project.Dtos.BA_SysEnType>().First(f => f.Id == data.IdCooperateType)?.Name ?? "",
                    qudaoCustomerName = string.Join(",", qudaoSales.Select(s => s.qudaoCust)),  //渠道商  渠道商销售代表 逗号连接
                    qudaoSales = string.Join(",", qudaoSales.Select(s => s.qudaoSales)),
                    keyDemand = data.KeyDemand,
                    keyFactor = data.KeyFactor,
                    successCause = data.SuccessCause,
                    pauseCause = data.PauseCause,
                    failCause = data.FailCause,
                    //失败原因

                    ListData1 = ListData1,
                    ListData2 = taskList,
                    ListData3 = progressList,
                    ListData4 = ListData4
                };

                // Project name, stage prefix and the fixed suffix form both the workbook title and
                // the download name. For example "Alpha" plus "S2" gives "AlphaS2阶段_详情".
                var fileName = data.ProjectName + stage + "阶段_详情";

                // Same template as the current-project export.
                var exportExcel = new ExportExcelAbs(fileName + ".xlsx", AppDomain.CurrentDomain.BaseDirectory + "Template_Files/Template_ProjectDetails.xlsx");

                //重载AddSheet 加入了是否cover参数 true覆盖 false填充
                exportExcel.AddSheet2(projectStageData, "项目详情", 0, false);

                // The workbook stream is copied to a temporary file below, as in the
                // current-project export.
                var excelFile = exportExcel.ExportExcel();

                var ImportData = "/ImportData";
                var pathIm = AppDomain.CurrentDomain.BaseDirectory + ImportData;
                if (!Directory.Exists(pathIm))
                {
                    Directory.CreateDirectory(pathIm);
                }
                // The local file name gets a unique suffix; the download name at the end does not.
                var localFileName = ToLocalFileName(fileName);
                var fullFileNameXLS = pathIm + "/" + localFileName + ".xlsx";

                // The file is closed before conversion so the converter reads the whole workbook.
                var fileStream = new FileStream(fullFileNameXLS, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fileStream);
                bw.Write(excelFile.ToArray());
                fileStream.Close();
                excelFile.Close();

                #region pdf

                var fullFileNamePDF = pathIm + "/" + localFileName + ".pdf";
                // A string other than "true" is raised as an exception, and the catch returns it
                // as a failure.
                var convertResult = ToPDF.XLSConvertToPDF_New(fullFileNameXLS, fullFileNamePDF);
                if (convertResult == "true")
                {
                    System.IO.File.Delete(fullFileNameXLS);
                }
                else
                {
                    throw new Exception(convertResult);
                }

                // The PDF is loaded into memory before its file is deleted.
                var pdfFile = ToPDF.File_to_MemoryStream(fullFileNamePDF);
                System.IO.File.Delete(fullFileNamePDF);

                // The download name is the unsuffixed fileName plus ".pdf".
                return File(pdfFile, "application/octet-stream", fileName + ".pdf");

                #endregion

            }
            catch (Exception e)
            {
                // This uses the same log label as the current-project export, so log entries from
                // the two actions are not told apart by label.
                LogHelper.WriteLog(e.Message, "项目详情_导出 id:");
                return ResultData.Fail(e.Message);
            }
        }

        /// <summary>
        /// 可作本地文件名的名称，加上唯一后缀，同时导出同一项目时文件互不覆盖
        /// </summary>
        private static string ToLocalFileName(string name)
        {
            // Replaces each character that is invalid in a file name, plus both slash kinds, with
            // '_'. It then appends a GUID in "N" format, which is 32 hex digits with no hyphens. A
            // null name becomes empty, so the result is "_" plus the GUID. For example "A/B:C"
            // gives "A_B_C_" followed by the GUID on Windows, where ':' is invalid.
            var invalid = Path.GetInvalidFileNameChars();
            var chars = (name ?? "").Select(c => invalid.Contains(c) || c == '/' || c == '\\' ? '_' : c).ToArray();
            return new string(chars) + "_" + Guid.NewGuid().ToString("N");
        }

    }
}
