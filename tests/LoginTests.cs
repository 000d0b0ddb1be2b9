using System;
using GeneralClass;
using SystemClass;
using Xunit;

namespace Tests
{
    public class LoginTests
    {
        public static string User(string user, string password, string salesPerson, string mac)
        {
            return Server.Send("USER:<NewDataSet><USER>" + user + "</USER><PWD>" + password + "</PWD><SALESPERSON>" + salesPerson
                + "</SALESPERSON><APPNAME>SalesApp</APPNAME><MAC>" + mac + "</MAC></NewDataSet>");
        }

        private static string Report(int action, string id)
        {
            return Server.Send("<Report><Action>" + action + "</Action><FromDate>2015-06-01</FromDate><ToDate>2015-06-30</ToDate><ID>" + id + "</ID></Report>");
        }

        private static string LogOut()
        {
            return Server.Send("LOGOUT:<NewDataSet><APPNAME>SalesApp</APPNAME><MAC>AA:01</MAC></NewDataSet>");
        }

        private static object LoggedIn(string mac)
        {
            return Database.Find("MobileApp", "MAC", mac)["IsLoggedIn"];
        }

        [Fact]
        public void UserAnswersEachLoginBranch()
        {
            string newMac = Guid.NewGuid().ToString();
            Assert.Equal("Please check User Name And Password", User("admin", "ADMIN", "", "AA:01"));
            Assert.Equal("Please check Sales Person", User("admin", "admin", "nobody", "AA:01"));
            Assert.Equal("New Mobile Added, Please contact with Administrator to Activate this Mobile", User("admin", "admin", "", newMac));
            Assert.Equal("Mobile is Inactive, Please contact with Administrator to Activate this Mobile", User("admin", "admin", "", newMac));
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
        public void ReportActionGivesTheEntriesDetailAndSummary()
        {
            string all = Report(1, "");
            Assert.Equal(new[] { "A1", "A2", "B1", "A3" }, Server.Values(all, "EntryNo"));
            Assert.Equal(new[] { "4", "2050" }, new[] { Server.Values(all, "Count")[0], Server.Values(all, "NetAmt")[4] });
            Assert.Equal(new[] { "A1", "B1" }, Server.Values(Report(1, "1"), "EntryNo"));
            Assert.Equal("", Report(9, ""));
        }
    }
}
