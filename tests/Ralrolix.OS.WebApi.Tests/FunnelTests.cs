/*
 * Exercises FunnelController's dropdown, person, role and funnel actions over a seeded SQLite
 * database, calling each action as a given PsnNum. Seed builds five people linked through
 * IdSuperior, users with matching ids, roles and user-role pairs, areas, sales areas, customers
 * and visits, the last two from flat arrays. Json serializes a ResultData payload with relaxed
 * escaping, so Chinese text compares literally. Terminal builds a March 2026 request, lets a test
 * change it, and returns the typed funnel result. The funnel tests compare per-stage counts, visit
 * count and order total across admin scope, subordinate scope, each filter list and different date
 * windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using Ralrolix.AppBase.Dtos.ResDtos;
using Xunit;
using static Ralrolix.OS.WebApi.FunnelController;

namespace Ralrolix.OS.WebApi.Tests
{
    public class FunnelTests
    {
        /// <summary>
        /// 管理员 A001；经理 M001 的下属是 S001，S001 的下属是 S002；O001 与他们无关
        /// </summary>
        private static TestDb Seed()
        {
            var db = new TestDb();
            // Name and PsnNum pairs; person i+1 takes persons[2i] and persons[2i+1].
            var persons = new[] { "管理员", "A001", "经理", "M001", "销售甲", "S001", "销售乙", "S002", "他人", "O001" };
            // Superior id for each person: S001 (Id 3) reports to M001 (Id 2), and S002 (Id 4)
            // reports to S001 (Id 3).
            var superiors = new decimal?[] { null, null, 2, 3, null };
            for (var i = 0; i < 5; i++)
            {
                db.Insert("OR_Person", new { Id = i + 1, Name = persons[i * 2], PsnNum = persons[i * 2 + 1], IdSuperior = superiors[i] });
                // User Id equals person Id, and UserName equals PsnNum.
                db.Insert("AC_SysUsers", new { Id = i + 1, UserName = persons[i * 2 + 1] });
            }
            db.Insert("AC_SysRoles", new { Id = 1, Name = "管理员", RoleGroup = "系统" })
                .Insert("AC_SysRoles", new { Id = 10, Name = "事业部一", RoleGroup = "销售业务", BuName = "一部" })
                .Insert("AC_SysRoles", new { Id = 11, Name = "事业部二", RoleGroup = "销售业务" })
                .Insert("AC_SysRoles", new { Id = 20, Name = "浙江省", RoleGroup = "销售地区" })
                .Insert("AC_SysRoles", new { Id = 21, Name = "杭州市", RoleGroup = "销售地区" })
                .Insert("AC_SysRoles", new { Id = 437, Name = "华东大区" })
                .Insert("AC_SysRoles", new { Id = 438, Name = "华南大区" })
                .Insert("AC_SysRoles", new { Id = 439, Name = "华北大区" });
            // Pairs of user and role: user 1 gets admin role 1, user 3 gets 10 and 437, user 4
            // gets 21, and user 5 gets 438.
            foreach (var userRole in new[] { 1, 1, 3, 10, 3, 437, 4, 21, 5, 438 }.Chunk(2))
            {
                db.Insert("REF_User_Roles", new { IdSysUsers = userRole[0], IdSysRoles = userRole[1] });
            }
            db.Insert("BA_SysArea", new { Id = 100, Name = "浙江省", LevelType = 1, MergerName = "中国,浙江省" })
                .Insert("BA_SysArea", new { Id = 101, Name = "杭州市", LevelType = 2, MergerName = "中国,浙江省,杭州市" })
                .Insert("BA_SysArea", new { Id = 200, Name = "广东省", LevelType = 1, MergerName = "中国,广东省" })
                .Insert("OR_PersonExtension", new { UserId = "S001", SalesArea = "华东" })
                .Insert("OR_PersonExtension", new { UserId = "S002", SalesArea = "华东" })
                .Insert("OR_PersonExtension", new { UserId = "O001", SalesArea = "华南" })
                .Insert("OR_PersonExtension", new { UserId = "M001", SalesArea = "" });
            // 终端客户（88）与渠道客户（86、87）：创建人、创建时间
            var customers = new object[] { 88, 3, "2026-02-01", 88, 4, "2026-03-15", 88, 5, "2026-02-20", 88, 3, "2026-04-10", 86, 3, "2026-02-01", 87, 5, "2026-03-01" };
            // Triples of type, creator and creation time. Id = i+1 makes customer ids 1, 4, 7 and
            // so on.
            for (var i = 0; i < customers.Length; i += 3)
            {
                db.Insert("CUS_Customer", new { Id = i + 1, CustomerTypeId = customers[i], IdCreater = customers[i + 1], CreateTime = customers[i + 2] });
            }
            // 拜访：类型、状态、时间、结果、金额、创建人
            var visits = new object[]
            {
                88, 4, "2026-03-05 10:00:00", "M1-敲门", 0, 3,
                88, 4, "2026-03-10 09:00:00", "M2-进门", 100, 4,
                88, 4, "2026-03-12 15:00:00", "M6-订单", 500, 5,
                88, 4, "2026-01-01 10:00:00", "M3-关键人", 0, 3,
                88, 4, "2026-04-02 10:00:00", "M4-意向确认", 0, 4,
                88, 2, "2026-03-06 10:00:00", "M1-敲门", 0, 3,
                88, 4, "2026-03-07 10:00:00", "M0-视野", 0, 3,
                87, 4, "2026-03-06 10:00:00", "M5-签约", 1000, 3,
            };
            // Sextuples of type, state, time, result, amount and creator. Out-of-window cases are
            // the 01-01 and 04-02 visits; the 03-06 terminal visit has state 2 instead of 4.
            for (var i = 0; i < visits.Length; i += 6)
            {
                db.Insert("DV_DayVisitRecord", new { IdVisitType = visits[i], VisitState = visits[i + 1], VisitTime = visits[i + 2], VisitResult = visits[i + 3], OrderAmount = visits[i + 4], IdCreater = visits[i + 5] });
            }
            return db;
        }

        private static string Json(object result)
        {
            // UnsafeRelaxedJsonEscaping keeps non-ASCII characters unescaped, so expected strings
            // can contain Chinese directly.
            return JsonSerializer.Serialize(((ResultData)result).data, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        private static TerminalVisitFunnelret Terminal(string psnNum, Action<TerminalVisitFunnelreq> narrow = null)
        {
            var req = new TerminalVisitFunnelreq { starttime = "2026-03-01", endtime = "2026-03-31" };
            narrow?.Invoke(req);
            return (TerminalVisitFunnelret)((ResultData)TestDb.Controller<FunnelController>(psnNum).TerminalVisitFunnel(req)).data;
        }

        [Fact]
        public void Dropdowns()
        {
            Seed();
            var controller = TestDb.Controller<FunnelController>("A001");
            // Of the two "销售业务" roles, only Id 10, the one with a BuName, is returned.
            Assert.Equal("[{\"Id\":10,\"name\":\"事业部一\"}]", Json(controller.GetBUList()));
            // M001's empty SalesArea and the duplicate "华东" do not appear.
            Assert.Equal("[\"华东\",\"华南\"]", Json(controller.GetSaleAreaList()));
            // Only LevelType 1 areas are listed.
            Assert.Equal("[{\"Id\":100,\"name\":\"浙江省\"},{\"Id\":200,\"name\":\"广东省\"}]", Json(controller.GetProvince()));
        }

        [Fact]
        public void GetPersonListGivesAdministratorEveryoneAndOthersTheirSubordinates()
        {
            Seed();
            // The admin gets all five persons.
            Assert.Equal(5, JsonSerializer.Deserialize<List<object>>(Json(TestDb.Controller<FunnelController>("A001").GetPersonList())).Count);
            // M001 gets itself plus two levels of subordinates, in Id order; O001 is excluded.
            Assert.Equal("[{\"Id\":2,\"name\":\"经理\",\"psnnum\":\"M001\"},{\"Id\":3,\"name\":\"销售甲\",\"psnnum\":\"S001\"},{\"Id\":4,\"name\":\"销售乙\",\"psnnum\":\"S002\"}]",
                Json(TestDb.Controller<FunnelController>("M001").GetPersonList()));
            Assert.Equal("[]", Json(TestDb.Controller<FunnelController>("X999").GetPersonList()));
        }

        [Fact]
        public void GetPersonRoles()
        {
            Seed();
            var controller = TestDb.Controller<FunnelController>("A001");
            Assert.Equal("[\"华东大区\"]", Json(controller.GetPersonRoles("S001")));
            Assert.Equal("[\"华东大区\",\"华南大区\",\"华北大区\"]", Json(controller.GetPersonRoles(null)));
            // An unknown PsnNum yields code 500.
            Assert.Equal(500, ((ResultData)controller.GetPersonRoles("X999")).code);
        }

        [Fact]
        public void TerminalVisitFunnelCountsCustomersStagesVisitsAndOrders()
        {
            Seed();
            var ret = Terminal("A001");
            // Admin, March window. cuscount[0] = 3 is the terminal customers created up to 03-31
            // (02-01, 03-15, 02-20), even those before the start date. Indexes 1, 2 and 6 are the
            // M1, M2 and M6 visits. visitcount 3 covers those three visits, and ordermoney is 100
            // + 500.
            Assert.Equal(7, ret.visitresult.Count);
            Assert.Equal(new[] { 3, 1, 1, 0, 0, 0, 1 }, ret.cuscount);
            Assert.Equal(3, ret.visitcount);
            Assert.Equal(600m, ret.ordermoney);
        }

        [Fact]
        public void ChannelVisitFunnelCountsChannelCustomersAndVisits()
        {
            Seed();
            var req = new TerminalVisitFunnelreq { starttime = "2026-03-01", endtime = "2026-03-31" };
            var ret = (TerminalVisitFunnelret)((ResultData)TestDb.Controller<FunnelController>("A001").ChannelVisitFunnel(req)).data;
            Assert.Equal(6, ret.visitresult.Count);
            // Two channel customers (types 86 and 87). The one channel visit, an M5 for 1000,
            // lands at index 5.
            Assert.Equal(new[] { 2, 0, 0, 0, 0, 1 }, ret.cuscount);
            Assert.Equal(1, ret.visitcount);
            Assert.Equal(1000m, ret.ordermoney);
        }

        [Fact]
        public void FunnelShowsOthersOnlyTheirOwnAndSubordinatesData()
        {
            Seed();
            var manager = Terminal("M001");
            // M001's scope is persons 2 to 4: customers created by 3 and 4 by 03-31 (two), M1 by 3
            // and M2 by 4. M6 by person 5 and its 500 are excluded.
            Assert.Equal(new[] { 2, 1, 1, 0, 0, 0, 0 }, manager.cuscount);
            Assert.Equal(100m, manager.ordermoney);
            var nobody = Terminal("X999");
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0 }, nobody.cuscount);
            Assert.Equal(0, nobody.visitcount);
        }

        [Fact]
        public void FunnelNarrowsByEachList()
        {
            Seed();
            // Each filter keeps one person's data. buId 10 and PersonIdlist 3 match person 3 (one
            // customer and M1), "华南" matches person 5 (one customer and M6), and province 100
            // matches person 4 (one customer and M2).
            Assert.Equal(new[] { 1, 1, 0, 0, 0, 0, 0 }, Terminal("A001", r => r.buId = new List<decimal> { 10 }).cuscount);
            Assert.Equal(new[] { 1, 0, 0, 0, 0, 0, 1 }, Terminal("A001", r => r.AreaList = new List<string> { "华南" }).cuscount);
            Assert.Equal(new[] { 1, 0, 1, 0, 0, 0, 0 }, Terminal("A001", r => r.ProvinceList = new List<decimal> { 100 }).cuscount);
            Assert.Equal(new[] { 1, 1, 0, 0, 0, 0, 0 }, Terminal("A001", r => r.PersonIdlist = new List<decimal> { 3 }).cuscount);
        }

        [Fact]
        public void FunnelCountsOnlyVisitsInsideTheDateWindow()
        {
            Seed();
            // Moving the start to 01-01 counts the M3 visit dated exactly 01-01, so the start day
            // is inclusive.
            var ret = Terminal("A001", r => r.starttime = "2026-01-01");
            Assert.Equal(new[] { 3, 1, 1, 1, 0, 0, 1 }, ret.cuscount);
            // Extending the end to 04-30 adds the terminal customer created 04-10.
            Assert.Equal(4, Terminal("A001", r => r.endtime = "2026-04-30").cuscount[0]);
        }
    }
}
