// Stand-in for the product's data layer (GeneralClass): its database is Database.xml, loaded once
// beside this assembly and changed in memory only, and its stored procedures are written below in C#.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

namespace GeneralClass
{
    internal static class Database
    {
        private static DataSet data;

        internal static DataSet Data
        {
            get
            {
                if (data == null)
                {
                    DataSet ds = new DataSet();
                    ds.ReadXml(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Database).Assembly.CodeBase).LocalPath), "Database.xml"), XmlReadMode.ReadSchema);
                    ds.AcceptChanges();
                    data = ds;
                }
                return data;
            }
        }

        internal static IEnumerable<DataRow> Rows(string table)
        {
            return Data.Tables[table].Rows.Cast<DataRow>();
        }

        internal static DataRow Find(string table, string column, object value)
        {
            return Rows(table).FirstOrDefault(r => SwilConvert.ToString(r[column]) == SwilConvert.ToString(value));
        }

        // The column of the row whose key (the first column) is id, "" when there is none.
        internal static string Name(string table, object id, string column)
        {
            DataRow row = Find(table, Data.Tables[table].Columns[0].ColumnName, id);
            return row == null ? "" : SwilConvert.ToString(row[column]);
        }

        internal static DataSet Set(params DataTable[] tables)
        {
            DataSet ds = new DataSet();
            ds.Tables.AddRange(tables);
            return ds;
        }

        internal static DataTable Scalar(object value, string name = "Result")
        {
            DataTable result = new DataTable(name);
            result.Columns.Add("Value", value.GetType());
            result.Rows.Add(value);
            return result;
        }

        internal static long Next(IEnumerable<DataRow> rows, string column)
        {
            return rows.Select(r => SwilConvert.ToInt64(r[column])).DefaultIfEmpty().Max() + 1;
        }

        // A table of the database's schema holding copies of the given rows.
        internal static DataTable Table(string table, IEnumerable<DataRow> rows)
        {
            DataTable result = Data.Tables[table].Clone();
            foreach (DataRow row in rows)
            {
                result.ImportRow(row);
            }
            result.AcceptChanges();
            return result;
        }

        // Adds from's columns that to lacks, then from's rows.
        internal static DataTable Copy(DataTable from, DataTable to)
        {
            foreach (DataColumn column in from.Columns)
            {
                if (!to.Columns.Contains(column.ColumnName))
                {
                    to.Columns.Add(column.ColumnName, column.DataType);
                }
            }
            foreach (DataRow row in from.Rows)
            {
                DataRow added = to.NewRow();
                foreach (DataColumn column in from.Columns)
                {
                    added[column.ColumnName] = row[column];
                }
                to.Rows.Add(added);
            }
            return to;
        }
    }

    public static class GlobalConnection
    {
        public static void GetDataSet(DataSet ds, string spName, string[] paraName, object[] paraValue, string connectionString)
        {
            DataTable[] results = Run(spName, paraName, paraValue);
            for (int i = 0; i < results.Length; i++)
            {
                if (ds.Tables.Count <= i)
                {
                    ds.Tables.Add(results[i].TableName);
                }
                Database.Copy(results[i], ds.Tables[i]);
            }
        }

        public static void GetDataTable(DataTable dt, string spName, string connectionString)
        {
            Database.Copy(Run(spName, null, null)[0], dt);
        }

        public static DataTable GetDataTable(string spName, string[] paraName, object[] paraValue, string connectionString)
        {
            return Run(spName, paraName, paraValue)[0];
        }

        public static object ExecuteSPReturnId(string spName, string[] paraName, object[] paraValue, object returnValue, string connectionString)
        {
            return ExecuteSPReturn(spName, paraName, paraValue, returnValue, connectionString);
        }

        public static object ExecuteSPReturn(string spName, string[] paraName, object[] paraValue, object returnValue, string connectionString)
        {
            DataTable result = Run(spName, paraName, paraValue)[0];
            return result.Rows.Count > 0 ? result.Rows[0][0] : returnValue;
        }

        private static DataTable[] Run(string spName, string[] paraName, object[] paraValue)
        {
            Dictionary<string, object> para = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; paraName != null && i < paraName.Length; i++)
            {
                para[paraName[i]] = paraValue[i];
            }
            Func<string, object> value = name => para.ContainsKey(name) ? para[name] : null;

            switch (spName)
            {
                case "uspProductGetAll":
                    return new[] { Page("Product", "", value) };
                case "uspCustomerGetAll":
                    long referBy = SwilConvert.ToInt64(value("FKReferByID"));
                    DataTable customers = Page("Customer", referBy > 0 ? " And FKReferByID = " + referBy : "", value);
                    customers.Columns.Add("Station", typeof(string));
                    foreach (DataRow row in customers.Rows)
                    {
                        row["Station"] = Database.Name("Station", row["FKStationID"], "Station");
                    }
                    return new[] { customers };
                case "uspReferByGetAll":
                    return new[] { Database.Table("ReferBy", Database.Rows("ReferBy").Where(r => SwilConvert.ToString(r["ReferByFor"]) == SwilConvert.ToString(value("ReferByFor")))) };
                case "uspReferByGetID":
                    return new[] { Database.Scalar(ReferById(SwilConvert.ToString(value("ReferBy")))) };
                case "uspGetMobileUserCount":
                    return new[] { Database.Scalar(Database.Rows("MobileApp").Count(r => SwilConvert.ToBoolean(r["IsLoggedIn"]))) };
                case "uspBranchGetAll":
                    return new[] { Database.Data.Tables["Branch"] };
                case "uspGetProductByBarcode":
                    return ProductByBarcode(SwilConvert.ToInt64(value("Barcode")), SwilConvert.ToInt64(value("FKLocationID")));
                case "uspProductGet":
                    return new[] { ProductStock(SwilConvert.ToInt64(value("MainID")), SwilConvert.ToInt64(value("LocationID"))) };
                case "uspBatchLastLotDtlGet":
                    return new[] { Database.Table("Lot", Database.Rows("Lot").Where(r => SwilConvert.ToInt64(r["FKProdID"]) == SwilConvert.ToInt64(value("FKProdID"))).OrderByDescending(r => SwilConvert.ToInt64(r["PKLotID"])).Take(1)) };
            }
            throw new ArgumentException("No such stored procedure: " + spName);
        }

        // Rows with PKID above the given one, in PKID order, at most RecordCount when it is above 0;
        // Prefix is a filter fragment that is appended as it is.
        private static DataTable Page(string table, string filter, Func<string, object> value)
        {
            IEnumerable<DataRow> rows = Database.Data.Tables[table].Select("PKID > " + SwilConvert.ToInt64(value("PKID")) + filter + SwilConvert.ToString(value("Prefix")), "PKID");
            int recordCount = SwilConvert.ToInt32(value("RecordCount"));
            return Database.Table(table, recordCount > 0 ? rows.Take(recordCount) : rows);
        }

        internal static long ReferById(string referBy)
        {
            DataRow row = Database.Rows("ReferBy").FirstOrDefault(r => string.Equals(SwilConvert.ToString(r["ReferBy"]), referBy, StringComparison.OrdinalIgnoreCase));
            return row == null ? 0 : SwilConvert.ToInt64(row["PKID"]);
        }

        private static DataTable[] ProductByBarcode(long barcode, long locationId)
        {
            DataRow[] lots = Database.Rows("Lot").Where(r => r["Barcode"].Equals(barcode) && SwilConvert.ToInt64(r["FKLocationID"]) == locationId).ToArray();
            IEnumerable<DataRow> products = lots.Length > 0
                ? Database.Rows("Product").Where(r => SwilConvert.ToInt64(r["PKID"]) == SwilConvert.ToInt64(lots[0]["FKProdID"]))
                : Database.Rows("Product").Where(r => r["Barcode"].Equals(barcode));
            return new[] { Database.Table("Product", products), Database.Table("Lot", lots) };
        }

        // The product, its CurrQty summed over its lots at the location when it has some there.
        private static DataTable ProductStock(long productId, long locationId)
        {
            DataTable product = Database.Table("Product", Database.Rows("Product").Where(r => SwilConvert.ToInt64(r["PKID"]) == productId));
            DataRow[] lots = Database.Rows("Lot").Where(r => SwilConvert.ToInt64(r["FKProdID"]) == productId && SwilConvert.ToInt64(r["FKLocationID"]) == locationId).ToArray();
            if (product.Rows.Count > 0 && lots.Length > 0)
            {
                product.Rows[0]["CurrQty"] = lots.Sum(r => SwilConvert.ToDecimal(r["CurrQty"]));
            }
            return product;
        }
    }

    public static class SwilConvert
    {
        public static string ToString(object value)
        {
            return value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        public static decimal ToDecimal(object value)
        {
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            decimal result;
            return decimal.TryParse(ToString(value).Trim(), NumberStyles.Any, CultureInfo.CurrentCulture, out result) ? result : 0;
        }

        public static short ToInt16(object value)
        {
            return (short)Math.Round(ToDecimal(value));
        }

        public static int ToInt32(object value)
        {
            return (int)Math.Round(ToDecimal(value));
        }

        public static long ToInt64(object value)
        {
            return (long)Math.Round(ToDecimal(value));
        }

        public static bool ToBoolean(object value)
        {
            bool result;
            return bool.TryParse(ToString(value).Trim(), out result) ? result : ToDecimal(value) != 0;
        }

        public static char ToChar(object value)
        {
            string text = ToString(value);
            return text.Length > 0 ? text[0] : '\0';
        }

        public static DateTime ToDateTime(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            DateTime result;
            return DateTime.TryParse(ToString(value), CultureInfo.CurrentCulture, DateTimeStyles.None, out result)
                || DateTime.TryParse(ToString(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : default(DateTime);
        }

        public static decimal RoundQty(object value)
        {
            return Math.Round(ToDecimal(value), 3);
        }
    }
}
