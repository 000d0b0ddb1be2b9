// Stand-in for the product's report engine (Report) and its print
// renderer (BaseForms.PrintData), which print an entry as plain text lines.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GeneralClass;
using wsTrekkerWinServices;
using wsTrekkerWinServices.Reports;

namespace wsTrekkerWinServices.Reports
{
    public class Report
    {
        public C1Report c1Report1 = new C1Report();

        public Report(string tranAlias, string reportName, string udLocation, bool preview, bool isBarcodePrint, short lengthPrintItem, bool showAddress)
        {
            c1Report1.Cancel = string.IsNullOrEmpty(reportName);
        }
    }

    public class C1Report
    {
        public ReportDataSource DataSource = new ReportDataSource();
        public bool Cancel;
    }

    public class ReportDataSource
    {
        public string ConnectionString;
    }
}

namespace BaseForms
{
    public static class PrintData
    {
        // The entry loaded in objTran as lines no wider than length: heading, party, one line an
        // item, net amount; "" when none is loaded.
        public static string Print(Report report, string tranAlias, short printerType, short length, bool isPrint, wsTran objTran, bool isText)
        {
            DataTable tran = objTran.dsInvoice.Tables["Transaction"];
            if (tran.Rows.Count == 0)
            {
                return "";
            }
            DataRow entry = tran.Rows[0];
            List<string> lines = new List<string>
            {
                Line(tranAlias + " " + entry["Series"] + entry["EntryNo"], SwilConvert.ToDateTime(entry["EntryDate"]).ToString("dd/MM/yyyy"), length),
                "Party: " + entry["Party"],
            };
            foreach (DataRow item in objTran.dsInvoice.Tables["Detail"].Rows)
            {
                string name = item["NameToDisplay"] + (item["Qty"] is DBNull ? "" : " " + SwilConvert.RoundQty(item["Qty"]) + " x " + item["Rate"]);
                lines.Add(Line(name, SwilConvert.ToString(item["Amount"]), length));
            }
            lines.Add(Line("Net Amount", SwilConvert.ToString(entry["NetAmt"]), length));
            return string.Join("\r\n", lines.Select(l => l.Length > length ? l.Substring(0, length) : l));
        }

        private static string Line(string left, string right, int width)
        {
            int room = Math.Max(0, width - right.Length - 1);
            return (left.Length > room ? left.Substring(0, room) : left).PadRight(room) + " " + right;
        }
    }
}
