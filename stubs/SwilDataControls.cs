// Stand-in for the product's SwilDataControls library: its DataSet and DataTable, and the typed
// sets, tables and rows that the program names, whose properties read and write the row's columns.
using System;
using System.Collections;
using System.Data;
using GeneralClass;

namespace SwilDataControls
{
    public class SwilDataSet : DataSet
    {
        // A typed table, with the columns of the database table schemaTable when one is named.
        protected SwilDataTable<TRow> AddTable<TRow>(string name, string schemaTable = null) where TRow : DataRow
        {
            SwilDataTable<TRow> table = new SwilDataTable<TRow>(name);
            if (schemaTable != null)
            {
                Database.Copy(Database.Data.Tables[schemaTable].Clone(), table);
            }
            Tables.Add(table);
            return table;
        }
    }

    public class SwilDataTable : DataTable, IEnumerable
    {
        public SwilDataTable()
        {
        }

        public SwilDataTable(string name) : base(name)
        {
        }

        public int Count
        {
            get { return Rows.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return Rows.GetEnumerator();
        }
    }

    public class SwilDataTable<TRow> : SwilDataTable where TRow : DataRow
    {
        public SwilDataTable()
        {
        }

        public SwilDataTable(string name) : base(name)
        {
        }

        public TRow this[int index]
        {
            get { return (TRow)Rows[index]; }
        }

        public TRow GetNewRow()
        {
            return (TRow)NewRow();
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return (TRow)Activator.CreateInstance(typeof(TRow), builder);
        }
    }
}

namespace SwilDataControls.DataSets
{
    public class dsProductList : SwilDataSet
    {
    }

    public class dsProductMaster : SwilDataSet
    {
        public SwilDataTable<drProduct> Product { get; }

        public dsProductMaster()
        {
            Product = AddTable<drProduct>("Product");
        }
    }

    public class dsProduct : SwilDataSet
    {
        public SwilDataTable<drProduct> Product { get; }
        public SwilDataTable<drLot> Lot { get; }

        public dsProduct()
        {
            Product = AddTable<drProduct>("Product");
            Lot = AddTable<drLot>("Lot");
        }
    }

    public class dsCustVend : SwilDataSet
    {
        public SwilDataTable<drCustVend> Transaction { get; }

        // partyType: 'c' for customers.
        public dsCustVend(char partyType)
        {
            Transaction = AddTable<drCustVend>("Transaction", "Customer");
        }
    }

    public class dsReferBy : SwilDataSet
    {
        public SwilDataTable Transaction { get; } = new SwilDataTable("Transaction");

        public dsReferBy()
        {
            Tables.Add(Transaction);
        }
    }

    public class dsMessage : SwilDataSet
    {
        public SwilDataTable<drMessage> Messages { get; }

        public dsMessage()
        {
            Messages = AddTable<drMessage>("Messages");
            Messages.Columns.Add("Message", typeof(string));
        }
    }

    public class dsStation : SwilDataSet
    {
        public SwilDataTable<drStation> Station_Mas { get; }

        public dsStation()
        {
            Station_Mas = AddTable<drStation>("Station_Mas", "Station");
        }
    }

    public class drProduct : DataRow
    {
        public drProduct(DataRowBuilder builder) : base(builder)
        {
        }

        public object PKID { get => this["PKID"]; set => this["PKID"] = value; }
        public object NameToDisplay { get => this["NameToDisplay"]; set => this["NameToDisplay"] = value; }
        public object Alias { get => this["Alias"]; set => this["Alias"] = value; }
        public object Unit1 { get => this["Unit1"]; set => this["Unit1"] = value; }
        public object Unit2 { get => this["Unit2"]; set => this["Unit2"] = value; }
        public object ProdConv1 { get => this["ProdConv1"]; set => this["ProdConv1"] = value; }
        public object MRP { get => this["MRP"]; set => this["MRP"] = value; }
        public object SaleRate { get => this["SaleRate"]; set => this["SaleRate"] = value; }
        public object CurrQty { get => this["CurrQty"]; set => this["CurrQty"] = value; }
        public object SellLoose { get => this["SellLoose"]; set => this["SellLoose"] = value; }
        public object Barcode { get => this["Barcode"]; set => this["Barcode"] = value; }
        public object MRPSaleRateUnit { get => this["MRPSaleRateUnit"]; set => this["MRPSaleRateUnit"] = value; }
    }

    public class drLot : DataRow
    {
        public drLot(DataRowBuilder builder) : base(builder)
        {
        }

        public object PKLotID { get => this["PKLotID"]; set => this["PKLotID"] = value; }
        public object MRP { get => this["MRP"]; set => this["MRP"] = value; }
        public object SaleRate { get => this["SaleRate"]; set => this["SaleRate"] = value; }
        public object Barcode { get => this["Barcode"]; set => this["Barcode"] = value; }
        public object MRPSaleRateUnit { get => this["MRPSaleRateUnit"]; set => this["MRPSaleRateUnit"] = value; }
        public object ProdConv1 { get => this["ProdConv1"]; set => this["ProdConv1"] = value; }
    }

    public class drCustVend : DataRow
    {
        public drCustVend(DataRowBuilder builder) : base(builder)
        {
        }

        public object Party { get => this["Party"]; set => this["Party"] = value; }
        // The customer's name, as Party.
        public object Customer { get => Party; set => Party = value; }
        public object Alias { get => this["Alias"]; set => this["Alias"] = value; }
        public object Address { get => this["Address"]; set => this["Address"] = value; }
        public object FKStationID { get => this["FKStationID"]; set => this["FKStationID"] = value; }
        public object Phone1 { get => this["Phone1"]; set => this["Phone1"] = value; }
        public object Phone2 { get => this["Phone2"]; set => this["Phone2"] = value; }
        public object Email { get => this["Email"]; set => this["Email"] = value; }
        public object GSTNo { get => this["GSTNo"]; set => this["GSTNo"] = value; }
        public object GSTDate { get => this["GSTDate"]; set => this["GSTDate"] = value; }
        public object Composition { get => this["Composition"]; set => this["Composition"] = value; }
        public object CompIDate { get => this["CompIDate"]; set => this["CompIDate"] = value; }
        public object CompVDate { get => this["CompVDate"]; set => this["CompVDate"] = value; }
        public object IsDefaulter { get => this["IsDefaulter"]; set => this["IsDefaulter"] = value; }
        public object DiscDate { get => this["DiscDate"]; set => this["DiscDate"] = value; }
        public object FKUserID { get => this["FKUserID"]; set => this["FKUserID"] = value; }
    }

    public class drMessage : DataRow
    {
        public drMessage(DataRowBuilder builder) : base(builder)
        {
        }

        public object Message { get => this["Message"]; set => this["Message"] = value; }
    }

    public class drStation : DataRow
    {
        public drStation(DataRowBuilder builder) : base(builder)
        {
        }

        public object PKID { get => this["PKID"]; set => this["PKID"] = value; }
    }
}
