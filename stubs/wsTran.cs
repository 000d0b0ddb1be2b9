// Stand-in for the product's transaction service (wsTran): prices, saves and
// loads entries in the tables Transaction and Detail of Database.xml.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using GeneralClass;
using SwilDataControls;
using SystemClass;

namespace wsTrekkerWinServices
{
    public class wsTran
    {
        private readonly string tranAlias;

        public SwilDataSet dsInvoice { get; private set; }

        public wsTran(string tranAlias)
        {
            this.tranAlias = tranAlias;
        }

        // A line's Rate, Qty, GrossAmt, DiscAmt (disc per cent), TaxAmt (the product's TaxPer on the
        // rest) and NetAmt; the rate is the lot's when one is given, else the product's, and unit '2'
        // is loose (rate / ProdConv1). Null for an unknown product.
        internal static DataRow Price(long prodId, long lotId, decimal qty, char qtyUnit, decimal disc)
        {
            DataRow product = Database.Find("Product", "PKID", prodId);
            if (product == null)
            {
                return null;
            }
            DataRow source = (lotId > 0 ? Database.Find("Lot", "PKLotID", lotId) : null) ?? product;
            decimal rate = SwilConvert.ToDecimal(source["SaleRate"]);
            decimal conv = SwilConvert.ToDecimal(source["ProdConv1"]);
            if (qtyUnit == '2' && conv > 0)
            {
                rate = rate / conv;
            }
            decimal gross = Math.Round(rate * qty, 2);
            decimal discAmt = Math.Round(gross * disc / 100, 2);
            decimal taxAmt = Math.Round((gross - discAmt) * SwilConvert.ToDecimal(product["TaxPer"]) / 100, 2);

            DataTable amount = new DataSet().Tables.Add("Amount");
            foreach (string column in new[] { "Rate", "Qty", "GrossAmt", "DiscAmt", "TaxAmt", "NetAmt" })
            {
                amount.Columns.Add(column, typeof(decimal));
            }
            return amount.Rows.Add(Math.Round(rate, 2), qty, gross, discAmt, taxAmt, gross - discAmt + taxAmt);
        }

        public string wsCalculateAmt(long seriesId, long partyId, long prodId, long lotId, decimal qty, char qtyUnit, decimal disc)
        {
            DataRow amount = Price(prodId, lotId, qty, qtyUnit, disc);
            return amount == null ? "" : amount.Table.DataSet.GetXml();
        }

        public string wsGetFreeQtyProductPromotions(long prodId, long locationId, long partyId, DateTime date, int schemeType)
        {
            DataRow promotion = Database.Rows("Promotion").FirstOrDefault(r => SwilConvert.ToInt64(r["FKProdID"]) == prodId
                && SwilConvert.ToDateTime(r["FromDate"]) <= date.Date && date.Date <= SwilConvert.ToDateTime(r["ToDate"]));
            return promotion == null ? "" : SwilConvert.ToString(promotion["Scheme"]);
        }

        // A new entry in the series with the next PKInvID and the series' next EntryNo.
        internal static DataRow AddEntry(DataRow series, long partyId, DateTime date, decimal netAmt)
        {
            DataTable entries = Database.Data.Tables["Transaction"];
            DataRow entry = entries.NewRow();
            entry["PKInvID"] = Database.Next(Database.Rows("Transaction"), "PKInvID");
            entry["TranAlias"] = series["TranAlias"];
            entry["FKSeriesID"] = series["PKSeriesID"];
            entry["EntryNo"] = Database.Next(Database.Rows("Transaction").Where(r => r["FKSeriesID"].Equals(series["PKSeriesID"])), "EntryNo");
            entry["EntryDate"] = date;
            entry["FKPartyID"] = partyId;
            entry["NetAmt"] = netAmt;
            entry["FKUserID"] = General.objSystemDef.UserID;
            entry["IsConverted"] = false;
            entry["IsDelivered"] = false;
            entries.Rows.Add(entry);
            return entry;
        }

        private static object Field(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? row[column] : null;
        }

        public string wsSetData(string xml, string alias, ref decimal netAmt, ref long entryNo, ref long id, ref long seriesId)
        {
            DataSet entry = new DataSet();
            entry.ReadXml(XmlReader.Create(new StringReader(xml)), XmlReadMode.InferSchema);
            DataRow tran = entry.Tables["Transaction"].Rows[0];
            long partyId = SwilConvert.ToInt64(Field(tran, "FKPartyID"));
            long entrySeriesId = SwilConvert.ToInt64(Field(tran, "FKSeriesID"));
            DataRow series = Database.Rows("Series").FirstOrDefault(r => SwilConvert.ToInt64(r["PKSeriesID"]) == entrySeriesId && SwilConvert.ToString(r["TranAlias"]) == alias);
            if (series == null)
            {
                return "Invalid Series";
            }
            if (Database.Find("Customer", "PKID", partyId) == null)
            {
                return "Invalid Party";
            }
            DataTable lines = entry.Tables["Detail"];
            if (lines == null || lines.Rows.Count == 0)
            {
                return "No Item to Save";
            }

            DataTable detail = Database.Data.Tables["Detail"].Clone();
            foreach (DataRow line in lines.Rows)
            {
                DataRow saved = detail.Rows.Add();
                if (alias == "RCPT")
                {
                    saved["FKInvID"] = SwilConvert.ToInt64(Field(line, "FKInvID"));
                    saved["Amount"] = SwilConvert.ToDecimal(Field(line, "Amount"));
                    continue;
                }
                long lotId = SwilConvert.ToInt64(Field(line, "FKLotID"));
                DataRow amount = Price(SwilConvert.ToInt64(Field(line, "FKProdID")), lotId, SwilConvert.ToDecimal(Field(line, "Qty")), SwilConvert.ToChar(Field(line, "QtyUnit")), SwilConvert.ToDecimal(Field(line, "Disc")));
                if (amount == null)
                {
                    return "Invalid Product";
                }
                saved["FKProdID"] = SwilConvert.ToInt64(Field(line, "FKProdID"));
                saved["FKLotID"] = lotId;
                saved["Qty"] = amount["Qty"];
                saved["Rate"] = amount["Rate"];
                saved["Disc"] = SwilConvert.ToDecimal(Field(line, "Disc"));
                saved["Amount"] = amount["NetAmt"];
                DataRow lot = Database.Find("Lot", "PKLotID", lotId);
                saved["Batch"] = lot == null ? DBNull.Value : lot["Batch"];
                saved["Color"] = SwilConvert.ToString(Field(line, "Color"));
            }

            DataRow added = AddEntry(series, partyId, SwilConvert.ToDateTime(Field(tran, "EntryDate")), SwilConvert.ToDecimal(detail.Compute("Sum(Amount)", "")));
            foreach (string column in new[] { "PaymentMode", "LRNo", "Remarks" })
            {
                added[column] = SwilConvert.ToString(Field(tran, column));
            }
            foreach (DataRow line in detail.Rows)
            {
                line["FKMasterID"] = added["PKInvID"];
            }
            Database.Copy(detail, Database.Data.Tables["Detail"]);

            netAmt = SwilConvert.ToDecimal(added["NetAmt"]);
            entryNo = SwilConvert.ToInt64(added["EntryNo"]);
            id = SwilConvert.ToInt64(added["PKInvID"]);
            seriesId = entrySeriesId;
            return alias + " Saved Successfully, Entry No : " + series["Series"] + entryNo + ", Net Amount : " + netAmt;
        }

        public void wsGetData(long seriesId, long id)
        {
            wsGetData(seriesId, id, General.FormMode.Edit);
        }

        // Loads dsInvoice: the entry with its party and series, and its lines with product names.
        public void wsGetData(long seriesId, long id, General.FormMode mode)
        {
            DataTable tran = Database.Table("Transaction", Database.Rows("Transaction").Where(r => SwilConvert.ToInt64(r["PKInvID"]) == id && SwilConvert.ToInt64(r["FKSeriesID"]) == seriesId));
            tran.Columns.Add("Party", typeof(string));
            tran.Columns.Add("Series", typeof(string));
            foreach (DataRow row in tran.Rows)
            {
                row["Party"] = Database.Name("Customer", row["FKPartyID"], "Party");
                row["Series"] = Database.Name("Series", row["FKSeriesID"], "Series");
            }
            DataTable detail = Database.Table("Detail", Database.Rows("Detail").Where(r => tran.Rows.Count > 0 && SwilConvert.ToInt64(r["FKMasterID"]) == id));
            detail.Columns.Add("NameToDisplay", typeof(string));
            detail.Columns.Add("IsBatchApplied", typeof(bool));
            detail.Columns.Add("ModeForm", typeof(int));
            foreach (DataRow row in detail.Rows)
            {
                row["NameToDisplay"] = Database.Name("Product", row["FKProdID"], "NameToDisplay");
                row["IsBatchApplied"] = SwilConvert.ToString(row["Batch"]) != "";
                row["ModeForm"] = (int)mode;
            }
            dsInvoice = new SwilDataSet();
            dsInvoice.Tables.Add(tran);
            dsInvoice.Tables.Add(detail);
        }

        // Undelivered SINV of the refer-by's customers: table 0 the invoices, table 1 their lines.
        public DataSet wsGetInvoicesForHomeDelivery(string salesPerson)
        {
            long referById = GlobalConnection.ReferById(salesPerson);
            DataTable invoices = new DataTable("Invoice");
            DataTable lines = new DataTable("Line");
            foreach (string column in new[] { "InvoiceNo", "PKInvID", "FKSeriesID", "Series", "EntryDate", "Customer", "Address", "NetAmt" })
            {
                invoices.Columns.Add(column);
            }
            foreach (string column in new[] { "InvoiceNo", "FKProdID", "Product", "Qty", "Rate", "Amount" })
            {
                lines.Columns.Add(column);
            }
            foreach (DataRow entry in Database.Rows("Transaction").Where(r => SwilConvert.ToString(r["TranAlias"]) == "SINV" && !SwilConvert.ToBoolean(r["IsDelivered"])))
            {
                DataRow customer = Database.Find("Customer", "PKID", entry["FKPartyID"]);
                if (customer == null || SwilConvert.ToInt64(customer["FKReferByID"]) != referById)
                {
                    continue;
                }
                string series = Database.Name("Series", entry["FKSeriesID"], "Series");
                string invoiceNo = series + entry["EntryNo"];
                invoices.Rows.Add(invoiceNo, entry["PKInvID"], entry["FKSeriesID"], series, SwilConvert.ToDateTime(entry["EntryDate"]).ToString("yyyy-MM-dd"), customer["Party"], customer["Address"], entry["NetAmt"]);
                foreach (DataRow line in Database.Rows("Detail").Where(r => r["FKMasterID"].Equals(entry["PKInvID"])))
                {
                    lines.Rows.Add(invoiceNo, line["FKProdID"], Database.Name("Product", line["FKProdID"], "NameToDisplay"), line["Qty"], line["Rate"], line["Amount"]);
                }
            }
            return Database.Set(invoices, lines);
        }

        // Stores the remarks and the new image rows on the invoice and marks it delivered.
        public bool wsSalesInvHomeDelivery(long seriesId, long userId, short tran, string remarks, char mode, DataTable images, long invId, string series, string invNumber, string customerName)
        {
            DataRow invoice = Database.Rows("Transaction").FirstOrDefault(r => SwilConvert.ToInt64(r["PKInvID"]) == invId
                && SwilConvert.ToInt64(r["FKSeriesID"]) == seriesId && SwilConvert.ToString(r["TranAlias"]) == tranAlias);
            if (invoice == null)
            {
                return false;
            }
            invoice["Remarks"] = remarks;
            invoice["IsDelivered"] = true;
            DataTable added = images.GetChanges(DataRowState.Added);
            if (added != null)
            {
                Database.Copy(added, Database.Data.Tables["ImageDtl"]);
            }
            return true;
        }
    }
}
