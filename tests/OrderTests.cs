/*
 * Tests turning pending sales orders into invoices and the delivery workflow for those invoices.
 * CONVERTORDTOINV converts orders, ORDERDETAIL lists the pending ones, INVOICELIST returns JSON
 * per sales person, and INVOICESAVE records a delivery. Some tests build new orders with
 * EntryTests helpers and then find them as the last Transaction rows. The LOCATION message is also
 * checked, both for storing rows and for malformed XML.
 */
using System;
using System.Linq;
using GeneralClass;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class OrderTests
    {
        /// <summary>
        /// orderIds is a comma-separated list of order PKInvIDs. sepInv is written as "True" or
        /// "False", and the invoice is dated today in series 1.
        /// </summary>
        private static string Convert(string orderIds, int customerId, bool sepInv)
        {
            return Server.Send("CONVERTORDTOINV:<NewDataSet><StrFilterOrd>" + orderIds + "</StrFilterOrd><CustomerId>" + customerId
                + "</CustomerId><FkSeriesId>1</FkSeriesId><SepInv>" + sepInv + "</SepInv><InvDate>" + DateTime.Today.ToString("yyyy-MM-dd") + "</InvDate></NewDataSet>");
        }

        private static string[] Orders(int customerId)
        {
            return Server.Values(Server.Send("ORDERDETAIL:<NewDataSet><Customer>" + customerId + "</Customer></NewDataSet>"), "PKInvID");
        }

        /// <summary>
        /// The reply is JSON whose "Invoice Detail" array holds each invoice together with its
        /// Product lines.
        /// </summary>
        private static JToken[] Invoices(string salesPerson)
        {
            return JObject.Parse(Server.Send("INVOICELIST:<NewDataSet><SalesPerson>" + salesPerson + "</SalesPerson></NewDataSet>"))["Invoice Detail"].ToArray();
        }

        /// <summary>
        /// The delivery's receiver name and amount are sent alongside the remarks and an image,
        /// with the image given as a base64 string.
        /// </summary>
        private static string InvoiceSave(int pkInvId, string invNumber)
        {
            return Server.Send("INVOICESAVE:<NewDataSet><PkInvID>" + pkInvId + "</PkInvID><FKSeriesID>1</FKSeriesID><Series>A</Series><InvNumber>" + invNumber
                + "</InvNumber><CustomerName>City Mart</CustomerName><Image>aGk=</Image><Remarks>At the door</Remarks><RecName>Raj</RecName><RecAmt>250</RecAmt></NewDataSet>");
        }

        private static int Entries(string alias)
        {
            return Database.Rows("Transaction").Count(r => (string)r["TranAlias"] == alias);
        }

        [Fact]
        public void OrderDetailListsTheCustomersPendingOrders()
        {
            Assert.Equal(new[] { "8" }, Orders(4));
        }

        [Fact]
        public void ConvertOrdToInvMakesOneInvoiceOfTheOrders()
        {
            // Orders 6 and 7 of customer 1 become one invoice worth 330.4, holding both products.
            // The orders then leave the pending list.
            Assert.Equal("True", Convert("6,7", 1, false));
            Assert.DoesNotContain("6", Orders(1));
            Assert.DoesNotContain("7", Orders(1));
            JToken invoice = Invoices("RAVI").Last();
            Assert.Equal("330.4", (string)invoice["NetAmt"]);
            Assert.Equal(new[] { "Soap 100g", "Tea 250g" }, invoice["Product"].Select(p => (string)p["Product"]));
            // InvoiceNo is the series letter followed by the entry number, so Substring(1) takes
            // the number for SINVGET.
            string loaded = Server.Send("SINVGET:<NewDataSet><Series>A</Series><EntryNo>" + ((string)invoice["InvoiceNo"]).Substring(1)
                + "</EntryNo><TranAlias>SINV</TranAlias><EntryDate>" + invoice["EntryDate"] + "</EntryDate></NewDataSet>");
            Assert.Equal(new[] { "Soap 100g", "Tea 250g" }, Server.Values(loaded, "Product"));
            // Converting an order a second time returns "False", and the reason appears only in
            // the window log.
            Assert.Equal("False", Convert("6", 1, false));
            Assert.True(Server.Logged("Error in Convert Order to Invoice !! \r\nNo pending order of this customer to convert"));
        }

        [Fact]
        public void ConvertOrdToInvWithSepInvMakesAnInvoiceAnOrder()
        {
            string first = EntryTests.Tran("SORD", 3, 2, EntryTests.Line(1, 1));
            string second = EntryTests.Tran("SORD", 3, 2, EntryTests.Line(2, 1));
            int invoices = Entries("SINV");
            // The two orders just saved are the last two Transaction rows, so taking the reversed
            // rows gives their PKInvIDs.
            string ids = string.Join(",", Database.Rows("Transaction").Reverse().Take(2).Select(r => r["PKInvID"]));
            // SepInv true turns the two orders into two invoices, and customer 2 has no pending
            // orders left afterwards.
            Assert.Equal("True", Convert(ids, 2, true));
            Assert.Equal(invoices + 2, Entries("SINV"));
            Assert.Empty(Orders(2));
        }

        [Fact]
        public void InvoiceListGivesTheSalesPersonsUndeliveredInvoicesWithTheirLines()
        {
            JToken invoice = Invoices("RAVI").First();
            Assert.Equal("A1", (string)invoice["InvoiceNo"]);
            Assert.Equal("ABC Traders", (string)invoice["Customer"]);
            Assert.Equal("Soap 100g", (string)invoice["Product"].Single()["Product"]);
            // City Mart's invoices are not in RAVI's list. The list holds only that sales person's
            // undelivered invoices.
            Assert.DoesNotContain(Invoices("RAVI"), i => (string)i["Customer"] == "City Mart");
        }

        [Fact]
        public void InvoiceSaveStoresTheDeliveryAndTheInvoiceLeavesTheList()
        {
            Assert.Contains(Invoices("MEENA"), i => (string)i["PKInvID"] == "4");
            Assert.Equal("PkInvID:4,IsSave:True", InvoiceSave(4, "A3"));
            Assert.DoesNotContain(Invoices("MEENA"), i => (string)i["PKInvID"] == "4");
            // The remarks are stored together with RecName and RecAmt appended to them. The image
            // is stored in ImageDtl, keyed by the invoice.
            Assert.Equal("At the doorRecName:RajRecAmt:250", Database.Find("Transaction", "PKInvID", 4)["Remarks"]);
            Assert.Contains(Database.Rows("ImageDtl"), r => r["FKID"].Equals(4L) && (string)r["Image"] == "aGk=");
            // An invoice that does not exist gives IsSave:False.
            Assert.Equal("PkInvID:99,IsSave:False", InvoiceSave(99, "A99"));
            int entryNo = EntryTests.EntryNo(EntryTests.Tran("SINV", 1, 2, EntryTests.Line(1, 1)));
            // Sets the new invoice's key to 40000 directly in the data, so the save is checked on
            // that key.
            Database.Rows("Transaction").Last()["PKInvID"] = 40000L;
            Assert.Equal("PkInvID:40000,IsSave:True", InvoiceSave(40000, "A" + entryNo));
        }

        [Fact]
        public void LocationStoresTheRowsOrGivesTheParsersMessage()
        {
            int before = Database.Data.Tables["AppLocation"].Rows.Count;
            // The new row goes at the old row count, and Latitude is stored as the string sent.
            Assert.Equal("Success", Server.Send("LOCATION:<NewDataSet><Location><MAC>AA:01</MAC><Latitude>18.52</Latitude><Longitude>73.85</Longitude></Location></NewDataSet>"));
            Assert.Equal("18.52", Database.Data.Tables["AppLocation"].Rows[before]["Latitude"]);
            // Cut-off XML gets the XML parser's own error text as the reply.
            Assert.StartsWith("Unexpected end of file", Server.Send("LOCATION:<NewDataSet><Location>"));
        }
    }
}
