// Stand-in for the product's services other than wsTran: login, series,
// reports, customers, receipts, receivables, sales orders and the app's locations, over the tables
// of Database.xml.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using GeneralClass;
using SwilDataControls.DataSets;
using SystemClass;

namespace wsTrekkerWinServices
{
    public class wsGeneralService
    {
        public DataSet wsGetSeriesDtl(long seriesId)
        {
            return Database.Set(Database.Table("Series", Database.Rows("Series").Where(r => SwilConvert.ToInt64(r["PKSeriesID"]) == seriesId)));
        }

        // The entry's PKInvID in the date's year, else 0.
        public long wsGetIDIfExist(string tranAlias, long seriesId, string entryNo, DateTime date)
        {
            DataRow entry = Database.Rows("Transaction").FirstOrDefault(r => SwilConvert.ToString(r["TranAlias"]) == tranAlias
                && SwilConvert.ToInt64(r["FKSeriesID"]) == seriesId && SwilConvert.ToInt64(r["EntryNo"]) == SwilConvert.ToInt64(entryNo)
                && SwilConvert.ToDateTime(r["EntryDate"]).Year == date.Year);
            return entry == null ? 0 : SwilConvert.ToInt64(entry["PKInvID"]);
        }

        public long wsGetIDIfExist(string tranAlias, string seriesId, string entryNo, DateTime date)
        {
            return wsGetIDIfExist(tranAlias, SwilConvert.ToInt64(seriesId), entryNo, date);
        }

        // The series' print format, and its line length among the print settings.
        public string wsSetPrintFormatFileName(string tranAlias, long seriesId, ref bool isBarcodePrint, ref short printerType, ref short lengthPrintItem, ref bool showAddress, ref string udLocation, ref string printerName, ref bool isPackPrint)
        {
            lengthPrintItem = SwilConvert.ToInt16(Database.Name("Series", seriesId, "PrintLength"));
            return Database.Name("Series", seriesId, "PrintFormat");
        }

        public DataSet wsGetImageList(long seriesId, long invId)
        {
            return Database.Set(Database.Table("ImageDtl", Database.Rows("ImageDtl").Where(r => SwilConvert.ToInt64(r["FKID"]) == invId && SwilConvert.ToInt64(r["FKSeriesID"]) == seriesId)));
        }
    }

    public class wsLogin
    {
        private static DataRow Mobile(string appName, string mac)
        {
            return Database.Rows("MobileApp").FirstOrDefault(r => SwilConvert.ToString(r["MAC"]) == mac && SwilConvert.ToString(r["AppName"]) == appName);
        }

        // 0: no such user and password; -1: no such sales person; -2: a new mobile, now added
        // inactive; -3: an inactive mobile; else the user's PKID, the mobile logged in.
        public long wsValidateLoginApp(string userName, string password, string mac, string appName, string salesPerson)
        {
            DataRow user = Database.Rows("User").FirstOrDefault(r => string.Equals(SwilConvert.ToString(r["UserName"]), userName, StringComparison.OrdinalIgnoreCase)
                && SwilConvert.ToString(r["Password"]) == password);
            if (user == null)
            {
                return 0;
            }
            if (salesPerson != "" && GlobalConnection.ReferById(salesPerson) == 0)
            {
                return -1;
            }
            DataRow mobile = Mobile(appName, mac);
            if (mobile == null)
            {
                Database.Data.Tables["MobileApp"].Rows.Add(mac, appName, false, false);
                return -2;
            }
            if (!SwilConvert.ToBoolean(mobile["IsActive"]))
            {
                return -3;
            }
            mobile["IsLoggedIn"] = true;
            General.objSystemDef.UserID = SwilConvert.ToInt64(user["PKID"]);
            General.objSystemDef.IsAdmin = SwilConvert.ToBoolean(user["IsAdmin"]);
            General.objSystemDef.UserLocationID = SwilConvert.ToString(user["Locations"]);
            General.objSystemDef.UserDefLocationID = SwilConvert.ToInt64(user["FKLocationID"]);
            return General.objSystemDef.UserID;
        }

        public void wsUpdateLoginApp(string appName, string mac)
        {
            DataRow mobile = Mobile(appName, mac);
            if (mobile != null)
            {
                mobile["IsLoggedIn"] = false;
            }
        }

        public DataSet wsGetAppMenu(string appName)
        {
            return Database.Set(Database.Table("Menu", Database.Rows("Menu").Where(r => SwilConvert.ToString(r["AppName"]) == appName)));
        }
    }

    public class wsReports
    {
        // The series of the alias and form type, within the locations (ids such as "1,2") when given.
        public DataSet wsGetAllSeries(string locations, string tranAlias, char formType)
        {
            string[] locationIds = locations.Split(',').Select(l => l.Trim()).ToArray();
            return Database.Set(Database.Table("Series", Database.Rows("Series").Where(r => SwilConvert.ToString(r["TranAlias"]) == tranAlias
                && SwilConvert.ToChar(r["FormType"]) == formType && (locations == "" || locationIds.Contains(SwilConvert.ToString(r["FKLocationID"]))))));
        }

        public DataSet wsGetAllSeries(string locations, string tranAlias, string formType)
        {
            return wsGetAllSeries(locations, tranAlias, SwilConvert.ToChar(formType));
        }

        // For the menu action, the entries of its alias dated from..to (DBNull: open), of the party
        // when one is given: table 0 the summary XML, table 1 the detail XML; no tables for an
        // unknown action.
        public DataSet wsExecMenuTag(long action, object fromDate, object toDate, object id)
        {
            DataRow menu = Database.Find("Menu", "PKID", action);
            if (menu == null)
            {
                return new DataSet();
            }
            string partyId = SwilConvert.ToString(id);
            List<DataRow> entries = Database.Rows("Transaction").Where(r => r["TranAlias"].Equals(menu["TranAlias"])
                && (fromDate is DBNull || SwilConvert.ToDateTime(r["EntryDate"]) >= (DateTime)fromDate)
                && (toDate is DBNull || SwilConvert.ToDateTime(r["EntryDate"]) <= (DateTime)toDate)
                && (partyId == "" || SwilConvert.ToString(r["FKPartyID"]) == partyId)).ToList();
            XElement summary = new XElement("Summary", new XElement("Count", entries.Count), new XElement("NetAmt", entries.Sum(r => SwilConvert.ToDecimal(r["NetAmt"]))));
            IEnumerable<XElement> detail = entries.Select(r => new XElement("Detail",
                new XElement("EntryNo", Database.Name("Series", r["FKSeriesID"], "Series") + r["EntryNo"]),
                new XElement("EntryDate", SwilConvert.ToDateTime(r["EntryDate"]).ToString("yyyy-MM-dd")),
                new XElement("Party", Database.Name("Customer", r["FKPartyID"], "Party")),
                new XElement("NetAmt", r["NetAmt"])));
            return Database.Set(Database.Scalar(summary.ToString(SaveOptions.DisableFormatting), "Summary"),
                Database.Scalar(string.Concat(detail.Select(d => d.ToString(SaveOptions.DisableFormatting))), "Detail"));
        }
    }

    public class wsCustomerService
    {
        public dsCustVend dsParty { get; } = new dsCustVend('c');

        public DataSet wsGetSingleCustomer(long id)
        {
            return Database.Set(Database.Table("Customer", Database.Rows("Customer").Where(r => SwilConvert.ToInt64(r["PKID"]) == id)));
        }

        public DataSet wsGetAllCustomerExl()
        {
            DataTable customers = new DataTable("Customer");
            customers.Columns.Add("Customer ID", typeof(long));
            customers.Columns.Add("Account ID", typeof(long));
            customers.Columns.Add("Customer Name", typeof(string));
            foreach (DataRow row in Database.Rows("Customer"))
            {
                customers.Rows.Add(row["PKID"], row["FKPostingID"], row["Party"]);
            }
            return Database.Set(customers);
        }

        public void wsGetUniqueData(long id, General.FormMode mode)
        {
            dsParty.Clear();
            Database.Copy(wsGetSingleCustomer(id).Tables[0], dsParty.Transaction);
            dsParty.AcceptChanges();
        }

        public dsMessage wsValidData()
        {
            dsMessage messages = new dsMessage();
            foreach (drCustVend row in dsParty.Transaction.Rows)
            {
                if (SwilConvert.ToString(row.Party).Trim() == "")
                {
                    drMessage message = messages.Messages.GetNewRow();
                    message.Message = "Customer Name can not be blank";
                    messages.Messages.Rows.Add(message);
                }
            }
            return messages;
        }

        // Saves new and changed rows; a new one gets the next PKID.
        public void wsSaveData(ref string msg)
        {
            DataTable customers = Database.Data.Tables["Customer"];
            foreach (DataRow row in dsParty.Transaction.Rows)
            {
                if (row.RowState != DataRowState.Added && row.RowState != DataRowState.Modified)
                {
                    continue;
                }
                DataRow saved = Database.Find("Customer", "PKID", row["PKID"]);
                if (saved == null)
                {
                    row["PKID"] = Database.Next(Database.Rows("Customer"), "PKID");
                    saved = customers.Rows.Add();
                }
                foreach (DataColumn column in customers.Columns)
                {
                    saved[column.ColumnName] = row[column.ColumnName];
                }
                msg += "Customer " + row["Party"] + " Saved Successfully, ID : " + row["PKID"];
            }
            dsParty.AcceptChanges();
        }
    }

    public class wsStation
    {
        public dsStation dsStationList { get; } = new dsStation();

        public void wsGetData(string station)
        {
            dsStationList.Clear();
            Database.Copy(Database.Table("Station", Database.Rows("Station").Where(r => string.Equals(SwilConvert.ToString(r["Station"]), station, StringComparison.OrdinalIgnoreCase))), dsStationList.Station_Mas);
        }
    }

    public class wsReceipts
    {
        // The invoice's NetAmt less the receipts against it.
        internal static decimal Due(DataRow invoice)
        {
            return SwilConvert.ToDecimal(invoice["NetAmt"]) - Database.Rows("Detail").Where(r => r["FKInvID"].Equals(invoice["PKInvID"])).Sum(r => SwilConvert.ToDecimal(r["Amount"]));
        }

        // SINV dated up to the date with an amount due.
        internal static IEnumerable<DataRow> Dues(DateTime date)
        {
            return Database.Rows("Transaction").Where(r => SwilConvert.ToString(r["TranAlias"]) == "SINV" && SwilConvert.ToDateTime(r["EntryDate"]) <= date && Due(r) > 0);
        }

        public DataSet wsGetInvoiceListDtl(long postingId, int fkSeriesId, int fkId, bool isDue, bool isAll, long partyId, string tranAlias, char formType, int roundOff, bool isAdjust, DateTime date, int days)
        {
            DataTable invoices = new DataTable("InvoiceList");
            invoices.Columns.Add("FkPartyID", typeof(long));
            invoices.Columns.Add("EntryDate", typeof(DateTime));
            invoices.Columns.Add("SeriesNo", typeof(string));
            invoices.Columns.Add("NetAmt", typeof(decimal));
            invoices.Columns.Add("CreditAmt", typeof(decimal));
            invoices.Columns.Add("FKInvID", typeof(long));
            invoices.Columns.Add("FKInvSrID", typeof(long));
            invoices.Columns.Add("InvSrNo", typeof(string));
            invoices.Columns.Add("CrDr", typeof(string));
            foreach (DataRow invoice in Dues(date).Where(r => SwilConvert.ToInt64(r["FKPartyID"]) == partyId))
            {
                string series = Database.Name("Series", invoice["FKSeriesID"], "Series");
                invoices.Rows.Add(partyId, invoice["EntryDate"], (series + invoice["EntryNo"]).PadRight(9), invoice["NetAmt"], Due(invoice),
                    invoice["PKInvID"], invoice["FKSeriesID"], invoice["EntryNo"], "Dr");
            }
            return Database.Set(invoices);
        }
    }

    public class wsReceivable
    {
        public List<General.ColumnStr> GetColumnList(string reportType)
        {
            return new[]
            {
                new[] { "EntryNo", "Bill No", "80", "String" }, new[] { "EntryDate", "Bill Date", "90", "DateTime" },
                new[] { "DueDate", "Due Date", "90", "DateTime" }, new[] { "NetAmt", "Bill Amount", "100", "Decimal" },
                new[] { "NoofDays", "Days", "60", "Int32" }, new[] { "OverdueDays", "Overdue Days", "60", "Int32" },
                new[] { "DueAmt", "Due Amount", "100", "Decimal" }, new[] { "PDCAmt", "PDC Amount", "100", "Decimal" },
                new[] { "Station", "Station", "120", "String" }, new[] { "Party", "Party", "200", "String" },
            }.Select(c => new General.ColumnStr { FieldName = c[0], Caption = c[1], ColumnWidth = int.Parse(c[2]), DataType = c[3] }).ToList();
        }

        // SINV dated up to toDate with an amount due, in the named columns (",EntryNo,NetAmt,").
        public DataSet wsViewData(DateTime toDate, object fromDate, string reportType, string columnNames, string orderBy)
        {
            DataTable receivable = new DataTable("Receivable");
            foreach (General.ColumnStr column in GetColumnList(reportType).Where(c => columnNames.Contains("," + c.FieldName + ",")))
            {
                receivable.Columns.Add(column.FieldName, Type.GetType("System." + column.DataType));
            }
            foreach (DataRow invoice in wsReceipts.Dues(toDate))
            {
                int days = (toDate - SwilConvert.ToDateTime(invoice["EntryDate"])).Days;
                Dictionary<string, object> values = new Dictionary<string, object>
                {
                    { "EntryNo", Database.Name("Series", invoice["FKSeriesID"], "Series") + invoice["EntryNo"] },
                    { "EntryDate", invoice["EntryDate"] }, { "DueDate", invoice["EntryDate"] }, { "NetAmt", invoice["NetAmt"] },
                    { "NoofDays", days }, { "OverdueDays", days }, { "DueAmt", wsReceipts.Due(invoice) }, { "PDCAmt", 0m },
                    { "Station", Database.Name("Station", Database.Name("Customer", invoice["FKPartyID"], "FKStationID"), "Station") },
                    { "Party", Database.Name("Customer", invoice["FKPartyID"], "Party") },
                };
                DataRow row = receivable.Rows.Add();
                foreach (DataColumn column in receivable.Columns)
                {
                    row[column] = values[column.ColumnName];
                }
            }
            receivable.DefaultView.Sort = string.Join(",", orderBy.Split(',').Where(receivable.Columns.Contains));
            return Database.Set(receivable.DefaultView.ToTable());
        }
    }

    public class wsSalesInvoice
    {
        private static IEnumerable<DataRow> PendingOrders(long customerId)
        {
            return Database.Rows("Transaction").Where(r => SwilConvert.ToString(r["TranAlias"]) == "SORD"
                && SwilConvert.ToInt64(r["FKPartyID"]) == customerId && !SwilConvert.ToBoolean(r["IsConverted"]));
        }

        public DataSet wsSalesOrdNoGet(long customerId, char formType, DateTime date)
        {
            return Database.Set(Database.Table("Transaction", PendingOrders(customerId).Where(r => SwilConvert.ToDateTime(r["EntryDate"]) <= date)));
        }

        // The customer's pending orders among the ids become one SINV in the series (one an order
        // when sepInv) with their lines, and are marked converted.
        public void wsConvertSalesOrdToInv(string orderIds, long seriesId, DateTime invDate, long customerId, bool allowNearExpired, long noOfProd, string invoiceType,
            string text1, string text2, string text3, string text4, string text5, bool sepInv, bool userOrdDisc, bool flag1, bool flag2, ref string errorMsg,
            bool flag3, bool flag4, bool flag5, ref string strFilterOrder, bool flag6, int value1, int value2)
        {
            string[] ids = orderIds.Split(',').Select(i => i.Trim()).ToArray();
            DataRow[] orders = PendingOrders(customerId).Where(r => ids.Contains(SwilConvert.ToString(r["PKInvID"]))).ToArray();
            DataRow series = Database.Rows("Series").FirstOrDefault(r => SwilConvert.ToInt64(r["PKSeriesID"]) == seriesId && SwilConvert.ToString(r["TranAlias"]) == "SINV");
            if (series == null)
            {
                errorMsg = "Series is not a Sales Invoice series";
                return;
            }
            if (orders.Length == 0)
            {
                errorMsg = "No pending order of this customer to convert";
                return;
            }
            DataTable details = Database.Data.Tables["Detail"];
            foreach (DataRow[] group in sepInv ? orders.Select(o => new[] { o }) : new[] { orders })
            {
                DataRow[] lines = Database.Rows("Detail").Where(d => group.Any(o => o["PKInvID"].Equals(d["FKMasterID"]))).ToArray();
                DataRow invoice = wsTran.AddEntry(series, customerId, invDate, lines.Sum(d => SwilConvert.ToDecimal(d["Amount"])));
                foreach (DataRow line in lines)
                {
                    DataRow copy = details.Rows.Add(line.ItemArray);
                    copy["FKMasterID"] = invoice["PKInvID"];
                }
                foreach (DataRow order in group)
                {
                    order["IsConverted"] = true;
                }
            }
            strFilterOrder = string.Join(",", orders.Select(o => o["PKInvID"]));
        }
    }

    public class wsLog
    {
        public void wsSetAppLocData(DataSet ds)
        {
            Database.Copy(ds.Tables[0], Database.Data.Tables["AppLocation"]);
        }
    }
}
