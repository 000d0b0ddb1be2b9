/*
 * Tests saving, printing and loading entries through TRAN, RCPT, PRINT, SINVGET and SERIES. Tran,
 * Line and EntryNo are public so that CustomerTests and OrderTests can build and number entries
 * the same way. Every entry is dated today. Some tests compare with Database rows to check that
 * rejected entries leave the Transaction table unchanged.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using GeneralClass;
using Xunit;

namespace Tests
{
    public class EntryTests
    {
        /// <summary>
        /// Today's date formatted as yyyy-MM-dd. This is the format the EntryDate and SINVGET
        /// messages use.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// RCPT entries go to the RCPT: handler and every other alias to TRAN:. The bool print is
        /// written as "True" or "False" by concatenation. The lines string is appended after the
        /// Transaction element, as its own Detail elements.
        /// </summary>
        public static string Tran(string alias, int seriesId, int partyId, string lines, bool print = false)
        {
            return Server.Send((alias == "RCPT" ? "RCPT:" : "TRAN:") + "<NewDataSet><Transaction><TranAlias>" + alias + "</TranAlias><FKSeriesID>" + seriesId
                + "</FKSeriesID><FKPartyID>" + partyId + "</FKPartyID><EntryDate>" + Today + "</EntryDate><PaymentMode>Cash</PaymentMode><PrintFlag>"
                + print + "</PrintFlag></Transaction>" + lines + "</NewDataSet>");
        }

        /// <summary>
        /// Each line has lot 0, quantity unit 1 and a 5% discount, so the prices come from the
        /// product itself.
        /// </summary>
        public static string Line(int productId, int qty)
        {
            return "<Detail><FKProdID>" + productId + "</FKProdID><FKLotID>0</FKLotID><Qty>" + qty + "</Qty><QtyUnit>1</QtyUnit><Disc>5</Disc></Detail>";
        }

        /// <summary>
        /// Skips the series letters and keeps the digits. For example, "Entry No : A12" gives 12.
        /// </summary>
        public static int EntryNo(string reply)
        {
            return int.Parse(Regex.Match(reply, @"Entry No : [A-Z]+(\d+)").Groups[1].Value);
        }

        private static string[] Series(string message)
        {
            return Server.Values(Server.Send(message), "Series");
        }

        [Fact]
        public void SeriesListsBillSeriesOrEveryAlias()
        {
            // SERIES:SINV limits the list to bill series, while SERIES alone lists the series of
            // every alias.
            Assert.Equal(new[] { "A", "B", "C" }, Series("SERIES:SINV"));
            Assert.Equal(new[] { "A", "B", "C", "R", "SO", "SP" }, Series("SERIES"));
        }

        [Fact]
        public void SeriesOfAUserWhoIsNoAdminAreThoseOfTheUsersLocations()
        {
            // The sales user's login applies only to this connection. The admin's Series call
            // afterwards still sees all six series.
            using (Client client = new Client())
            {
                Server.LogIn(client, "sales", "s123", "");
                Assert.Equal(new[] { "A", "R", "SO" }, Server.Values(client.Send("SERIES"), "Series"));
            }
            Assert.Equal(6, Series("SERIES").Length);
        }

        [Fact]
        public void TranSavesPrintsAndSinvGetLoadsAnEntry()
        {
            // Two of product 1 and one of product 2, with print set, so the save reply also
            // carries the print text.
            string saved = Tran("SINV", 1, 1, Line(1, 2) + Line(2, 1), true);
            int entryNo = EntryNo(saved);
            Assert.StartsWith("SINV Saved Successfully, Entry No : A" + entryNo + ", Net Amount : 196.84 PrintString : SINV A" + entryNo, saved);
            Assert.Contains("Party: ABC Traders", saved);
            Assert.Contains("Soap 100g 2 x 40", saved);
            Assert.EndsWith("Net Amount                        196.84", saved);

            string print = Server.Send("PRINT:<NewDataSet><Print><TranAlias>SINV</TranAlias><FKSeriesID>1</FKSeriesID><EntryNo>" + entryNo + "</EntryNo></Print></NewDataSet>");
            // PRINT returns exactly the part of the save reply from " PrintString : " onward. An
            // entry number that does not exist gives an empty reply.
            Assert.Equal(saved.Substring(saved.IndexOf(" PrintString : ")), print);
            Assert.Equal("", Server.Send("PRINT:<NewDataSet><Print><TranAlias>SINV</TranAlias><FKSeriesID>1</FKSeriesID><EntryNo>999</EntryNo></Print></NewDataSet>"));

            string invoice = Server.Send("SINVGET:<NewDataSet><Series>A</Series><EntryNo>" + entryNo + "</EntryNo><TranAlias>SINV</TranAlias><EntryDate>" + Today + "</EntryDate></NewDataSet>");
            Assert.Equal(new[] { "ABC Traders" }, Server.Values(invoice, "Party"));
            Assert.Equal(new[] { "Cash" }, Server.Values(invoice, "PaymentMode"));
            Assert.Equal(new[] { "Soap 100g", "Tea 250g" }, Server.Values(invoice, "Product"));
            Assert.Equal(new[] { "2", "1" }, Server.Values(invoice, "Qty"));
        }

        [Fact]
        public void OrdersTakeTheSeriesNextEntryNumber()
        {
            // Reads the highest entry number in series 3 directly from the data. Each new order
            // then takes the next number, last + 1 and then last + 2.
            long last = Database.Rows("Transaction").Where(r => (long)r["FKSeriesID"] == 3).Max(r => (long)r["EntryNo"]);
            Assert.Equal(last + 1, EntryNo(Tran("SORD", 3, 1, Line(3, 1))));
            Assert.Equal(last + 2, EntryNo(Tran("SORD", 3, 1, Line(3, 1))));
        }

        [Fact]
        public void RejectedEntriesSaveNothing()
        {
            int entries = Database.Data.Tables["Transaction"].Rows.Count;
            Assert.Equal("Invalid Party", Tran("SINV", 1, 99, Line(1, 1)));
            Assert.Equal("No Item to Save", Tran("SINV", 1, 1, ""));
            Assert.Equal("Invalid Series", Tran("SINV", 3, 1, Line(1, 1)));
            // One valid line followed by an unknown product still rejects the whole entry. The row
            // count check below shows that no partial entry is kept.
            Assert.Equal("Invalid Product", Tran("SINV", 1, 1, Line(1, 1) + Line(99, 1)));
            Assert.StartsWith("Unexpected end of file", Server.Send("TRAN:<NewDataSet><Transaction>"));
            Assert.Equal(entries, Database.Data.Tables["Transaction"].Rows.Count);
        }

        [Fact]
        public void RcptSavesAReceiptAgainstAnInvoice()
        {
            // The Detail element of a receipt names the invoice it pays and the amount, instead of
            // a product.
            string saved = Tran("RCPT", 4, 4, "<Detail><FKInvID>4</FKInvID><Amount>50</Amount></Detail>");
            Assert.StartsWith("RCPT Saved Successfully, Entry No : R", saved);
            Assert.EndsWith("Net Amount : 50", saved);
            // The new receipt is the last Transaction row. Its Detail row links to it through
            // FKMasterID and to invoice 4 through FKInvID.
            DataRow receipt = Database.Rows("Transaction").Last();
            Assert.Equal("RCPT", receipt["TranAlias"]);
            Assert.Contains(Database.Rows("Detail"), r => r["FKMasterID"].Equals(receipt["PKInvID"]) && r["FKInvID"].Equals(4L));
        }
    }
}
