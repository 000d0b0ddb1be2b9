// Stand-in for the product's SystemClass library: the settings of the user logged in and the
// registration, and the shared types that the program names.
namespace SystemClass
{
    public static class General
    {
        // NoOfRegMobileUsers and RegSrNo come from the product's registration, which this stand-in
        // does not have: they stay 0 and "".
        public static SystemDef objSystemDef = new SystemDef();

        public class SystemDef
        {
            public long UserID;
            public bool IsAdmin;
            public string UserLocationID = "";
            public long UserDefLocationID;
            public int NoOfRegMobileUsers;
            public string RegSrNo = "";
        }

        public class ColumnStr
        {
            public string FieldName;
            public string Caption;
            public int ColumnWidth;
            public string DataType;
        }

        public enum FormMode { Edit }

        public enum Transactions { ImageFile }
    }
}
