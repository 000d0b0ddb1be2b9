/*
 * Tests login, logout and how each connection's login gates the messages. The licence count
 * General.objSystemDef.NoOfRegMobileUsers is 0 by default, which makes logins on AA:01 fail with
 * "users Exceed". Tests that need a login raise it to 1 and reset it in a finally block, so other
 * tests still see the default. The login state belongs to each connection, so it is tested across
 * several clients.
 */
using System;
using System.Linq;
using GeneralClass;
using SystemClass;
using Xunit;

namespace Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Sends on a connection that is not logged in and returns the first reply, which is the
        /// reply to this login.
        /// </summary>
        private static string User(string user, string password, string salesPerson, string mac)
        {
            return Server.Exchange(Server.LoginMessage(user, password, salesPerson, mac))[0];
        }

        /// <summary>
        /// Sent without a NAME: prefix, as a bare Report element. The action number chooses the
        /// report and id filters it, with an empty id meaning no filter.
        /// </summary>
        private static string Report(int action, string id)
        {
            return Server.Send("<Report><Action>" + action + "</Action><FromDate>2015-06-01</FromDate><ToDate>2015-06-30</ToDate><ID>" + id + "</ID></Report>");
        }

        private const string LogOutMessage = "LOGOUT:<NewDataSet><APPNAME>SalesApp</APPNAME><MAC>AA:01</MAC></NewDataSet>";

        private static string LogOut()
        {
            return Server.Exchange(LogOutMessage)[0];
        }

        /// <summary>
        /// Reads the IsLoggedIn flag that login and logout store on the MobileApp row for that MAC.
        /// </summary>
        private static object LoggedIn(string mac)
        {
            return Database.Find("MobileApp", "MAC", mac)["IsLoggedIn"];
        }

        [Fact]
        public void UserAnswersEachLoginBranch()
        {
            string newMac = Guid.NewGuid().ToString();
            // The password "ADMIN" is rejected here, while the user name "ADMIN" is accepted
            // later. In these data the password check is case-sensitive and the user name check is
            // not.
            Assert.Equal("Please check User Name And Password", User("admin", "ADMIN", "", "AA:01"));
            Assert.Equal("Please check Sales Person", User("admin", "admin", "nobody", "AA:01"));
            // A new MAC is added on its first login and stays inactive afterwards. Guid.NewGuid
            // keeps it new on every run.
            Assert.Equal("New Mobile Added, Please contact with Administrator to Activate this Mobile", User("admin", "admin", "", newMac));
            Assert.Equal("Mobile is Inactive, Please contact with Administrator to Activate this Mobile", User("admin", "admin", "", newMac));
            // With the licence count at its default of 0, the registered mobile AA:01 is refused
            // and is not marked as logged in.
            Assert.Equal("Login not allowed, Number of Registered users Exceed", User("admin", "admin", "", "AA:01"));
            Assert.Equal(false, LoggedIn("AA:01"));
            Assert.Equal("", User("", "", "", "AA:01"));
        }

        [Fact]
        public void UserWithinTheRegisteredMobilesGetsTheMenu()
        {
            General.objSystemDef.NoOfRegMobileUsers = 1;
            try
            {
                string reply = User("ADMIN", "admin", "", "AA:01");
                // The reply starts with plain text fields and ends with menu XML. Only the part
                // from the first '<' onward is parsed.
                Assert.StartsWith("1  UserLimit: 50000  SchemeFlag:O  AppName :SalesAppUseLocation:<NewDataSet>", reply);
                Assert.Equal(new[] { "Sales Register", "Receipts", "Orders" }, Server.Values(reply.Substring(reply.IndexOf('<')), "MenuName"));
                Assert.True(Server.Logged("Connected on  SalesApp"));
            }
            finally
            {
                General.objSystemDef.NoOfRegMobileUsers = 0;
                LogOut();
            }
        }

        [Fact]
        public void LogOutMarksTheMobileLoggedOut()
        {
            // With UserID at 0 the logout fails and only the log shows it. The login below then
            // lets the logout succeed.
            General.objSystemDef.UserID = 0;
            Assert.Equal("", LogOut());
            Assert.True(Server.Logged("Unable to LogOut !!"));
            General.objSystemDef.NoOfRegMobileUsers = 1;
            User("admin", "admin", "", "AA:01");
            General.objSystemDef.NoOfRegMobileUsers = 0;
            Assert.Equal(true, LoggedIn("AA:01"));
            Assert.Equal("LogOut Successfully", LogOut());
            Assert.Equal(false, LoggedIn("AA:01"));
        }

        [Fact]
        public void JobsWaitForALoginOnTheConnection()
        {
            // All four messages share one connection. COMPANY is answered before any login, and a
            // refused login leaves PRODCOUNT blocked.
            string[] replies = Server.Exchange("PRODCOUNT", "COMPANY", Server.LoginMessage("admin", "admin", "", "AA:01"), "PRODCOUNT");
            Assert.Equal("Please Login First", replies[0]);
            Assert.Equal(new[] { "HO" }, Server.Values(replies[1], "SSCOALIAS"));
            Assert.Equal(new[] { "Login not allowed, Number of Registered users Exceed", "Please Login First" }, replies.Skip(2));
            using (Client client = new Client())
            {
                Server.LogIn(client, "admin", "admin", "");
                Assert.StartsWith("<ProdCount>", client.Send("PRODCOUNT"));
                // An unknown message gets an empty reply. After LOGOUT the same connection needs
                // to log in again.
                Assert.Equal("", client.Send("NOSUCH"));
                client.Send(LogOutMessage);
                Assert.Equal("Please Login First", client.Send("PRODCOUNT"));
            }
        }

        [Fact]
        public void EachConnectionKeepsItsOwnLogin()
        {
            // The sales person RAVI sees only the customers referred by RAVI, while admin on a
            // parallel connection sees all of them.
            long ravi = GlobalConnection.ReferById("RAVI");
            using (Client salesPerson = new Client())
            using (Client admin = new Client())
            {
                Server.LogIn(salesPerson, "sales", "s123", "ravi");
                Server.LogIn(admin, "admin", "admin", "");
                Assert.Equal("<CustCount>" + Database.Rows("Customer").Count(r => r["FKReferByID"].Equals(ravi)) + "</CustCount>", salesPerson.Send("CUSTCOUNT"));
                Assert.Equal("<CustCount>" + Database.Data.Tables["Customer"].Rows.Count + "</CustCount>", admin.Send("CUSTCOUNT"));
            }
        }

        [Fact]
        public void ReportActionGivesTheEntriesDetailAndSummary()
        {
            string all = Report(1, "");
            // Action 1 lists the four entries in the report's range. The fifth NetAmt, at index 4,
            // is the summary total of 2050.
            Assert.Equal(new[] { "A1", "A2", "B1", "A3" }, Server.Values(all, "EntryNo"));
            Assert.Equal(new[] { "4", "2050" }, new[] { Server.Values(all, "Count")[0], Server.Values(all, "NetAmt")[4] });
            Assert.Equal(new[] { "A1", "B1" }, Server.Values(Report(1, "1"), "EntryNo"));
            // An unknown action gives an empty reply.
            Assert.Equal("", Report(9, ""));
        }
    }
}
