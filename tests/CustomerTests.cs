/*
 * Tests the customer messages: CUSTADD adding or editing customers, CUSTOS listing the amounts due
 * as JSON, and SCHEMA summing per station. Several tests compare server replies with row counts
 * read directly from Database.Data, which holds the same data the server answers from. The receipt
 * test uses EntryTests helpers to create an invoice and then pay part of it.
 */
using System.Linq;
using System.Text.RegularExpressions;
using GeneralClass;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class CustomerTests
    {
        /// <summary>
        /// A code of 0 adds a new customer, and an existing code edits that customer. The other
        /// fields, including the empty CUDISC, are the same for every call.
        /// </summary>
        private static string CustAdd(long code, string name, string station)
        {
            return Server.Send("CUSTADD:<NewDataSet><Customer><CUCODE>" + code + "</CUCODE><CUNAME>" + name + "</CUNAME><CUSTATION>" + station
                + "</CUSTATION><CUGSTINDATE>15/08/2020</CUGSTINDATE><CUCOM>true</CUCOM><CUDISC></CUDISC></Customer></NewDataSet>");
        }

        /// <summary>
        /// The reply is JSON, not XML. Each element of OSDetail is one bill that still has an
        /// amount due.
        /// </summary>
        private static JToken[] CustOs(string party)
        {
            return JObject.Parse(Server.Send("CUSTOS:" + party))["OSDetail"].ToArray();
        }

        private static int Customers()
        {
            return Database.Data.Tables["Customer"].Rows.Count;
        }

        [Fact]
        public void CustAddAddsACustomerThatCustomerAndCustCountShow()
        {
            int before = Customers();
            // The station is sent as "mumbai" and listed as "Mumbai", and CUCOM "true" comes back
            // as "True", so both are normalised when saved.
            Assert.StartsWith("Customer Zeta Stores Saved Successfully, ID : ", CustAdd(0, "Zeta Stores", "mumbai"));
            Assert.Equal("<CustCount>" + (before + 1) + "</CustCount>", Server.Send("CUSTCOUNT"));
            string listed = Server.Send("CUSTOMER:<PREFIX>Zeta</PREFIX>");
            Assert.Equal(new[] { "Mumbai" }, Server.Values(listed, "CUSTATION"));
            Assert.Equal(new[] { "True" }, Server.Values(listed, "CUCOM"));
            Assert.StartsWith("Customer Action Sports Saved Successfully", CustAdd(0, "Action Sports", "Pune"));
            // CUNAME comes before CUCODE and the other fields are left out, yet the customer still
            // saves, so neither element order nor the missing fields block a save.
            Assert.StartsWith("Customer Late Code Saved Successfully", Server.Send("CUSTADD:<NewDataSet><Customer><CUNAME>Late Code</CUNAME><CUCODE>0</CUCODE></Customer></NewDataSet>"));
        }

        [Fact]
        public void CustAddOfABlankNameSavesNothing()
        {
            int before = Customers();
            // A name of only a space counts as blank, and the row count stays the same.
            Assert.Equal("Customer Name can not be blank", CustAdd(0, " ", "Pune"));
            Assert.Equal(before, Customers());
        }

        [Fact]
        public void CustAddOfAnExistingCodeEditsThatCustomer()
        {
            // Reads the new ID from the success reply and sends it back as CUCODE, which makes the
            // second call an edit rather than an add.
            string id = Regex.Match(CustAdd(0, "Omega Mart", "Pune"), @"ID : (\d+)").Groups[1].Value;
            int before = Customers();
            Assert.Equal("Customer Omega Mart Two Saved Successfully, ID : " + id, CustAdd(long.Parse(id), "Omega Mart Two", "Mumbai"));
            Assert.Equal(before, Customers());
            string listed = Server.Send("CUSTOMER:<PREFIX>Omega</PREFIX>");
            Assert.Equal(new[] { "Omega Mart Two" }, Server.Values(listed, "CUNAME"));
            Assert.Equal(new[] { "Mumbai" }, Server.Values(listed, "CUSTATION"));
        }

        [Fact]
        public void CustOsGivesTheInvoicesWithAnAmountDue()
        {
            JToken bill = CustOs("2").First();
            Assert.Equal(new[] { "A2", "500", "500" }, new[] { (string)bill["BillNo"], (string)bill["BillAmt"], (string)bill["DueAmt"] });
            // An empty party lists the bills of every party with a due amount. Distinct reduces
            // these to parties 1, 2 and 4.
            Assert.Equal(new[] { 1L, 2L, 4L }, CustOs("").Select(b => (long)b["Code"]).Distinct());
        }

        [Fact]
        public void ReceiptLowersTheAmountDue()
        {
            // Product 3, quantity 1, sold to party 4 gives a due of 1330. The bill number is the
            // series letter A followed by the entry number.
            int entryNo = EntryTests.EntryNo(EntryTests.Tran("SINV", 1, 4, EntryTests.Line(3, 1)));
            JToken bill = CustOs("4").Single(b => (string)b["BillNo"] == "A" + entryNo);
            Assert.Equal("1330", (string)bill["DueAmt"]);
            // A receipt of 100 against that bill's FKInvID brings the due down from 1330 to 1230.
            EntryTests.Tran("RCPT", 4, 4, "<Detail><FKInvID>" + bill["FKInvID"] + "</FKInvID><Amount>100</Amount></Detail>");
            Assert.Equal("1230", (string)CustOs("4").Single(b => (string)b["BillNo"] == "A" + entryNo)["DueAmt"]);
        }

        [Fact]
        public void SchemaSumsDueAndNetAmountsPerStationAsOfItsDate()
        {
            string reply = Server.Send("SCHEMA");
            Assert.Equal(new[] { "Mumbai", "Pune" }, Server.Values(reply, "Station"));
            Assert.Equal(new[] { "500", "1100" }, Server.Values(reply, "DueAmt"));
            Assert.Equal(new[] { "500", "1300" }, Server.Values(reply, "NetAmt"));
        }
    }
}
