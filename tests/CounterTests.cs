/*
 * Tests the counter-sale messages BARCODE, PRODADD and CURSTOCK. Each one goes through Server.Send
 * on a fresh connection where admin is logged in, with its XML built by string concatenation. The
 * expected figures come from the seeded data: product 1 sells at 40 by itself and at 42 through
 * lot 1.
 */
using Xunit;

namespace Tests
{
    public class CounterTests
    {
        /// <summary>
        /// A barcode that the given series does not know gives an empty reply, not XML, so the
        /// tests compare that reply directly instead of parsing it.
        /// </summary>
        private static string Barcode(string barcode, int seriesId)
        {
            return Server.Send("BARCODE:<NewDataSet><BARCODE>" + barcode + "</BARCODE><FKSERIESID>" + seriesId + "</FKSERIESID></NewDataSet>");
        }

        /// <summary>
        /// Product, series and party are all fixed at 1. A lotId of 0 prices from the product, and
        /// lot 1 prices from the lot.
        /// </summary>
        private static string ProdAdd(int qty, int qtyUnit, int lotId, int disc)
        {
            return Server.Send("PRODADD:<NewDataSet><PDCODE>1</PDCODE><FKSeriesID>1</FKSeriesID><FKPartyID>1</FKPartyID><Qty>" + qty
                + "</Qty><QtyUnit>" + qtyUnit + "</QtyUnit><FKLotID>" + lotId + "</FKLotID><Disc>" + disc + "</Disc></NewDataSet>");
        }

        /// <summary>
        /// The reply is plain text joined by semicolons rather than XML, so the tests compare it as
        /// a whole.
        /// </summary>
        private static string CurStock(int productId, string date, int seriesId)
        {
            return Server.Send("CURSTOCK:<NewDataSet><PDCODE>" + productId + "</PDCODE><PARTYALIAS>1</PARTYALIAS><ENTRYDATE>" + date
                + "</ENTRYDATE><FKSeriesID>" + seriesId + "</FKSeriesID></NewDataSet>");
        }

        [Fact]
        public void BarcodeOfALotGivesItsProductAndLot()
        {
            string reply = Barcode("8902001", 1);
            Assert.Equal(new[] { "1" }, Server.Values(reply, "PDCODE"));
            Assert.Equal(new[] { "42" }, Server.Values(reply, "SALERATE"));
            Assert.Equal(new[] { "1" }, Server.Values(reply, "FKLOTID"));
        }

        [Fact]
        public void BarcodeOfAProductHasNoLotAndOtherLocationsLotsAreNotFound()
        {
            string reply = Barcode("8901001", 2);
            Assert.Equal(new[] { "40" }, Server.Values(reply, "SALERATE"));
            Assert.Equal(new[] { "0" }, Server.Values(reply, "FKLOTID"));
            Assert.Equal("", Barcode("8902001", 2));
            Assert.Equal("", Barcode("123", 1));
        }

        [Fact]
        public void ProdAddPricesTheLine()
        {
            // 2 × 40 = 80 gross, and 5% of 80 = 4 discount. The tax of 3.8 is 5% of 76, the amount
            // after discount, and 76 + 3.8 = 79.8 net.
            string reply = ProdAdd(2, 1, 0, 5);
            Assert.Equal(new[] { "80" }, Server.Values(reply, "GrossAmt"));
            Assert.Equal(new[] { "4" }, Server.Values(reply, "DiscAmt"));
            Assert.Equal(new[] { "3.8" }, Server.Values(reply, "TaxAmt"));
            Assert.Equal(new[] { "79.8" }, Server.Values(reply, "NetAmt"));
        }

        [Fact]
        public void ProdAddPricesLooseUnitsFromTheLotsPackRate()
        {
            // Lot 1 in unit 1 gives 2 × 42 = 84, and unit 2 gives a tenth of that, 8.4.
            Assert.Equal(new[] { "84" }, Server.Values(ProdAdd(2, 1, 1, 0), "GrossAmt"));
            Assert.Equal(new[] { "8.4" }, Server.Values(ProdAdd(2, 2, 1, 0), "GrossAmt"));
            // A quantity of zero gives an empty reply, and a cut-off message returns the XML
            // parser's own error text.
            Assert.Equal("", ProdAdd(0, 1, 0, 0));
            Assert.StartsWith("Unexpected end of file", Server.Send("PRODADD:<NewDataSet><PDCODE>1"));
        }

        [Fact]
        public void CurStockGivesSchemeStockAndLotScheme()
        {
            Assert.Equal("Cur.Scheme:10+1;Cur.Stock: 30;LotScheme:12+1", CurStock(1, "2026-12-13", 1));
        }

        [Fact]
        public void CurStockHasNoSchemeOutsideThePromotionAndNothingForAnUnknownProduct()
        {
            // Outside the promotion the scheme part is empty but the lot scheme remains.
            Assert.Equal("Cur.Scheme:;Cur.Stock: 20;LotScheme:12+1", CurStock(1, "2027-01-05", 2));
            Assert.Equal("", CurStock(99, "2026-12-13", 1));
        }
    }
}
