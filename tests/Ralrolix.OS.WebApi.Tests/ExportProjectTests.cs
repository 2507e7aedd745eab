/*
 * Checks the project export controller and the Excel template filler against an SQLite database
 * built by Seed. The PDF tests seed data and call the controller as user S001. Pdf then checks the
 * returned file and runs the external pdftotext tool, turning each printed line into a "|"-joined
 * string to compare with expected rows. The last test skips the controller: it fills a Sheet1
 * model into the xlsx template through ExportExcelAbs and reads the workbook back with NPOI
 * through Rows. Seed must come before the controller call, because creating a TestDb swaps the
 * shared connection string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Ralrolix.AppBase.Dtos.ResDtos;
using Xunit;
using ZENDARIX.Project.Utils.ExportExcel.ExportExcelCore;
using static Ralrolix.OS.WebApi.Template_Models.Template_ProjectDetails;
using static Ralrolix.OS.WebApi.Template_Models.Template_ProjectDetails.Sheet1;

namespace Ralrolix.OS.WebApi.Tests
{
    public class ExportProjectTests
    {
        /// <summary>
        /// Folder under the test output directory that the history test searches for leftover
        /// workbook files after an export.
        /// </summary>
        private static readonly string ImportData = AppDomain.CurrentDomain.BaseDirectory + "/ImportData/";

        /// <summary>
        /// Builds one project (Id 1), one history snapshot of it (Id 7), and every lookup row their
        /// ids point to. Several rows lack fields on purpose of the assertions: contact 2 has a
        /// blank name, stage task 3 has no Task, one progress row names person 9 who has no
        /// OR_Person row, and one visit has no creator or memo. IdTerminalLevel separates 30 and 31
        /// with a full-width comma, while IdProjectPersonStr uses an ASCII comma; the expected PDF
        /// shows both lists resolved.
        /// </summary>
        private static void Seed()
        {
            new TestDb()
                .Insert("PR_Project", new { Id = 1, ProjectName = "智慧园区", BuId = 10, IdTerminalCustomer = 1, IdTerminalLevel = "30，31", IdDealerStr = "2", IdProjectPersonStr = "3,4", IdStage = 1, IdProjectType = 1, IdCooperateType = 40, TargetAmount = 50, Possibility = 80, KeyDemand = "门禁升级" })
                .Insert("PR_ProjectHistory", new { Id = 7, IdProject = 1, ProjectName = "智慧园区", BuId = 10, IdTerminalCustomer = 1, IdStage = 1, TargetAmount = 40, Possibility = 60 })
                .Insert("CUS_Customer", new { Id = 1, CompanyName = "某某医院", City = 101, SalesRepresentativer = 3 })
                .Insert("CUS_Customer", new { Id = 2, CompanyName = "渠道公司", SalesRepresentativer = 5 })
                .Insert("BA_SysArea", new { Id = 101, Name = "杭州市", LevelType = 2 })
                .Insert("OR_Person", new { Id = 3, Name = "销售甲" })
                .Insert("OR_Person", new { Id = 4, Name = "销售乙" })
                .Insert("OR_Person", new { Id = 5, Name = "渠道代表" })
                .Insert("AC_SysRoles", new { Id = 10, Name = "事业部一" })
                .Insert("SFA_Industry", new { Id = 1, IndustryName = "医疗" })
                .Insert("DV_VisitStage", new { Id = 1, Name = "M1-敲门" })
                .Insert("BA_SysEnType", new { Id = 30, Name = "A级" })
                .Insert("BA_SysEnType", new { Id = 31, Name = "重点" })
                .Insert("BA_SysEnType", new { Id = 40, Name = "直销" })
                .Insert("BA_SysEnType", new { Id = 50, Name = "项目", Describe = "客户类型" })
                .Insert("BA_SysEnType", new { Id = 60, Name = "决策人" })
                .Insert("CUS_Contacts", new { Id = 1, Name = "王主任", MobilePhone = "13800000000" })
                .Insert("CUS_Contacts", new { Id = 2, Name = " ", MobilePhone = "13900000000" })
                .Insert("PR_ProjectContacts", new { IdProject = 1, IdContacts = 1, IdContactsFunction = 60 })
                .Insert("PR_ProjectContacts", new { IdProject = 1, IdContacts = 2, IdContactsFunction = 60 })
                .Insert("PR_ProjectContactsHistory", new { IdProjectHistory = 7, IdContacts = 1, IdContactsFunction = 60 })
                .Insert("DV_StageTask", new { Id = 1, BuId = 10, IdType = 50, IdStage = 1, Task = "拜访院长" })
                .Insert("DV_StageTask", new { Id = 2, BuId = 10, IdType = 50, IdStage = 1, Task = "提交方案" })
                .Insert("DV_StageTask", new { Id = 3, BuId = 10, IdType = 50, IdStage = 1 })
                .Insert("PR_ProjectTask", new { IdProject = 1, IdStage = 1, IdTask = 1, IsFinish = 1, Memo = "已完成" })
                .Insert("PR_ProjectProgressChart", new { IdProject = 1, IdPerson = 3, Date = "2026-03-01", Task = "需求调研", FinishNumber = 50, Memo = "进展顺利" })
                .Insert("PR_ProjectProgressChart", new { IdProject = 1, IdPerson = 9, Date = "2026-03-02", Task = "方案评审", FinishNumber = 80 })
                .Insert("PR_ProjectProgressChartHistory", new { IdProjectHistory = 7, IdPerson = 4, Date = "2026-02-01", Task = "初步接触", FinishNumber = 10, Memo = "历史进度" })
                .Insert("DV_DayVisitRecord", new { IdProject = 1, IdVisitStage = 1, VisitTime = "2026-03-05", Creater = "销售甲", Memo = "初次拜访" })
                .Insert("DV_DayVisitRecord", new { IdProject = 1, IdVisitStage = 1, VisitTime = "2026-03-06" });
        }

        /// <summary>
        /// Flattens each sheet row to its non-empty cell texts joined by "|". Missing rows (GetRow
        /// returns null) and rows with no text are dropped, so cells "", "李四", "222" become
        /// "李四|222". LastRowNum is zero-based, hence the +1.
        /// </summary>
        private static List<string> Rows(ISheet sheet)
        {
            return Enumerable.Range(0, sheet.LastRowNum + 1)
                .Select(i => string.Join("|", sheet.GetRow(i)?.Cells.Select(c => c.ToString()).Where(t => t != "") ?? new string[0]))
                .Where(r => r != "")
                .ToList();
        }

        /// <summary>
        /// PDF 的文字按版面逐行读出（pdftotext -layout），同一行的单元格以“|”连接
        /// </summary>
        private static List<string> Pdf(object result, string fileName)
        {
            var file = Assert.IsType<FileStreamResult>(result);
            Assert.Equal(fileName, file.FileDownloadName);
            // The cast holds only when the controller returns its file in a MemoryStream.
            var bytes = ((MemoryStream)file.FileStream).ToArray();
            // The first four bytes must be the PDF header, so a renamed non-PDF payload fails
            // here.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            // pdftotext reads from a path, so the bytes go to a uniquely named temp file. The "-"
            // argument sends the text to standard output.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(path, bytes);
            using (var process = Process.Start(new ProcessStartInfo("pdftotext", new[] { "-layout", path, "-" }) { RedirectStandardOutput = true }))
            {
                // Standard output is read to the end before WaitForExit, so a full output pipe
                // cannot stall the child process.
                var text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                File.Delete(path);
                // Each line is trimmed and every run of whitespace becomes "|", so layout columns
                // turn into "|"-joined cells. Empty cells leave no trace: a row with a blank memo
                // reads "提交方案|否". Blank lines are dropped.
                return text.Split('\n').Select(l => Regex.Replace(l.Trim(), @"\s+", "|")).Where(r => r != "").ToList();
            }
        }

        [Fact]
        public void ProjectDetailsExportGivesFilledPdf()
        {
            Seed();
            // The download name is the project name followed by a fixed suffix.
            var rows = Pdf(TestDb.Controller<ExportProjectController>("S001").ProjectDetailsExport("1"), "智慧园区_项目详情.pdf");
            Assert.Contains("项目名称|智慧园区|事业部|事业部一", rows);
            Assert.Contains("终端客户|某某医院|客户城市|杭州市", rows);
            Assert.Contains("客户层级|A级、重点|终端销售代表|销售甲", rows);
            Assert.Contains("渠道商|渠道公司|渠道销售代表|渠道代表", rows);
            // TargetAmount 50 and Possibility 80 are printed with units appended.
            Assert.Contains("目标金额|50万元|成功可能性|80%", rows);
            Assert.Contains("项目阶段|M1-敲门|项目类型|医疗", rows);
            Assert.Contains("合作模式|直销|项目人员|销售甲、销售乙", rows);
            Assert.Contains("关键需求|门禁升级", rows);
            // 无名称的阶段任务不写入；无备注、无人员的进度与无拜访人、无总结的拜访照常写入
            var lists = rows.SkipWhile(r => r != "联系人").ToList();
            // The tail from "联系人" to the end must match exactly. Contact 2, whose name is a single
            // space, gets no row, while contact 1 appears with its function looked up from
            // BA_SysEnType 60.
            Assert.Equal(new[]
            {
                "联系人", "姓名|电话|职能", "王主任|13800000000|决策人",
                "阶段任务", "任务|是否完成|备注", "拜访院长|是|已完成", "提交方案|否",
                "项目进度", "日期|人员|任务|完成度|备注", "2026-03-01|销售甲|需求调研|50%|进展顺利", "2026-03-02|方案评审|80%",
                "拜访记录", "日期|拜访人|客户|拜访总结", "2026-03-05|销售甲|某某医院|初次拜访", "2026-03-06|某某医院"
            }, lists);
        }

        [Fact]
        public void ProjectHistoryDetailsExportGivesPdfOfTheStageAndDeletesWorkbook()
        {
            Seed();
            // Arguments are project id and stage id. The expected name inserts "M1", the part of
            // stage 1's name before the hyphen, between the project name and the suffix.
            Pdf(TestDb.Controller<ExportProjectController>("S001").ProjectHistoryDetailsExport("1", "1"), "智慧园区M1阶段_详情.pdf");
            // No file with the export's name stays in ImportData, so the intermediate workbook is
            // removed after conversion.
            Assert.Empty(Directory.GetFiles(ImportData, "智慧园区M1阶段_详情*"));
        }

        [Fact]
        public void ProjectTestAnswersTrue()
        {
            // ProjectTest answers the literal string "true".
            Assert.Equal("true", TestDb.Controller<ExportProjectController>("S001").ProjectTest());
        }

        [Fact]
        public void ExportOfMissingProjectReturnsFailure()
        {
            Seed();
            var controller = TestDb.Controller<ExportProjectController>("S001");
            // Project 99 does not exist. The controller returns a ResultData with code 500
            // carrying the NullReferenceException message, instead of throwing.
            var fail = Assert.IsType<ResultData>(controller.ProjectDetailsExport("99"));
            Assert.Equal(500, fail.code);
            Assert.Equal("Object reference not set to an instance of an object.", fail.message);
            // A non-numeric project id also comes back as code 500.
            Assert.Equal(500, Assert.IsType<ResultData>(controller.ProjectHistoryDetailsExport("abc", "1")).code);
        }

        [Fact]
        public void SheetInsertsListRowsInOrderWithTheirHeightsAndDropsUnusedTemplateRows()
        {
            // The first contact has an empty name, the second task's memo is 25 characters long,
            // and ListData4 is empty.
            var sheet = new Sheet1
            {
                projectName = "测试项目",
                ListData1 = new List<Item1> { new Item1 { contactsName = "", contactsPhone = "111" }, new Item1 { contactsName = "李四", contactsPhone = "222" } },
                ListData2 = new List<Item2> { new Item2 { taskName = "短", memo2 = "" }, new Item2 { taskName = "任务", memo2 = new string('字', 25) } },
                ListData4 = new List<Item4>()
            };
            var export = new ExportExcelAbs("测试.xlsx", AppDomain.CurrentDomain.BaseDirectory + "Template_Files/Template_ProjectDetails.xlsx");
            // Fills sheet index 0 of the template from the model under the name "项目详情".
            export.AddSheet2(sheet, "项目详情", 0, false);
            var excel = new XSSFWorkbook(export.ExportExcel()).GetSheetAt(0);
            var rows = Rows(excel);
            Assert.Contains("项目名称|测试项目|事业部", rows);
            // No "{" is left anywhere, so every template placeholder was either filled or its row
            // removed.
            Assert.DoesNotContain(rows, r => r.Contains("{"));
            // The contact with an empty name is dropped and only "李四|222" remains. Task rows
            // follow in list order, and the progress heading comes right after them.
            Assert.Equal(new[] { "联系人", "姓名|电话|职能", "李四|222", "阶段任务", "任务|是否完成|备注", "短", "任务|" + new string('字', 25), "项目进度" },
                rows.SkipWhile(r => r != "联系人").Take(8));
            // Locates the first task row by its first cell, because inserted rows shift row
            // indexes.
            var firstTask = Enumerable.Range(0, excel.LastRowNum + 1).First(i => excel.GetRow(i)?.GetCell(0)?.ToString() == "短");
            // The short task keeps a 13-point height.
            Assert.Equal(13, excel.GetRow(firstTask).HeightInPoints);
            // The row with the 25-character memo is 39 points, three times 13, and column 2 is set
            // to wrap.
            Assert.Equal(39, excel.GetRow(firstTask + 1).HeightInPoints);
            Assert.True(excel.GetRow(firstTask + 1).GetCell(2).CellStyle.WrapText);
        }
    }
}
