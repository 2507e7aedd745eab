/*
 * Fills a project-details Excel template through the SheetAbs base class. Sheet1 holds scalar
 * project fields plus four row lists. Each SetData2 call first passes the whole object to
 * ReplaceSheetData, then inserts at most one list, chosen by the index argument. Lists 2 to 4 get
 * a wrap-text style whose row height grows with the longest text among a few of each row's fields.
 * Lists 1 and 2 skip rows whose key field is blank, while lists 3 and 4 insert every row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZENDARIX.Project.Utils.ExportExcel.ExportExcelCore;
using ZENDARIX.Project.Utils.ExportExcel.ExportExcelModels;

namespace Ralrolix.OS.WebApi.Template_Models
{
    public class Template_ProjectDetails
    {
        public Template_ProjectDetails() { }
        /// <summary>
        /// Both ReplaceSheetData and the row inserts receive this object itself, so its public
        /// properties are the values handed to the base class.
        /// </summary>
        public class Sheet1 : SheetAbs
        {
            public string projectName { get; set; }
            public string buName { get; set; }
            public string zhongCustomerName { get; set; }
            public string customerCity { get; set; }
            public string zhongLevel { get; set; }
            public string zhongSales { get; set; }
            public string qudaoSales { get; set; }
            public string targetAmount { get; set; }
            public string possibility { get; set; }
            public string projectStage { get; set; }
            public string projectType { get; set; }
            public string projectPersonStr { get; set; }
            public string cooperationMode { get; set; }
            public string qudaoCustomerName { get; set; }
            public string keyDemand { get; set; }
            public string keyFactor { get; set; }
            public string successCause { get; set; }
            public string pauseCause { get; set; }
            public string failCause { get; set; }

            public IList<Item1> ListData1 { get; set; }
            public IList<Item2> ListData2 { get; set; }
            public IList<Item3> ListData3 { get; set; }
            public IList<Item4> ListData4 { get; set; }

            public override void SetData()
            {

            }

            /// <summary>
            /// Only one list is written per call, so a caller needs one call per index to fill all
            /// four. An index outside 1 to 4 runs only ReplaceSheetData.
            /// </summary>
            public override void SetData2(int index)
            {
                // Runs on every call, whatever the index, and always before any list rows are
                // inserted.
                ReplaceSheetData(this);


                if (index == 1)
                {
                    // A null list makes Count() on it yield null, and null > 0 is false, so null
                    // and empty lists are both skipped without an exception.
                    if (ListData1?.Count() > 0)
                    {
                        InsertList1(ListData1);
                    }
                }
                if (index == 2)
                {
                    if (ListData2?.Count() > 0)
                    {
                        InsertList2(ListData2);
                    }
                }
                if (index == 3)
                {
                    if (ListData3?.Count() > 0)
                    {
                        InsertList3(ListData3);
                    }
                }
                if (index == 4)
                {
                    if (ListData4?.Count() > 0)
                    {
                        InsertList4(ListData4);
                    }
                }
            }

            /// <summary>
            /// Rows with a null, empty or whitespace contactsName are dropped and get no custom
            /// style. A null element in the list would throw on the property access.
            /// </summary>
            public void InsertList1(IList<Item1> Lists)
            {
                foreach (var i in Lists)
                {
                    if (!string.IsNullOrWhiteSpace(i.contactsName))
                    {
                        InsertListRow(i);
                    }

                }
            }

            public void InsertList2(IList<Item2> Lists)
            {
                foreach (var i in Lists)
                {
                    // A null taskName or memo2 counts as length 0, so the blank check below still runs.
                    List<int> lengs = new List<int>();
                    lengs.Add(i.taskName?.Length ?? 0);
                    lengs.Add(i.memo2?.Length ?? 0);
                    // Sorting descending and taking the first value picks the largest length. The
                    // list always holds two values, so FirstOrDefault never falls back to 0.
                    int maxLeng = lengs.OrderByDescending(o => o).FirstOrDefault();
                    // Integer division adds one 13-unit step per full ten characters. For example,
                    // a longest field of 25 characters gives 25/10 = 2, then (2+1)*13 = 39, and
                    // all-empty fields give 13.
                    int VarHeight = ((maxLeng / 10) + 1) * 13;
                    RangeStyleSetting rangeStyleSetting = new RangeStyleSetting
                    {
                       WrapText=true,
                       RowHeight= VarHeight

                    };
                    // The style is built for every item, but a row with a blank taskName is not
                    // inserted, and its style is discarded.
                    if (!string.IsNullOrWhiteSpace(i.taskName))
                    {
                        InsertListRow(i, rangeStyleSetting);
                    }
                }
            }

            public void InsertList3(IList<Item3> Lists)
            {
                foreach (var i in Lists)
                {
                    // A null personName, task or memo3 counts as length 0.
                    List<int> lengs = new List<int>();
                    lengs.Add(i.personName?.Length ?? 0);
                    lengs.Add(i.task?.Length ?? 0);
                    lengs.Add(i.memo3?.Length ?? 0);
                    int maxLeng = lengs.OrderByDescending(o => o).FirstOrDefault();
                    // Uses the same height formula as list 2, taken over three fields, so 9
                    // characters gives 13 and 10 characters gives 26.
                    int VarHeight = ((maxLeng / 10) + 1) * 13;
                    RangeStyleSetting rangeStyleSetting = new RangeStyleSetting
                    {
                        WrapText = true,
                        RowHeight = VarHeight

                    };
                    // No blank check here, so every item is inserted, including one whose fields
                    // are all null, which gets the minimum height of 13.
                    InsertListRow(i, rangeStyleSetting);
                }
            }

            public void InsertList4(IList<Item4> Lists)
            {
                foreach (var i in Lists)
                {
                    // A null personName4, customerName or visitSummary counts as length 0.
                    List<int> lengs = new List<int>();
                    lengs.Add(i.personName4?.Length ?? 0);
                    lengs.Add(i.customerName?.Length ?? 0);
                    lengs.Add(i.visitSummary?.Length ?? 0);
                    int maxLeng = lengs.OrderByDescending(o => o).FirstOrDefault();
                    // For example, a visitSummary of 40 characters outweighs shorter names and
                    // gives (40/10+1)*13 = 65.
                    int VarHeight = ((maxLeng / 10) + 1) * 13;
                    RangeStyleSetting rangeStyleSetting = new RangeStyleSetting
                    {
                        WrapText = true,
                        RowHeight = VarHeight
                    };

                    // Like list 3, every item is inserted regardless of content.
                    InsertListRow(i, rangeStyleSetting);
                }
            }

            /// <summary>
            /// Only contactsName decides whether a row is written. Phone and function may be blank.
            /// </summary>
            public class Item1
            {
                public string contactsName { get; set; }
                public string contactsPhone { get; set; }
                public string contactsFunction { get; set; }


            }
            /// <summary>
            /// taskName both gates insertion and counts toward row height, and memo2 counts only
            /// toward height.
            /// </summary>
            public class Item2
            {
                public string taskName { get; set; }
                public string isFinish { get; set; }
                public string memo2 { get; set; }



            }
            public class Item3
            {
                public string date { get; set; }
                public string personName { get; set; }
                public string task { get; set; }
                public string finishNumber { get; set; }
                public string memo3 { get; set; }



            }

            public class Item4
            {
                public string date4 { get; set; }
                public string personName4 { get; set; }
                public string customerName { get; set; }
                public string visitSummary { get; set; }


            }
        }


    }
}
