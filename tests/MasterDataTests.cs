/*
 * Tests the server window's log and the master-data lists: products, customers, refer-bys and
 * company. Counts are compared with Database.Data, and paged lists end in an End element holding
 * EOF.
 */
using GeneralClass;
using Xunit;

namespace Tests
{
    public class MasterDataTests
    {
        [Fact]
        public void StartAndConnectAreLogged()
        {
            // The server window's title shows the loopback address and the test port.
            Assert.Contains("127.0.0.1", Server.Window.Text);
            Assert.Contains(Server.Port.ToString(), Server.Window.Text);
            // Server.Send opens and closes a connection, so both log lines appear. Logged waits up
            // to five seconds for each.
            Server.Send("PRODCOUNT");
            Assert.True(Server.Logged("Client Connected!!"));
            Assert.True(Server.Logged("Client Disconnected !!"));
        }

        [Fact]
        public void ProdCountCountsProducts()
        {
            Assert.Equal("<ProdCount>" + Database.Data.Tables["Product"].Rows.Count + "</ProdCount>", Server.Send("PRODCOUNT"));
        }

        [Fact]
        public void ProductPagesEndWithEof()
        {
            string all = Server.Send("PRODUCT");
            Assert.Equal(new[] { "1", "2", "3" }, Server.Values(all, "PDCODE"));
            Assert.Equal("Soap 100g", Server.Values(all, "PDNAME")[0]);
            Assert.Equal("40", Server.Values(all, "SALERATE")[0]);
            Assert.Equal(new[] { "EOF" }, Server.Values(all, "End"));
            // A PDCODE starts the list after that code, so code 1 gives products 2 and 3. After
            // the last code only the EOF element is left.
            Assert.Equal(new[] { "2", "3" }, Server.Values(Server.Send("PRODUCT:<PDCODE>1</PDCODE>"), "PDCODE"));
            Assert.Equal("<NewDataSet><Product><End>EOF</End></Product></NewDataSet>", Server.Send("PRODUCT:<PDCODE>3</PDCODE>"));
        }

        [Fact]
        public void CustCountCountsCustomers()
        {
            Assert.Equal("<CustCount>" + Database.Data.Tables["Customer"].Rows.Count + "</CustCount>", Server.Send("CUSTCOUNT"));
        }

        [Fact]
        public void CustomerLeavesOutDefaultersAndFiltersByPrefix()
        {
            string all = Server.Send("CUSTOMER");
            // Customers flagged as defaulters, such as "Bad Payer", are left out of the list, even
            // when a prefix would otherwise match them.
            Assert.Contains("ABC Traders", Server.Values(all, "CUNAME"));
            Assert.Equal("Pune", Server.Values(all, "CUSTATION")[0]);
            Assert.DoesNotContain("Bad Payer", Server.Values(all, "CUNAME"));
            // Prefix matching ignores case, so "ab" finds ABC Traders and ABX Stores. A prefix
            // with no match gives only the EOF element.
            Assert.Equal(new[] { "ABC Traders", "ABX Stores" }, Server.Values(Server.Send("CUSTOMER:<PREFIX>ab</PREFIX>"), "CUNAME"));
            Assert.Equal("<NewDataSet><Customer><End>EOF</End></Customer></NewDataSet>", Server.Send("CUSTOMER:<PREFIX>zz</PREFIX>"));
            Assert.Equal("<NewDataSet><Customer><End>EOF</End></Customer></NewDataSet>", Server.Send("CUSTOMER:<PREFIX>Bad</PREFIX>"));
        }

        [Fact]
        public void ReferByListsCustomerReferBysWithStatusC()
        {
            Assert.Equal(new[] { "RAVI", "MEENA" }, Server.Values(Server.Send("REFERBY"), "ReferBy"));
        }

        [Fact]
        public void CompanyListsBranchesWithAPort()
        {
            string reply = Server.Send("COMPANY");
            Assert.Equal(new[] { "HO" }, Server.Values(reply, "SSCOALIAS"));
            // Only branches with a port are listed, so HO appears with port 81.
            Assert.Equal(new[] { "81" }, Server.Values(reply, "SSPORT"));
        }
    }
}
