/*
 * Serializes a DataSet to JSON for Newtonsoft.Json by nesting each Product row under the
 * InvoiceDtl row with the same InvoiceNo text. Each invoice becomes an object keyed by column
 * caption, plus a "Product" array, and all of them are collected under "Invoice Detail". Reading
 * JSON back into a DataSet throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;

namespace WebSocketServer
{
    class CustomDatasetConvertor : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DataSet);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            DataSet ds = (DataSet)value;
            DataTable dtInvoice = ds.Tables["InvoiceDtl"];
            JObject json = new JObject();
            JArray arrJsonHeader = new JArray();

            foreach (DataRow row in dtInvoice.Rows)
            {
                JObject jsonHeader = new JObject();
                foreach (DataColumn c in dtInvoice.Columns)
                {
                    // Every cell is written as its ToString() text, so numbers and dates lose
                    // their type. JObject.Add throws if two columns share a caption.
                    jsonHeader.Add(c.Caption, row[c].ToString());
                }
                string invoiceNo = row["InvoiceNo"].ToString();

                DataTable dtProduct = ds.Tables["Product"];
                JArray arrJsonLine = new JArray();
                // All Product rows are scanned again for each invoice. An invoice with no matching
                // products gets an empty array.
                foreach (DataRow rowD in dtProduct.Rows)
                {
                    JObject jsonLine = new JObject();
                    if (invoiceNo == rowD["InvoiceNo"].ToString())
                    {
                        foreach (DataColumn c in dtProduct.Columns)
                        {
                            jsonLine.Add(c.Caption, rowD[c].ToString());
                        }
                        arrJsonLine.Add(jsonLine);
                    }
                }
                // This throws if InvoiceDtl already has a column captioned "Product".
                jsonHeader.Add("Product", arrJsonLine);
                arrJsonHeader.Add(jsonHeader);
            }

            json.Add("Invoice Detail", arrJsonHeader);
            json.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
