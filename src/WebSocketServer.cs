/*
 * Runs a Fleck WebSocket server that takes text commands from mobile sales clients, calls the
 * business-service and stored-procedure layers for each one, and sends back an XML, JSON or
 * plain-text reply. A command name is the text before the message's first colon, or the whole
 * message when there is no colon, and most handlers parse an XML payload that starts at the first
 * '<'. Each new connection works on a memberwise clone of the server object, so the login and
 * paging fields belong to that connection; some handlers run on the clone and others on the server
 * instance itself. A connection must log in with USER before any other command is served, except
 * COMPANY and LOGOUT. Progress, requests and errors go to a log text box on a frmWebSocket window,
 * partly through BeginInvoke.
 */
using System;
using System.Collections.Generic;
using Fleck;
using System.Data;
using System.IO;
using System.Xml;
using wsTrekkerWinServices;
using wsTrekkerWinServices.Reports;
using System.Linq;
using System.Text.RegularExpressions;
using GeneralClass;
using SystemClass;
using SwilDataControls.DataSets;
using BaseForms;
using Newtonsoft.Json;

namespace WebSocketServer
{
    /// <summary>
    /// Serves two roles: the instance built by the constructor owns the listener and the log
    /// window, and the per-connection clones made in Start's callback carry session state in the
    /// same fields. Dispose closes the window and the Fleck server.
    /// </summary>
    public class WebSocketServer : IDisposable
    {
        /// <summary>
        /// Passed to every GlobalConnection call in this class; no method here assigns it.
        /// </summary>
        private string ConnectionString = "";
        /// <summary>
        /// Page size for product and customer paging. A page that returns fewer rows than this is
        /// treated as the last one and is marked with an End element holding EOF.
        /// </summary>
        private int NoOfRecords = 1000;        
        /// <summary>
        /// Counts paging requests in the current run of GetProductXML or GetCustomerXML. It is
        /// reset to 0 when a connection opens and when a last or empty page is sent. From the
        /// second call of a run, a request without a start code continues from the last code seen.
        /// Product and customer paging share this one counter.
        /// </summary>
        private int Counter;
        /// <summary>
        /// PKID of the last row of the previous product page, used as the next start code; set to
        /// "0" after an empty page.
        /// </summary>
        private string LastProductCode;
        /// <summary>
        /// PKID of the last row of the previous customer page; set to "" after an empty page.
        /// </summary>
        private string LastCustomerCode;
        /// <summary>
        /// Upper-cased SALESPERSON element from the last login message. Login passes it to
        /// validation and resolves it to FKReferByID.
        /// </summary>
        private String salesPerson = "";
        /// <summary>
        /// Upper-cased USER element from the last login message on this connection; it is kept
        /// between logins when a later USER message has no XML.
        /// </summary>
        private string userName;
        /// <summary>
        /// Positive after a successful login; Login stores zero or a negative status code
        /// otherwise, and LogOut sets it back to 0. The gate in OnMessage refuses most commands
        /// while it is 0 or less, and product, customer and invoice-save queries pass it on as the
        /// user id.
        /// </summary>
        private long UserId;
        /// <summary>
        /// Refer-by id resolved from the sales person at login; the customer count and customer
        /// paging queries pass it to narrow their results.
        /// </summary>
        private long FKReferByID;
        /// <summary>
        /// Log window; the clones copy only the reference, so every connection writes to the same
        /// text box.
        /// </summary>
        private frmWebSocket objfrmwebsocket;
        /// <summary>
        /// Fleck listener; the clones also hold this same reference.
        /// </summary>
        private Fleck.WebSocketServer server;

        /// <summary>
        /// Matches the parameterless Invoke*Method log writers so they can be queued with
        /// BeginInvoke.
        /// </summary>
        public delegate void InvokeDelegate();
        /// <summary>
        /// Matches InvokeLoginMethod so the login details can be passed as BeginInvoke arguments.
        /// </summary>
        public delegate void InvokeDelegateLogin(string user, string salesperson, string mac, string appname, string xmldata);
        /// <summary>
        /// Matches InvokeLogOutMethod for BeginInvoke with arguments.
        /// </summary>
        public delegate void InvokeDelegateLogout(string appname, string mac, string xmldata);

        /// <summary>
        /// Builds and shows the log window, then starts listening and wires the connection events
        /// inside Start's callback. Any exception during this setup is written to the log box and
        /// does not reach the caller.
        /// </summary>
        public WebSocketServer(string Host, int Port)
        {
            try
            {
                // A port of 0 is replaced by 81 before the URL is built.
                if (Port == 0)
                {
                    Port = 81;
                }
                // The window is created and shown before Start, so the handlers' BeginInvoke calls
                // have a window to post to.
                objfrmwebsocket = new frmWebSocket(Host, Port.ToString());
                // Tells Fleck's own logger to emit debug-level messages.
                FleckLog.Level = LogLevel.Debug;
                // A connection is added when it opens and removed when it closes.
                List<IWebSocketConnection> allsockets = new List<IWebSocketConnection>();
                server = new Fleck.WebSocketServer("ws://" + Host + ":" + Port.ToString().Trim());
                objfrmwebsocket.Show();
                // The callback runs once for each incoming connection and sets that connection's
                // error, open, close and message handlers.
                server.Start(socket =>
                {
                    // Each connection keeps its own login and paging: the fields that Login and the paging jobs set.
                    WebSocketServer session = (WebSocketServer)MemberwiseClone();
                    // Any socket error closes the connection; the exception itself is not logged.
                    socket.OnError = ex =>
                    {
                        socket.Close();
                    };
                    socket.OnOpen = () =>
                    {
                        // BeginInvoke queues the log write on the thread that owns the text box,
                        // not on the socket's event thread.
                        objfrmwebsocket.txtWebsocketMsgLog.BeginInvoke(new InvokeDelegate(InvokeOpenMethod));
                        // Starts a fresh paging run, so the first PRODUCT or CUSTOMER request on
                        // this connection uses its own start code.
                        session.Counter = 0;
                        allsockets.Add(socket);
                    };
                    socket.OnClose = () =>
                    {
                        // Logs the disconnect through the window's thread and drops the socket
                        // from the list.
                        objfrmwebsocket.txtWebsocketMsgLog.BeginInvoke(new InvokeDelegate(InvokeCloseMethod));
                        allsockets.Remove(socket);
                    };
                    // Works out one reply per message and sends it. An unknown command leaves the
                    // reply as an empty string, and that empty string is still sent.
                    socket.OnMessage = message =>
                    {
                        string xmlData = "";
                        string MethodName = "";
                        // For example "PRODUCT:<PDCODE>5</PDCODE>" gives "PRODUCT", "SERIES:SINV"
                        // gives "SERIES", and a bare "REFERBY" gives the whole message.
                        if (message.Contains(':'))
                        {
                            MethodName = message.Substring(0, message.IndexOf(':'));
                        }
                        else
                        {
                            MethodName = message;
                        }
                        // The gate reads the connection's own UserId. For example, "product:..."
                        // sent before login is answered "Please Login First", while "company"
                        // passes because the name is upper-cased before the test. Report requests
                        // are checked here too, since this test comes before the Action test.
                        if (session.UserId <= 0 && !new[] { "USER", "COMPANY", "LOGOUT" }.Contains(MethodName.ToUpper()))
                        {
                            xmlData = "Please Login First";
                        }
                        else if (message.Contains("<Action>"))
                        {
                            // Any message containing an Action element goes to GetReport, whatever
                            // its command name. It runs on the server instance.
                            xmlData = GetReport(message);
                        }
                        else
                        {
                            // Names are compared after upper-casing; handlers called on session
                            // read or change that connection's fields, and the others run on the
                            // server instance.
                            switch (MethodName.ToUpper())
                            {
                                case "PRODUCT":
                                    // Runs on the clone so that Counter and LastProductCode page
                                    // per connection.
                                    xmlData = session.GetProductXML(message);
                                    break;
                                case "CUSTOMER": 
                                    // Runs on the clone for per-connection paging and for that
                                    // login's UserId and FKReferByID.
                                    xmlData = session.GetCustomerXML(message);
                                    break;
                                case "REFERBY":
                                    // Needs no login fields; it lists refer-by rows with status C.
                                    xmlData = GetReferByXML(message);
                                    break;
                                case "BARCODE":
                                    // Looks up one product by barcode; the series in the payload
                                    // picks the stock location.
                                    xmlData = GetBarcodeXML(message);
                                    break;
                                case "PRODADD":
                                    // Works out a line amount for a product and quantity.
                                    xmlData = GetProdNetAmt(message);
                                    break;
                                case "USER":
                                    // Runs on the clone, so UserId, userName, salesPerson and
                                    // FKReferByID are stored for this connection only.
                                    xmlData = session.Login(message);
                                    break;
                                case "CUSTCOUNT":
                                    // Uses this connection's UserId and FKReferByID as filters.
                                    xmlData = session.GetCustomerCount(message);
                                    break;
                                case "PRODCOUNT":
                                    // Uses this connection's UserId as a filter.
                                    xmlData = session.GetProductCount(message);
                                    break;
                                case "LOGOUT":
                                    // Runs on the clone so that resetting UserId logs out this
                                    // connection only.
                                    xmlData = session.LogOut(message);
                                    break;
                                case "TRAN":
                                    // TRAN and RCPT both go to Save; the transaction type is taken
                                    // from the TranAlias column in the payload.
                                    xmlData = Save(message);
                                    break;
                                case "PRINT":
                                    // Prints an existing entry again, found by series and entry
                                    // number.
                                    xmlData = Reprint(message);
                                    break;
                                case "COMPANY":
                                    // Allowed before login and lists the branches that have a
                                    // WebSocket port set.
                                    xmlData = GetCompany(message);
                                    break;
                                case "CURSTOCK":
                                    // The reply is plain text with scheme, stock and lot scheme
                                    // parts, not XML.
                                    xmlData = GetCurrentStock(message);
                                    break;
                                case "SERIES":
                                    // The text after the colon picks the SINV-only list or the
                                    // combined list.
                                    xmlData = GetSeries(message);
                                    break;

                                case "SCHEMA":
                                    // Ignores the message and returns receivable totals grouped by
                                    // station.
                                    xmlData = GetSchema(message);
                                    break;
                                case "CUSTOS":
                                    // The reply is a JSON array wrapped in an OSDetail object.
                                    xmlData = GetOutstandingRcpt(message);
                                    break;
                                case "RCPT":
                                    xmlData = Save(message);
                                    break;
                                case "INVOICELIST":
                                    // The reply is indented JSON of the home-delivery invoices for
                                    // a sales person.
                                    xmlData = GetInvoiceList(message);
                                    break;
                                case "INVOICESAVE":
                                    // Runs on the clone because the save passes this connection's
                                    // UserId.
                                    xmlData = session.InvoiceSave(message);
                                    break;
                                case "ORDERDETAIL":
                                    xmlData = GetOrderDetail(message);
                                    break;
                                case "CONVERTORDTOINV":
                                    // The bool result is sent as the text "True" or "False".
                                    xmlData = Convert.ToString(ConvertOrdToInv(message));
                                    break;
                                case "SINVGET":
                                    // Returns one sales entry's header and detail rows as XML.
                                    xmlData = GetSalesInv(message);
                                    break;
                                case "CUSTADD":
                                    // Adds or edits a customer; the reply is validation messages
                                    // or whatever the save reports.
                                    xmlData = CustomerAdd(message);
                                    break;
                                case "LOCATION":
                                    // Replies "Success" unless storing the location data throws.
                                    xmlData = LocationAdd(message);
                                    break;
                            }
                        }
                        
                        // Exactly one Send per message, even when the reply is empty.
                        socket.Send(xmlData);

                    };

                });
            }
            catch (Exception ex)
            {
                // A failure to create or start the server ends up here, and the constructor
                // returns normally.
                objfrmwebsocket.txtWebsocketMsgLog.AppendText(ex.Message);
                objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
            }
        }

        /// <summary>
        /// Runs on the window's thread through BeginInvoke from OnOpen.
        /// </summary>
        public void InvokeOpenMethod()
        {
            string strmsg = "\r\n" + DateTime.Now.ToString() + "\t Client Connected!!";
            this.objfrmwebsocket.txtWebsocketMsgLog.AppendText(strmsg);
            this.objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
        }
        /// <summary>
        /// Picks a connected or refused line by whether the reply contains "UserLimit", which among
        /// Login's own replies only the success text has.
        /// </summary>
        public void InvokeLoginMethod(string user, string salesperson, string mac, string appname, string xmldata)
        {
            string strmsg = "";
            if (xmldata.Contains("UserLimit"))
            {
                // The sales person is shown only when the login message supplied one.
                if (salesperson!="")
                {
                    strmsg = "\r\n\r\n" + DateTime.Now.ToString() + "\t USER : " + user + " SalesPerson :" + salesperson + " \r\nMAC : " + mac + " \r\nConnected on  " + appname;
                }
                else
                {
                    strmsg = "\r\n\r\n" + DateTime.Now.ToString() + "\t USER : " + user + " \r\nMAC : " + mac + " \r\nConnected on  " + appname;
                }
                
            }
            else
            {
                // A refused login logs the whole reply text as the reason.
                strmsg = "\r\n\r\n" + DateTime.Now.ToString() + "\t USER : " + user + "\r\nMAC :" + mac + "\r\nUnable to Connect .\r\n" + xmldata;
            }
            this.objfrmwebsocket.txtWebsocketMsgLog.AppendText(strmsg);
            this.objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
        }
        public void InvokeCloseMethod()
        {
            string strmsg = "\r\n" + DateTime.Now.ToString() + "\t Client Disconnected !! ";
            this.objfrmwebsocket.txtWebsocketMsgLog.AppendText(strmsg);
            this.objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
        }
        /// <summary>
        /// A non-empty reply means LogOut reached its success branch; an empty one logs a failure.
        /// </summary>
        public void InvokeLogOutMethod(string appname, string mac, string xmldata)
        {
            string strmsg = "";
            if (xmldata != "")
            {
                strmsg = "\r\n" + DateTime.Now.ToString() + "\t Client: " + mac + " on " + appname + "   Logged out Successfully !!";
            }
            else
            {
                strmsg = "\r\n" + DateTime.Now.ToString() + "\t Unable to LogOut !!";
            }
            this.objfrmwebsocket.txtWebsocketMsgLog.AppendText(strmsg);
            this.objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
        }
        /// <summary>
        /// Posted by GetCustomerXML after every call, including calls that return no rows.
        /// </summary>
        public void InvokeCustomerImportMethod()
        {
            string strmsg = "\r\n" + DateTime.Now.ToString() + "\t Customer Imported Successfully !!";
            this.objfrmwebsocket.txtWebsocketMsgLog.AppendText(strmsg);
            this.objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
        }
        /// <summary>
        /// Posted by GetProductXML after every call, including an EOF-only page.
        /// </summary>
        public void InvokeProductImportMethod()
        {
            string strmsg = "\r\n" + DateTime.Now.ToString() + "\t Products Imported Successfully !! ";
            this.objfrmwebsocket.txtWebsocketMsgLog.AppendText(strmsg);
            this.objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
        }
        /// <summary>
        /// Posted by GetBarcodeXML even when no product matched and the reply is empty.
        /// </summary>
        public void InvokeBarcodeMethod()
        {
            string strmsg = "\r\n" + DateTime.Now.ToString() + "\t Barcode Scanned Successfully !! ";
            this.objfrmwebsocket.txtWebsocketMsgLog.AppendText(strmsg);
            this.objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
        }
        /// <summary>
        /// Posted by GetReferByXML after every call.
        /// </summary>
        public void InvokeReferByImportMethod()
        {
            string strmsg = "\r\n" + DateTime.Now.ToString() + "\t Referby Imported Successfully !!";
            this.objfrmwebsocket.txtWebsocketMsgLog.AppendText(strmsg);
            this.objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
        }

        //To check if user Name is Valid or not
        public string Login(string message)
        {
            // Parses the login XML, validates the user, then checks the registered mobile-user
            // limit and builds either a success reply with the menu XML or a status message. The
            // result is stored in UserId, which the message gate in OnMessage reads for every
            // later command on this connection.
            string request;
            string xml = "";
            string password = "";
            string mac = "";
            string appname = "";
            string schemeFlag = "";
            int userlimit;
            object mobileuser = 0;
            wsLogin objLogin = new wsLogin();

            // Without any '<' no element is read: the password stays empty and userName and
            // salesPerson keep their values from an earlier login on this connection.
            if (message.Contains('<'))
            {
                request = message.Substring(message.IndexOf('<'));
                // The lazy pattern with Singleline masks each PWD element's content, even across
                // lines. For example "<USER>A</USER><PWD>x1</PWD>" is logged as
                // "<USER>A</USER><PWD>****</PWD>".
                objfrmwebsocket.txtWebsocketMsgLog.AppendText(Regex.Replace(request, "<PWD>.*?</PWD>", "<PWD>****</PWD>", RegexOptions.Singleline) + "\r\n");
                objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
                XmlTextReader xmlreader1 = new XmlTextReader(new StringReader(request));
                while (xmlreader1.Read())
                {
                    if (xmlreader1.IsStartElement())
                    {
                        // Element names match case-sensitively; USER and SALESPERSON are
                        // upper-cased, and elements with any other name are ignored.
                        switch (xmlreader1.Name)
                        {
                            case "USER":
                                userName = xmlreader1.ReadString().ToUpper();
                                break;
                            case "PWD":
                                password = xmlreader1.ReadString();
                                break;
                            case "SALESPERSON":
                                salesPerson = xmlreader1.ReadString().ToUpper();
                                break;
                            case "APPNAME":
                                appname = xmlreader1.ReadString();
                                break;
                            case "MAC":
                                mac = xmlreader1.ReadString();
                                break;
                        }
                    }
                }

            }

       
            objfrmwebsocket.txtWebsocketMsgLog.AppendText(userName + " ****" + "\r\n");
            objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();

            // Validation runs when either the user name or the password is non-blank. When both
            // are blank the reply stays empty and UserId keeps its previous value.
            if (userName.Trim() != "" || password.Trim() != "")
            {
                // The branches below read the result this way: above 0 is a user id, -1 is a sales
                // person problem, -2 is a newly added mobile, -3 is an inactive mobile, and 0 is a
                // bad user name or password.
                UserId = objLogin.wsValidateLoginApp(userName, password, mac, appname,salesPerson);
                objfrmwebsocket.txtWebsocketMsgLog.AppendText(UserId.ToString()+"\r\n");
                objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();

                if (UserId > 0)
                {
                    string[] ParaName = { "ReferBy" };
                    object[] ParaValue = { salesPerson};
                    // Resolves the sales person to a refer-by id, passing the current FKReferByID
                    // as the fourth argument; the result filters this connection's customer
                    // queries.
                    FKReferByID = SwilConvert.ToInt64(GlobalConnection.ExecuteSPReturnId("uspReferByGetID", ParaName, ParaValue, FKReferByID, ConnectionString));
                    objfrmwebsocket.txtWebsocketMsgLog.AppendText(FKReferByID.ToString() + "\r\n");
                    objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
                    try
                    {
                        // Runs before the limit check, and any exception from this point on resets
                        // the login in the catch block.
                        mobileuser = GlobalConnection.ExecuteSPReturn("uspGetMobileUserCount", null, null, mobileuser, ConnectionString);
                        objfrmwebsocket.txtWebsocketMsgLog.AppendText(mobileuser.ToString() + "\r\n");
                        objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();

                        // The login is refused only when the registered limit is lower than the
                        // count. For example, a limit of 5 with a count of 6 is refused and a
                        // count of 5 is allowed. A refused login is marked in the login log
                        // through wsUpdateLoginApp, and UserId becomes -4 so the gate keeps
                        // refusing commands.
                        if (General.objSystemDef.NoOfRegMobileUsers < SwilConvert.ToInt32(mobileuser))
                        {
                            objLogin.wsUpdateLoginApp(appname, mac);

                            UserId = -4;
                            xml = "Login not allowed, Number of Registered users Exceed";
                        }
                        else
                        {
                            DataSet dsMenu;
                            string xmlMenu = "";
                            // Fixed values placed into the success reply text.
                            userlimit = 50000;
                            schemeFlag = "O";

                            // For example UserId 12 and app name "SALES" give "12  UserLimit:
                            // 50000  SchemeFlag:O  AppName :SALESUseLocation:", followed by the
                            // menu XML when there is one.
                            xml = UserId + "  UserLimit: " + userlimit.ToString() + "  SchemeFlag:" + schemeFlag + "  AppName :" + appname + "UseLocation:";
                            //XML of Menu
                            dsMenu = objLogin.wsGetAppMenu(appname);
                            // The first table is renamed so its rows appear as Menu elements in
                            // the XML.
                            if (dsMenu != null && dsMenu.Tables.Count > 0)
                            {
                                dsMenu.Tables[0].TableName = "Menu";
                                xmlMenu = dsMenu.GetXml();
                                xml += xmlMenu;
                            }
                        }
                    }
                    catch (Exception exep)
                    {
                        // Resetting to 0 keeps the connection logged out, and the exception text
                        // becomes the reply.
                        UserId = 0;
                        xml = exep.Message;
                    }
                }
                else if (UserId == -3)
                {
                    xml = "Mobile is Inactive, Please contact with Administrator to Activate this Mobile";
                }
                else if (UserId == -2)
                {
                    xml = "New Mobile Added, Please contact with Administrator to Activate this Mobile";
                }
                else if (UserId == -1)
                {
                    xml = "Please check Sales Person";
                }
                else if (UserId == 0)
                {
                    xml = "Please check User Name And Password";
                }
            }
            objfrmwebsocket.txtWebsocketMsgLog.AppendText(xml + "\r\n");
            objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
            // The reply is logged a second time as a formatted line, on the window's thread.
            objfrmwebsocket.txtWebsocketMsgLog.BeginInvoke(new InvokeDelegateLogin(InvokeLoginMethod), userName, salesPerson, mac, appname, xml);
                return xml;
        }
        /// <summary>
        /// Method for counting Products
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string GetProductCount(string message)
        {
            // Calls uspProductGetAll with an empty prefix, a record count of 0 and this
            // connection's UserId, and counts the returned rows; the message text is not read.
            int recordCount = 0;
            dsProductList objdsProd = new dsProductList();
            string[] paraName = { "Prefix", "RecordCount", "FKUserID"};
            object[] paraValue = { "",0, UserId };
            GlobalConnection.GetDataSet(objdsProd, "uspProductGetAll", paraName, paraValue, ConnectionString);
            recordCount = objdsProd.Tables[0].Rows.Count;
            return "<ProdCount>" + recordCount.ToString() + "</ProdCount>";            
        }
        public string GetCustomerCount(string message)
        {
            // Same as the product count, but also filtered by FKReferByID; the reply is wrapped in
            // CustCount.
            int recordCount = 0;
            dsCustVend objdsCust = new dsCustVend('c');
            string[] paraName = { "Prefix" , "RecordCount", "FKUserID", "FKReferByID" };
            object[] paraValue = { "", 0, UserId, FKReferByID };
            GlobalConnection.GetDataSet(objdsCust, "uspCustomerGetAll", paraName, paraValue, ConnectionString);
            recordCount = objdsCust.Tables[0].Rows.Count;
            return "<CustCount>" + recordCount.ToString() + "</CustCount>";
        }

       
        /// <summary>
        /// Method to Export Product Master's data
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string GetProductXML(string message)
        {
            // Returns one page of products as XML. The first request of a run uses the client's
            // PDCODE, or none; later requests without a PDCODE continue from LastProductCode. A
            // short page gets an End element holding EOF, and so does an empty one.
            string xmlData = "";
            string productCode = "";

            if (message.Contains('<'))
            {
                XmlTextReader xmlreader1 = new XmlTextReader(new StringReader(message.Substring(message.IndexOf('<'))));
                while (xmlreader1.Read())
                {
                    if (xmlreader1.IsStartElement())
                    {
                        if (xmlreader1.Name == "PDCODE")
                        {
                            productCode = xmlreader1.ReadString();
                        }
                    }
                }
            }

            // The increment comes first, so the first call of a run sees 1 and keeps the client's
            // code.
            Counter++;
            if (Counter > 1)
            {
                // A PDCODE sent on a later call still overrides the stored code.
                if (productCode == "")
                {
                    productCode = LastProductCode;
                }
            }

            dsProductMaster objdsProd = new dsProductMaster();

            string[] paraName = { "Prefix", "RecordCount", "FKUserID", "PKID" };
            object[] paraValue = { "", NoOfRecords, UserId, productCode};
            // The start code is passed as PKID and the page size as RecordCount.
            GlobalConnection.GetDataSet(objdsProd, "uspProductGetAll", paraName, paraValue, ConnectionString);
            int recordCount = objdsProd.Tables[0].Rows.Count;

            if (recordCount == 0)
            {
                LastProductCode = "0";
                // This EOF-only document is the reply when nothing is found, because the
                // XML-building branch below runs only when rows were returned.
                xmlData = "<NewDataSet><Product><End>EOF</End></Product></NewDataSet>";                
                Counter = 0;
            }
            else
            {
                // Stores the last row's PKID as the next start code. For example, a full page of
                // 1000 rows stores row 1000's PKID, and the next request with no PDCODE passes it
                // as PKID.
                LastProductCode = objdsProd.Tables[0].Rows[recordCount - 1]["PKID"].ToString();
            }


            DataSet dsProdLoad = new DataSet();

            // The column names below become the element names inside each Product element of the
            // reply.
            DataTable dtProduct = new DataTable("Product");

            dtProduct.Columns.Add("PDCODE", typeof(String));
            dtProduct.Columns.Add("PDNAME", typeof(String));
            dtProduct.Columns.Add("PDPACKING", typeof(String));
            dtProduct.Columns.Add("MRP", typeof(Decimal));
            dtProduct.Columns.Add("SALERATE", typeof(Decimal));
            dtProduct.Columns.Add("PDCURQTY", typeof(Decimal));
            dtProduct.Columns.Add("SELLLOOSE", typeof(bool));
            dtProduct.Columns.Add("UNIT2", typeof(String));
            dtProduct.Columns.Add("BARCODE", typeof(long));
            dtProduct.Columns.Add("PRODALIAS", typeof(String));
            dtProduct.Columns.Add("MRPSALERATEUNIT", typeof(String));
            dtProduct.Columns.Add("PRODCONV1", typeof(Decimal));

            dsProdLoad.Tables.Add(dtProduct);

            if (recordCount > 0)
            {
                DataRow dr_prod;
                foreach (DataRow dr in objdsProd.Product.Rows)
                {
                    dr_prod = dtProduct.NewRow();
                    dr_prod["PDCODE"] = dr["PKID"];
                    dr_prod["PDNAME"] = dr["NameToDisplay"];
                    dr_prod["PDPACKING"] = dr["Unit1"];
                    dr_prod["MRP"] = dr["MRP"];
                    dr_prod["SALERATE"] = dr["SaleRate"];
                    dr_prod["PDCURQTY"] = dr["CurrQty"];
                    dr_prod["PRODALIAS"] = dr["Alias"];
                    dr_prod["UNIT2"] = dr["Unit2"];
                    dr_prod["SELLLOOSE"] = dr["SellLoose"];
                    dr_prod["BARCODE"] = dr["Barcode"];
                    dr_prod["MRPSALERATEUNIT"] = dr["MRPSaleRateUnit"];
                    dr_prod["PRODCONV1"] = dr["ProdConv1"];

                    dtProduct.Rows.Add(dr_prod);
                }
            }
            if (recordCount != 0)
            {
                if (recordCount < NoOfRecords)
                {                    
                    // Example: the second page of a run returns 350 rows, below 1000, so EOF is
                    // added and Counter goes back to 0 for the next run.
                    xmlData = dsProdLoad.GetXml();  
                    // LastIndexOf finds the closing tag of the last row, so
                    // "...<PDCODE>9</PDCODE></Product></NewDataSet>" becomes
                    // "...<PDCODE>9</PDCODE><End>EOF</End></Product></NewDataSet>".
                    int startIndex = xmlData.LastIndexOf("</Product>");
                    xmlData=xmlData.Insert(startIndex, "<End>EOF</End>");

                    Counter = 0;
                }
                else
                {                    
                    // A full page has no EOF, which tells the client to ask again.
                    xmlData = dsProdLoad.GetXml();                   
                }
            }

            objfrmwebsocket.txtWebsocketMsgLog.BeginInvoke(new InvokeDelegate(InvokeProductImportMethod));

            return xmlData;          
        }
        /// <summary>
        /// Method to Export Customer Master's data
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string GetCustomerXML(string message)
        {
            // Local page size, so a PREFIX search can shrink it without changing the shared field.
            int noOfRecords = NoOfRecords;
            string xmlData = "";
            string customerCode = "";
            string prefix = "";
            // Customer paging works like product paging, plus an optional PREFIX element that
            // turns the request into a name search.
            if (message.Contains('<'))
            {
                XmlTextReader xmlreader1 = new XmlTextReader(new StringReader(message.Substring(message.IndexOf('<'))));
                while (xmlreader1.Read())
                {
                    if (xmlreader1.IsStartElement())
                    {
                        if (xmlreader1.Name == "CUCODE")
                        {
                            customerCode = xmlreader1.ReadString();
                        }
                        else if (xmlreader1.IsStartElement())
                        {
                            if (xmlreader1.Name == "PREFIX")
                            {
                                // Single quotes are doubled before the text goes into the filter.
                                // For example PREFIX O'Ne gives " And Party Like 'O''Ne%'".
                                prefix = " And Party Like '"+ xmlreader1.ReadString().Replace("'", "''") + "%'";
                                // A search returns at most 15 rows, and any result under 15 rows
                                // ends with EOF.
                                noOfRecords = 15;
                            }
                        }
                    }
                }
            }


              // This counter is the same one product paging uses, so both kinds of paging on one
              // connection add to one count.
              Counter++;
            if (Counter > 1)
            {
                // A search never continues from the stored code, so each PREFIX request starts
                // from the client's own CUCODE.
                if (customerCode == "" && prefix=="")
                {
                    customerCode = LastCustomerCode;
                }
            }
            

            dsCustVend objdsCust = new dsCustVend('c');

            string[] paraName = { "Prefix", "RecordCount", "FKUserID" , "PKID","FKReferByID"};
            object[] paraValue = { prefix, noOfRecords, UserId, customerCode, FKReferByID };
            // The prefix filter, page size, UserId, start code and FKReferByID all go to
            // uspCustomerGetAll.
            GlobalConnection.GetDataSet(objdsCust, "uspCustomerGetAll", paraName, paraValue, ConnectionString);
            int recordCount = objdsCust.Tables[0].Rows.Count;

            if (recordCount == 0)
            {
                LastCustomerCode = "";
                xmlData = "<NewDataSet><Customer><End>EOF</End></Customer></NewDataSet>";
                Counter = 0;
            }
            else
            {
                // The next start code comes from the last row returned, even when that row is a
                // defaulter and is left out of the reply.
                LastCustomerCode = objdsCust.Tables[0].Rows[recordCount - 1]["PKID"].ToString();
            }

            DataSet dsLoad = new DataSet();

            DataTable dt1 = new DataTable("Customer");


            dt1.Columns.Add("CUCODE", typeof(String));
            dt1.Columns.Add("CUADDRESS1", typeof(String));
            dt1.Columns.Add("CUEMAIL", typeof(String));
            dt1.Columns.Add("CUNAME", typeof(String));
            dt1.Columns.Add("CUPHONE", typeof(String));
            dt1.Columns.Add("CUDLNO", typeof(String));
            dt1.Columns.Add("CUSTALIAS", typeof(String));
            dt1.Columns.Add("CUSTATION", typeof(String));
            dt1.Columns.Add("CUMOBILE", typeof(String));
            dt1.Columns.Add("CUGSTINNO", typeof(String));
            dt1.Columns.Add("CUGSTINDATE", typeof(String));
            dt1.Columns.Add("CUCOM", typeof(String));
            dt1.Columns.Add("CUCOMISSUEDATE", typeof(String));
            dt1.Columns.Add("CUCOMTILLDATE", typeof(String));
            dt1.Columns.Add("CUDISC", typeof(String));
            dt1.Columns.Add("CUDISCDATE", typeof(String));
            dsLoad.Tables.Add(dt1);

            recordCount = objdsCust.Tables[0].Rows.Count;
            if (objdsCust != null && recordCount > 0)
            {
                DataRow dr_Cust;
                foreach (DataRow dr in objdsCust.Transaction.Rows)
                {
                    // Rows whose IsDefaulter converts to true are left out, so CUDISC is written
                    // only for rows where that value is false.
                    if (!SwilConvert.ToBoolean(dr["IsDefaulter"]))
                    {
                        dr_Cust = dt1.NewRow();
                        dr_Cust["CUCODE"] = dr["PKID"];
                        dr_Cust["CUADDRESS1"] = dr["Address"];
                        dr_Cust["CUEMAIL"] = dr["Email"];
                        dr_Cust["CUNAME"] = dr["Party"];
                        dr_Cust["CUPHONE"] = dr["Phone1"];
                        // The No column goes out as text.
                        dr_Cust["CUDLNO"] = SwilConvert.ToString(dr["No"]);
                        dr_Cust["CUSTALIAS"] = dr["Alias"];
                        dr_Cust["CUSTATION"] = dr["Station"];
                        dr_Cust["CUMOBILE"] = dr["Phone2"];
                        dr_Cust["CUGSTINNO"] = dr["GSTNo"];
                        dr_Cust["CUGSTINDATE"] = dr["GSTDate"];
                        dr_Cust["CUCOM"] = dr["Composition"];
                        dr_Cust["CUCOMISSUEDATE"] = dr["CompIDate"];
                        dr_Cust["CUCOMTILLDATE"] = dr["CompVDate"];
                        dr_Cust["CUDISC"] = dr["IsDefaulter"];
                        dr_Cust["CUDISCDATE"] = dr["DiscDate"];

                        dt1.Rows.Add(dr_Cust);
                    }
                }
            }

            if (recordCount != 0)
            {

                // The end test uses the number of rows returned, not rows written. For example,
                // 1000 rows with 3 defaulters send 997 Customer elements and no EOF.
                if (recordCount < noOfRecords)
                {
                    xmlData = dsLoad.GetXml(); 
                    // -1 here means every row on this page was a defaulter.
                    int startIndex = xmlData.LastIndexOf("</Customer>");
                    // A page of defaulters alone has no Customer to end.
                    xmlData = startIndex < 0 ? "<NewDataSet><Customer><End>EOF</End></Customer></NewDataSet>" : xmlData.Insert(startIndex, "<End>EOF</End>");

                    Counter = 0;
                }
                else
                {

                    xmlData = dsLoad.GetXml();
                }

            }

            // Logged after every call, even when the reply is only EOF.
            objfrmwebsocket.txtWebsocketMsgLog.BeginInvoke(new InvokeDelegate(InvokeCustomerImportMethod));
            return xmlData;

        }
        public string GetReferByXML(string message)
        {
            // Asks uspReferByGetAll for entries with ReferByFor "C", keeps rows whose Status is
            // "C", and returns them as ReferByMaster XML. The message text is not read. With no
            // matching rows the reply is the XML of an empty dataset.
            dsReferBy objdsReferBy = new dsReferBy();
            string[] paraName = { "ReferByFor" };
            object[] paraValue = { "C" };
            GlobalConnection.GetDataSet(objdsReferBy, "uspReferByGetAll", paraName, paraValue, ConnectionString);

            DataSet dsLoad = new DataSet();
            DataTable dtReferBy = new DataTable("ReferByMaster");

            dtReferBy.Columns.Add("PKID", typeof(String));
            dtReferBy.Columns.Add("ReferBy", typeof(String));
            dtReferBy.Columns.Add("Alias", typeof(String));

            dsLoad.Tables.Add(dtReferBy);

            if (objdsReferBy != null && objdsReferBy.Tables.Count > 0 && objdsReferBy.Tables[0].Rows.Count > 0)
            {
                DataRow dr_ReferBy;
                // Rows are taken from the typed Transaction table, after the row count of table 0
                // was checked.
                foreach (DataRow dr in objdsReferBy.Transaction.Rows)
                {
                    if (SwilConvert.ToString(dr["Status"]) == "C")
                    {
                        dr_ReferBy = dtReferBy.NewRow();
                        dr_ReferBy["PKID"] = dr["PKID"];
                        dr_ReferBy["ReferBy"] = dr["ReferBy"];
                        dr_ReferBy["Alias"] = dr["Alias"];

                        dtReferBy.Rows.Add(dr_ReferBy);
                    }
                }
            }
            string xmlData = dsLoad.GetXml();
            objfrmwebsocket.txtWebsocketMsgLog.BeginInvoke(new InvokeDelegate(InvokeReferByImportMethod));
            return xmlData;
        }
        // to Get Product on Barcode Scan 
        public string GetBarcodeXML(string message)
        {
            // Looks up one product by barcode, using the location of the payload's series or,
            // failing that, the user's default location, and returns a one-row Product XML with
            // lot prices when a lot matched. The reply is empty when nothing matches.
            string xmlData = "";
            string barcode = "";
            string seriesid = "";
            Int64 locationID = 0;

            if (message.Contains('<'))
            {
                XmlTextReader xmlreader1 = new XmlTextReader(new StringReader(message.Substring(message.IndexOf('<'))));
                while (xmlreader1.Read())
                {
                    if (xmlreader1.IsStartElement())
                    {
                        if (xmlreader1.Name == "BARCODE")
                        {
                            barcode = xmlreader1.ReadString();
                        }
                        // The FKSERIESID element is resolved to a location as soon as it is read,
                        // so the series detail call happens inside the parse loop.
                        if (xmlreader1.IsStartElement())
                        {
                            if (xmlreader1.Name == "FKSERIESID")
                            {
                                seriesid = xmlreader1.ReadString();

                                wsGeneralService objSeries = new wsGeneralService();
                                DataSet dsSeries = objSeries.wsGetSeriesDtl(SwilConvert.ToInt64(seriesid));

                                if (dsSeries.Tables.Count > 0 && dsSeries.Tables[0].Rows.Count > 0)
                                {
                                    // Only the first series detail row's location is used.
                                    locationID = SwilConvert.ToInt64(dsSeries.Tables[0].Rows[0]["FKLocationID"]);
                                }                                
                            }
                        }
                    }
                }
            }

            if (locationID == 0)
            {
                // The default location applies both when no FKSERIESID was sent and when its
                // series has no detail row or a zero location.
                locationID = General.objSystemDef.UserDefLocationID;
            }

            dsProduct dsprod = new dsProduct();
            string[] paraName = { "Barcode", "FKLocationID", "FKProdID", "FKLotID", "ZeroQty", "InvoiceDate","NameToDisplay" , "ProdCatgFilter", "TranLocationID", "ItemByBarcode", "TranAlias", "InclDiscItem", "ShowDiscItem", "FKVendorID", "ProdVendorWise"};
            // Besides barcode and location, every filter is fixed: today's date as InvoiceDate,
            // "SINV" as TranAlias, and zeros, falses and empty strings for the rest.
            object[] paraValue = { barcode, locationID, 0, 0, false, DateTime.Now.Date,"","", 0, false, "SINV",false,false,0,false };
            GlobalConnection.GetDataSet(dsprod, "uspGetProductByBarcode", paraName, paraValue, ConnectionString);

            DataSet dsProdLoad = new DataSet();

            DataTable dtProduct = new DataTable("Product");

            dtProduct.Columns.Add("PDCODE", typeof(String));
            dtProduct.Columns.Add("PDNAME", typeof(String));
            dtProduct.Columns.Add("PDPACKING", typeof(String));
            dtProduct.Columns.Add("MRP", typeof(Decimal));
            dtProduct.Columns.Add("SALERATE", typeof(Decimal));
            dtProduct.Columns.Add("PDCURQTY", typeof(Decimal));
            dtProduct.Columns.Add("SELLLOOSE", typeof(bool));
            dtProduct.Columns.Add("UNIT2", typeof(String));
            dtProduct.Columns.Add("BARCODE", typeof(long));
            dtProduct.Columns.Add("PRODALIAS", typeof(String));
            dtProduct.Columns.Add("MRPSALERATEUNIT", typeof(String));
            dtProduct.Columns.Add("PRODCONV1", typeof(Decimal));
            dtProduct.Columns.Add("FKLOTID", typeof(long));

            dsProdLoad.Tables.Add(dtProduct);

            if (dsprod.Product.Count > 0)
            {
                // Only the first product row is sent, even when the barcode matched more than one.
                drProduct dr = dsprod.Product[0];
                DataRow dr_prod = dtProduct.NewRow();
                dr_prod["PDCODE"] = dr.PKID;
                dr_prod["PDNAME"] = dr.NameToDisplay;
                dr_prod["PDPACKING"] = dr.Unit1;
                dr_prod["MRP"] = dr.MRP;
                dr_prod["SALERATE"] = dr.SaleRate;
                dr_prod["PDCURQTY"] = dr.CurrQty;
                dr_prod["PRODALIAS"] = dr.Alias;
                dr_prod["UNIT2"] = dr.Unit2;
                dr_prod["SELLLOOSE"] = dr.SellLoose;
                dr_prod["BARCODE"] = dr.Barcode;
                dr_prod["MRPSALERATEUNIT"] = dr.MRPSaleRateUnit;
                dr_prod["PRODCONV1"] = dr.ProdConv1;
                // A matching lot replaces the product-level prices, barcode, unit and conversion.
                // For example, a product MRP of 100 with a first lot MRP of 95 sends 95, and
                // FKLOTID carries that lot's id.
                if (dsprod.Lot.Count > 0)
                {
                    drLot drl = dsprod.Lot[0];
                    dr_prod["MRP"] = drl.MRP;                    
                    dr_prod["SALERATE"] = drl.SaleRate;
                    dr_prod["BARCODE"] = drl.Barcode;                    
                    dr_prod["MRPSALERATEUNIT"] = drl.MRPSaleRateUnit;
                    dr_prod["PRODCONV1"] = drl.ProdConv1;
                    dr_prod["FKLOTID"] = drl.PKLotID;
                }
                else
                {
                    // 0 tells the client that no lot applied.
                    dr_prod["FKLOTID"] = 0;
                }
                dtProduct.Rows.Add(dr_prod);

                // XML is built only when a product was found; otherwise the reply stays empty.
                xmlData = dsProdLoad.GetXml();
            }

            objfrmwebsocket.txtWebsocketMsgLog.BeginInvoke(new InvokeDelegate(InvokeBarcodeMethod));
            return xmlData;
        }
        // To get Net Amt of Product
        public string GetProdNetAmt(string message)
        {
            // Reads product, series, party, quantity, unit, lot and discount from the payload and
            // asks wsTran, for a SINV, to calculate the amount. The reply is empty unless both the
            // product id and the quantity are positive, and any exception becomes the reply text.
            string xmlData = "";
            Int64 FKSeriesID = 0, FKProdID = 0,FKPartyID=0,FKLOTID=0;
            decimal QTY = 0, Disc=0;
            // The unit is '1' when the payload has no QtyUnit element.
            char QtyUnit = '1';
            
            try
            {
                if (message.Contains('<'))
                {
                    XmlTextReader xmlreader1 = new XmlTextReader(new StringReader(message.Substring(message.IndexOf('<'))));
                    while (xmlreader1.Read())
                    {
                        if (xmlreader1.IsStartElement())
                        {
                            // Each start element is matched against the names in the order below,
                            // and only the first match reads its text. The names are
                            // case-sensitive and mix cases: PDCODE, FKSeriesID, FKPartyID, Qty,
                            // QtyUnit, FKLotID, Disc.
                            if (xmlreader1.Name == "PDCODE")
                                FKProdID = SwilConvert.ToInt64(xmlreader1.ReadString());

                            else if (xmlreader1.IsStartElement())
                            {
                                if (xmlreader1.Name == "FKSeriesID")
                                    FKSeriesID = SwilConvert.ToInt64(xmlreader1.ReadString());
                                else if (xmlreader1.IsStartElement())
                                {
                                    if (xmlreader1.Name == "FKPartyID")
                                        FKPartyID = SwilConvert.ToInt64(xmlreader1.ReadString());
                                    else if (xmlreader1.IsStartElement())
                                    {
                                        if (xmlreader1.Name == "Qty")
                                            QTY = SwilConvert.ToDecimal(xmlreader1.ReadString());
                                        else if (xmlreader1.IsStartElement())
                                        {
                                            if (xmlreader1.Name == "QtyUnit")
                                                QtyUnit = SwilConvert.ToChar(xmlreader1.ReadString());
                                            else if (xmlreader1.IsStartElement())
                                            {
                                                if (xmlreader1.Name == "FKLotID")
                                                    FKLOTID = SwilConvert.ToInt64(xmlreader1.ReadString());
                                                else if (xmlreader1.IsStartElement())
                                                {
                                                    if (xmlreader1.Name == "Disc")
                                                        Disc = SwilConvert.ToDecimal(xmlreader1.ReadString());
                                                }
                                            }
                                        }
                                        }
                                    }
                                }
                            }
                        }
                    }
                

                // For example "PRODADD:<R><PDCODE>7</PDCODE><Qty>2</Qty></R>" calls
                // wsCalculateAmt(0, 0, 7, 0, 2, '1', 0).
                if (FKProdID > 0 && QTY > 0)
                {
                    wsTran obj = new wsTran("SINV");
                    xmlData = obj.wsCalculateAmt(FKSeriesID, FKPartyID, FKProdID, FKLOTID, QTY, QtyUnit, Disc);
                    // The calculated reply is also appended to the log box.
                    objfrmwebsocket.txtWebsocketMsgLog.AppendText(xmlData);
                }
            }
            catch (Exception ex)
            {
                // Any parse or calculation failure is returned to the client as the exception
                // message.
                xmlData = ex.Message;
            }
            return xmlData;
        }
        /// <summary>
        /// This Method is used to Get Company Details
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string GetCompany(string message)
        {
            // Lists the branches that have a WebSocket port set, as Company rows; this is served
            // before login. The message text is not read.
            DataSet objdsBranch = new DataSet();
            DataTable dtBranch = new DataTable("Company");
            DataTable dtBranchData = new DataTable();
            GlobalConnection.GetDataTable(dtBranchData, "uspBranchGetAll", ConnectionString);
            
            dtBranch.Columns.Add("SSCOALIAS", typeof(String));
            dtBranch.Columns.Add("SSREGNO", typeof(String));
            dtBranch.Columns.Add("SSPCCODE", typeof(String));
            dtBranch.Columns.Add("SSPORT", typeof(String));
            dtBranch.Columns.Add("SSDATADIR", typeof(String));
            dtBranch.Columns.Add("SSCONAME", typeof(String));

            objdsBranch.Tables.Add(dtBranch);

            foreach (DataRow dr in dtBranchData.Rows)
            {
                // Branches whose WebSocketPort is empty are left out.
                if (dr["WebSocketPort"].ToString() != "")
                {
                    DataRow drBranch = dtBranch.NewRow();
                    drBranch["SSCOALIAS"] = dr["Alias"];
                    // Every row gets the same registration number from the system definition, "1"
                    // as SSPCCODE and an empty SSDATADIR.
                    drBranch["SSREGNO"] = General.objSystemDef.RegSrNo;
                    drBranch["SSPCCODE"] = "1";
                    drBranch["SSPORT"] = dr["WebSocketPort"];
                    drBranch["SSDATADIR"] = "";                    
                    drBranch["SSCONAME"] = dr["Branch"];
                    
                    dtBranch.Rows.Add(drBranch);
                }

            }
            return objdsBranch.GetXml();
        }
        /// <summary>
        /// Method to get all series for user from where form mobile is login
        /// XML dataset to get all series on the basis of where user login from END device (Mobile)
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string GetSeries(string message) 
        {
            // An admin gets an empty location name; anyone else gets their own location id as the
            // location argument.
            string locName = General.objSystemDef.IsAdmin ? "" : General.objSystemDef.UserLocationID;

            string tranAlias;
            Char form_type;
            DataSet dsSeries;

            wsReports objgetSeries = new wsReports();

            //Get all SINV series

            if (message.Substring(message.IndexOf(":") + 1).ToUpper().Trim() == "SINV")
            {
                dsSeries = objgetSeries.wsGetAllSeries(locName, "SINV", "B");
            }
            else 
            {
                //code to get SINV series
                tranAlias = "SINV";
                form_type = 'B';
                // SINV, RCPT and SPSL are fetched with form type 'B', and SORD with 'O'.
                dsSeries = objgetSeries.wsGetAllSeries(locName, tranAlias, form_type);

                //code to get RCPT series
                tranAlias = "RCPT";
                DataSet dsSeries1 = objgetSeries.wsGetAllSeries(locName, tranAlias, form_type);
                // Merge matches tables by name and adds tables with other names as new ones. The
                // output reads only Tables[0], so a series appears only if its rows land in that
                // first table.
                dsSeries.Merge(dsSeries1);

                //code to get SORD series
                tranAlias = "SORD";
                form_type = 'O';
                dsSeries1 = objgetSeries.wsGetAllSeries(locName, tranAlias, form_type);
                dsSeries.Merge(dsSeries1);

                //code to get SPSL series
                tranAlias = "SPSL";
                form_type = 'B';
                dsSeries1 = objgetSeries.wsGetAllSeries(locName, tranAlias, form_type);
                dsSeries.Merge(dsSeries1);
            }
            
            //Code to create xml for all series
            DataSet dsAllseries = new DataSet();
            DataTable dtAllseries= new DataTable("SeriesMaster");
            dtAllseries.Columns.Add("PKSeriesID",typeof(string));
            dtAllseries.Columns.Add("Series",typeof(string));
            dtAllseries.Columns.Add("TranAlias",typeof(string));
            dsAllseries.Tables.Add(dtAllseries);

            if (dsSeries.Tables[0].Rows.Count != 0)
            {
                foreach (DataRow drseries in dsSeries.Tables[0].Rows)
                {
                    DataRow drAddSeries = dtAllseries.NewRow();
                    // DataTable column lookup falls back to a case-insensitive match, so
                    // "PKSeriesId" finds the PKSeriesID column.
                    drAddSeries["PKSeriesId"] = drseries["PKSeriesID"];
                    drAddSeries["Series"] = drseries["Series"];
                    drAddSeries["TranAlias"] = drseries["TranAlias"];
                    dtAllseries.Rows.Add(drAddSeries);
                }
            }
            
            string xmlAllseries = dsAllseries.GetXml();
            return xmlAllseries;
        }

        // to find out current stock of Product filter by Product
        private string GetCurrentStock(string message)
        {
            // Builds a plain-text stock line for one product: its current quantity at the payload
            // series' location and date, the current promotion scheme, and the scheme of its last
            // lot. The reply is empty when the product query returns no row.
            string productID = "";
            // Filled from the PARTYALIAS element; "0" when the payload has none.
            string custID = "0";
            string entryDate = "";
            string exportString = "";
            string reqString = "";
            string seriesid = "";
            Int64 locationID = 0;

            if (message.Contains('<'))
                reqString = message.Substring(message.IndexOf('<'));
            XmlTextReader xmlreader = new XmlTextReader(new StringReader(reqString));
            while (xmlreader.Read())
            {
                if (xmlreader.IsStartElement())
                {
                    switch (xmlreader.Name)
                    {
                        case "PDCODE":
                            productID = xmlreader.ReadString();
                            break;
                        case "PARTYALIAS":
                            custID = xmlreader.ReadString();
                            break;
                        case "ENTRYDATE":
                            entryDate = xmlreader.ReadString();
                            break;
                        case "FKSeriesID":
                            seriesid = xmlreader.ReadString();

                            wsGeneralService objSeries = new wsGeneralService();
                            DataSet dsSeries = objSeries.wsGetSeriesDtl(SwilConvert.ToInt64(seriesid));

                            if (dsSeries.Tables.Count > 0 && dsSeries.Tables[0].Rows.Count > 0)
                            {
                                // The location stays 0 when no FKSeriesID is sent or its series
                                // has no detail row; unlike the barcode lookup, there is no
                                // fallback to the default location.
                                locationID = SwilConvert.ToInt64(dsSeries.Tables[0].Rows[0]["FKLocationID"]);
                            }
                            break;
                    }
                }
            }
            string strSPName = "uspProductGet";
            string[] strParaName = new string[] { "MainID", "LocationID","IsProdMas","InvoiceDate" };
            object[] objParaValue = new object[] { productID, locationID, 0, entryDate};
            DataTable dtcurstock = GlobalConnection.GetDataTable(strSPName, strParaName, objParaValue, ConnectionString);

            string[] lotParaName = { "FKProdID", "Batch", "Color", "MRP"};
            object[] lotParaValue = { productID, "" , "", 0};
            // Empty batch and color and a zero MRP are passed, and only the LotScheme of the first
            // returned row is used.
            DataTable dtLot = GlobalConnection.GetDataTable("uspBatchLastLotDtlGet", lotParaName, lotParaValue, ConnectionString);

            string lotScheme = "";

            if (dtLot.Rows.Count > 0)
            {
                lotScheme = dtLot.Rows[0]["LotScheme"].ToString();
            }

            wsTran objTran = new wsTran("SINV");

            // The product, location, customer and date from the payload feed the promotion lookup;
            // the customer is whatever PARTYALIAS held, or 0.
            string curScheme = objTran.wsGetFreeQtyProductPromotions(SwilConvert.ToInt64(productID), locationID, SwilConvert.ToInt64(custID), SwilConvert.ToDateTime(entryDate),0);
            if (dtcurstock.Rows.Count != 0)
            {
                string currStock = SwilConvert.RoundQty(dtcurstock.Rows[0]["CurrQty"]).ToString();
                // For example, scheme "2+1", stock 14 and lot scheme "X" give
                // "Cur.Scheme:2+1;Cur.Stock: 14;LotScheme:X".
                exportString = "Cur.Scheme:" + curScheme + ";" + "Cur.Stock: " + currStock +";"+ "LotScheme:" + lotScheme ;
            }
            return exportString;
        }
        /// <summary>
        /// This Method is to Save Data
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string Save(string message)
        {
            // Saves a transaction from the payload XML through wsTran and, when the payload's
            // PrintFlag is true and the save returned entry ids, adds the print output to the
            // reply. The reply is the save message; any exception's text is appended to it.
            string reqString = "";
            string TranAlias = "";
            Boolean PrintFlag = false;
            DataSet dsSave = new DataSet();
            string xmlData = "";
            string msg = "";
            try
            {
                objfrmwebsocket.txtWebsocketMsgLog.AppendText(xmlData);

                if (message.Contains('<'))
                {
                    reqString = message.Substring(message.IndexOf('<'));
                }
                StringReader theReader = new StringReader(reqString);
                // InferSchema builds tables and columns from the payload's own element structure.
                // TranAlias and PrintFlag are read from the first row of the first inferred table,
                // and a first table with no rows makes the lookup throw into the catch block.
                dsSave.ReadXml(XmlReader.Create(theReader), XmlReadMode.InferSchema);

                if (dsSave.Tables[0].Columns.Contains("TranAlias"))
                {
                    TranAlias = SwilConvert.ToString(dsSave.Tables[0].Rows[0]["TranAlias"]);
                }
                if (dsSave.Tables[0].Columns.Contains("PrintFlag"))
                {
                    PrintFlag = SwilConvert.ToBoolean(dsSave.Tables[0].Rows[0]["PrintFlag"]);
                }

                // With no TranAlias column the alias is the empty string, and that is passed as
                // is.
                wsTran objwninvoice = new wsTran(TranAlias);
                decimal netAmt =0;
                Int64 EntryId = 0, RefID = 0, SeriesId = 0;

                // The raw XML text is passed, not the dataset; netAmt, EntryId, RefID and SeriesId
                // come back through ref.
                msg = objwninvoice.wsSetData(reqString, TranAlias, ref netAmt, ref EntryId, ref RefID, ref SeriesId);
            
                if (PrintFlag)
                {
                    // Printing needs both a positive reference id and a positive series id from
                    // the save.
                    if (RefID > 0 && SeriesId > 0)
                    {
                        GetPrint(TranAlias, ref msg, objwninvoice, RefID, SeriesId);
                    }
                    else
                    {
                        objfrmwebsocket.txtWebsocketMsgLog.AppendText("No Data to Print");
                        objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
                    }
                }
                objfrmwebsocket.txtWebsocketMsgLog.AppendText(msg);
                objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
            }
            catch (Exception excep)
            {
                // For example, a save message "Saved" followed by a print failure "err" gives
                // "Saved\r\nerr"; with no save message the Trim leaves just "err".
                msg = (msg + "\r\n" + excep.Message).Trim();
                objfrmwebsocket.txtWebsocketMsgLog.AppendText(msg + "\r\n" + excep.StackTrace);
            }
            return msg; 
        }
        
        public string Reprint(string message)
        {
            // Prints an existing entry again: reads TranAlias, FKSeriesID and EntryNo from the
            // payload, finds the transaction id and calls GetPrint. The reply is empty or "
            // PrintString : ..." with a leading space. There is no try block here.
            string reqString = "";
            string TranAlias;
            Int64 SeriesId;
            string EntryNo;


            DataSet dsSave = new DataSet();
            string xmlData = "";
            if (message.Contains('<'))
            {
                reqString = message.Substring(message.IndexOf('<'));
            }
            StringReader theReader = new StringReader(reqString);
            dsSave.ReadXml(XmlReader.Create(theReader), XmlReadMode.InferSchema);

            if (dsSave.Tables[0].Columns.Contains("TranAlias"))
            {
                TranAlias = SwilConvert.ToString(dsSave.Tables[0].Rows[0]["TranAlias"]);
            }
            else
            {
                // Defaults to a sales invoice when the payload has no TranAlias column.
                TranAlias = "SINV";
            }
            // FKSeriesID and EntryNo are read without a column check, so the payload must carry
            // both columns.
            SeriesId = SwilConvert.ToInt64(dsSave.Tables[0].Rows[0]["FKSeriesID"]);
                    EntryNo = SwilConvert.ToString(dsSave.Tables[0].Rows[0]["EntryNo"]);

            wsGeneralService obj = new wsGeneralService();
            // Today's date is passed as the date argument of the lookup.
            Int64 TranID = obj.wsGetIDIfExist(TranAlias, SeriesId, EntryNo, DateTime.Now.Date);

            wsTran objwninvoice = new wsTran(TranAlias);
            GetPrint(TranAlias, ref xmlData, objwninvoice, TranID, SeriesId);
            return xmlData;
        }
        /// <summary>
        /// Loads the transaction into the given wsTran, asks the general service for the print
        /// format of this alias and series, builds the report and prints it through PrintData.
        /// Non-empty print output is appended to the caller's reply through the ref string. The
        /// method is static and uses no connection state.
        /// </summary>
        private static void GetPrint(string TranAlias,ref string xmlData,wsTran objwsTran ,Int64 FKID, Int64 FKSeriesID)
        {
            // Must run before PrintData.Print, which receives this same wsTran with the loaded
            // data.
            objwsTran.wsGetData(FKSeriesID, FKID);
            wsGeneralService objGeneralService = new wsGeneralService();
            string Print_String;
            string reportName = "";
            string printerName = "";
            bool isBarcodePrint = false;
            short printerType = 1;
            short lengthPrintItem = 0;
            bool ShowAddress = false;
            string UDLocation = "";
            bool IsPackPrint = true;

            // Returns the report file name and fills the barcode flag, printer type, item length,
            // address flag, location text, printer name and pack flag through the ref arguments.
            reportName = objGeneralService.wsSetPrintFormatFileName(TranAlias, FKSeriesID, ref isBarcodePrint, ref printerType, ref lengthPrintItem, ref ShowAddress, ref UDLocation, ref printerName, ref IsPackPrint);

            Report objReport = new Report(TranAlias, reportName, UDLocation, false, isBarcodePrint, lengthPrintItem, ShowAddress);
            objReport.c1Report1.DataSource.ConnectionString = null;
            // Nothing is printed or appended when the report reports Cancel.
            if (!objReport.c1Report1.Cancel)
            {
                Print_String = BaseForms.PrintData.Print(objReport, TranAlias, printerType, lengthPrintItem, true, objwsTran, true);

                if (Print_String != "")
                {
                    // For example, a reply "Saved" becomes "Saved PrintString : <output>".
                    xmlData += " PrintString : " + Print_String;
                }
            }
        }
        /// <summary>
        /// Gathers outstanding bills into an OSDetail table, for one party named after the colon or
        /// for every customer, and returns it as JSON wrapped in "{OSDetail : ...}". That wrapper's
        /// key is not quoted.
        /// </summary>
        public string GetOutstandingRcpt(string message)
        {
            string xmlData="";
            Int64 AccountID;
            Int64 PartyID = 0;
            Int64 PostingID = 0;
            DataSet dsAllDetail;
            wsReceipts objRcptBL = new wsReceipts();
            wsCustomerService objCust = new wsCustomerService();

            DataTable OSDetail = new DataTable("OSDetail");
            OSDetail.Columns.Add("Code", typeof(Int64));
            OSDetail.Columns.Add("BillDate", typeof(DateTime));
            OSDetail.Columns.Add("BillNo", typeof(string));
            OSDetail.Columns.Add("IsNo", typeof(string));
            OSDetail.Columns.Add("BillAmt", typeof(string));
            OSDetail.Columns.Add("DueAmt", typeof(string));
            OSDetail.Columns.Add("FKInvID", typeof(string));
            OSDetail.Columns.Add("FkInvSrID", typeof(string));
            OSDetail.Columns.Add("InvSrNo", typeof(string));
            OSDetail.Columns.Add("CrDr", typeof(string));

            // "CUSTOS:15" takes this branch with party 15, and "CUSTOS:" with nothing after the
            // colon takes the all-customers branch. A bare "CUSTOS" has no colon, so IndexOf gives
            // -1, the length test passes, and the whole word is used as the party text.
            if (message.Length > (message.IndexOf(':') + 1))
            {
                PartyID = SwilConvert.ToInt64(message.Substring(message.IndexOf(':') + 1).Trim());
                // Uses the first row of the customer record, so the party id must exist.
                PostingID = SwilConvert.ToInt64(objCust.wsGetSingleCustomer(PartyID).Tables[0].Rows[0]["FKPostingID"]);

                dsAllDetail = objRcptBL.wsGetInvoiceListDtl(PostingID, 0, 0, true, false, PartyID, "RCPT", 'B', 0, false, DateTime.Now.Date, 0);
                
                SetOSDataTable(dsAllDetail, OSDetail);
            }
            else
            {
                // Each customer's "Account ID" and "Customer ID" columns drive one detail query,
                // and all rows are added to the same table.
                foreach (DataRow dr in objCust.wsGetAllCustomerExl().Tables[0].Rows)
                {
                    AccountID = SwilConvert.ToInt64(dr["Account ID"]);

                    dsAllDetail = objRcptBL.wsGetInvoiceListDtl(AccountID, 0, 0, true, false, SwilConvert.ToInt64(dr["Customer ID"]), "RCPT", 'B', 0, false, DateTime.Now.Date, 0);
                    SetOSDataTable(dsAllDetail, OSDetail);
                }
            }
            // Json.NET writes a DataTable as an array with one object per row.
            xmlData = JsonConvert.SerializeObject(OSDetail);
            return "{OSDetail : "+ xmlData + "}";
        }

        private void SetOSDataTable(DataSet dsSalesPurchaseInv, DataTable dt)
        {
            DataRow drNewRow;
            // Copies each detail row into the OSDetail layout; rows are appended, so repeated
            // calls build up one combined table.
            int recordCount = dsSalesPurchaseInv.Tables[0].Rows.Count;

            if (dsSalesPurchaseInv != null && recordCount > 0)
            {
                foreach (DataRow dr in dsSalesPurchaseInv.Tables[0].Rows)
                {
                    drNewRow = dt.NewRow();
                    drNewRow["Code"] = dr["FkPartyID"];
                    drNewRow["BillDate"] = dr["EntryDate"];
                    // Keeps the first nine characters, trimmed, so SeriesNo must be at least nine
                    // characters long; for example "ABC/00012 " becomes "ABC/00012".
                    drNewRow["BillNo"] = dr["SeriesNo"].ToString().Substring(0, 9).Trim();
                    // Every row gets "1" as IsNo.
                    drNewRow["IsNo"] = "1";
                    drNewRow["BillAmt"] = dr["NetAmt"];
                    drNewRow["DueAmt"] = dr["CreditAmt"];
                    drNewRow["FKInvID"] = dr["FKInvID"];
                    drNewRow["FkInvSrID"] = dr["FKInvSrID"];
                    drNewRow["InvSrNo"] = dr["InvSrNo"];
                    drNewRow["CrDr"] = dr["CrDr"];

                    dt.Rows.Add(drNewRow);
                }
            }
        }
        
        /// <summary>
        /// This method is used to know the log of user according to Mac to manage how many users are connected
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string LogOut(string message)
        {
            // Reads APPNAME and MAC and, when the system definition's UserID is non-zero, marks
            // that app and device as logged out and resets this connection's UserId. LOGOUT passes
            // the gate before login.
            string strMac = "";
            string appName = "";
            string xmlData = "";

            if (message.Contains('<'))
            {
                XmlTextReader xmlreader1 = new XmlTextReader(new StringReader(message.Substring(message.IndexOf('<'))));
                while (xmlreader1.Read())
                {
                    switch (xmlreader1.Name)
                    {
                        case "APPNAME":
                            appName = xmlreader1.ReadString();
                            break;
                        case "MAC":
                            strMac = xmlreader1.ReadString();
                            break;
                    }
                }
            }

            // The check reads the global system definition, not the connection's UserId.
            if (General.objSystemDef.UserID != 0)
            {
                wsLogin objLogin = new wsLogin();
                // Marks this app name and device address as logged out in the login log.
                objLogin.wsUpdateLoginApp(appName, strMac);
                UserId = 0;
                // A non-empty reply is what InvokeLogOutMethod logs as success.
                xmlData = "LogOut Successfully";
            }

            objfrmwebsocket.txtWebsocketMsgLog.BeginInvoke(new InvokeDelegateLogout(InvokeLogOutMethod), appName, strMac, xmlData);
            return xmlData;
        }
        public string GetSchema(string message)
        {
            // Ignores the message: it lists the receivable column definitions, then returns
            // receivable totals per station from a report view at a fixed date.
            string columnNamesInDt = "";

            wsReceivable objReceivable = new wsReceivable();
            List<General.ColumnStr> ColumnNames;
            // "L" picks the receivable column set used again for the view data below.
            ColumnNames = objReceivable.GetColumnList("L");
            DataTable dt = new DataTable();
            
            dt.Clear();
            if (dt.Columns.Count <= 0)
            {
                dt.Columns.Clear();
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("Caption", typeof(string));
                dt.Columns.Add("DataWidth", typeof(int));
                dt.Columns.Add("DataType", typeof(string));
            }
            for (int i = 0; i < ColumnNames.Count; i++)
            {
                // Column width and type are written as text; the int column converts the width
                // when the row is added.
                object[] rows = { ColumnNames[i].FieldName.ToString(), ColumnNames[i].Caption.ToString(), ColumnNames[i].ColumnWidth.ToString(), ColumnNames[i].DataType.ToString()};
                dt.Rows.Add(rows);
            }
            DataSet ds = new DataSet
            {
                Tables = { dt }

            };
            DataRow[] filterRows = ds.Tables[0].Select("Name='Station' or Name='DueAmt' or Name='NetAmt' or Name='PKID'");
            string xmlData = ds.GetXml();
            // The selected columns are passed as a comma-bounded list; the five-name string after
            // the call gives the order.
            columnNamesInDt = ",EntryNo,EntryDate,DueDate,NetAmt,NoofDays,OverdueDays,DueAmt,PDCAmt,Station,Party,";
            // Fixed cut-off date; the text is parsed with the current culture's rules.
            DateTime toDate = Convert.ToDateTime("06/24/2015 12:00:00 AM");

            DataTable dt1 = objReceivable.wsViewData(toDate, null, "L", columnNamesInDt, "Station,Party,EntryDate,FKSeriesID,PKID").Tables[0];
           
            // Sums DueAmt and NetAmt per distinct Station, giving one row per station.
            DataTable dt2 = GetGroupBy(dt1, "Station,DueAmt,NetAmt", "Station", "Sum");

            DataSet ds1 = new DataSet
            {
                Tables = { dt2 }
            };
            string xmlData1 = ds1.GetXml();
            return xmlData1;
        }
        private DataTable GetGroupBy(DataTable dt, string columnNamesInDt, string groupByColumnNames, string typeOfCalculation)
        {
            // Returns the input unchanged when either the column list or the group column is
            // empty.
            if (columnNamesInDt == string.Empty || groupByColumnNames == string.Empty)
            {
                return dt;
            }
            // Takes the distinct values of a single group column, so groupByColumnNames must name
            // exactly one column.
            DataTable dt1 = dt.DefaultView.ToTable(true, new string[] { groupByColumnNames });
            string[] columnNamesArray = columnNamesInDt.Split(',');

            for (int i = 0; i < columnNamesArray.Length; i++)
            {
                if (columnNamesArray[i] != groupByColumnNames)
                {
                    // Added columns have no type given, so they are string columns and hold the
                    // computed sums as text.
                    dt1.Columns.Add(columnNamesArray[i]);
                }
            }

            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                for (int val = 0; val < columnNamesArray.Length; val++)
                {
                    if (columnNamesArray[val] != groupByColumnNames)
                    {
                        // The list position is used as the column index in dt1. This lines up only
                        // when the group column is listed first. For example
                        // "Station,DueAmt,NetAmt" puts DueAmt at 1 and NetAmt at 2, and a station
                        // "North" with DueAmt 100 and 50 gets "150".
                        dt1.Rows[i][val] = dt.Compute(typeOfCalculation + "(" + columnNamesArray[val] + ")", groupByColumnNames + "='" + dt1.Rows[i][groupByColumnNames].ToString() + "'");
                    }
                }
            }
            return dt1;
        }
        public string GetReport(string message)
        {
            string xmlData = "";
            // Dates and ID stay DBNull when the payload omits them.
            object FromDate = DBNull.Value;
            object ToDate = DBNull.Value;
            object ID = DBNull.Value;
            Int64 action = 0;
            string xmlSummary = "";
            string xmlDetail = "";

            wsReports objReport = new wsReports();
            // The whole message is read as XML, without cutting at the first '<'.
            XmlTextReader xmlreader1 = new XmlTextReader(new StringReader(message));
            while (xmlreader1.Read())
            {
                if (xmlreader1.IsStartElement())
                {
                    switch (xmlreader1.Name)
                    {
                        case "Action":
                            action = SwilConvert.ToInt64(xmlreader1.ReadString());
                            break;
                        case "ID":
                            ID = xmlreader1.ReadString();
                            break;
                        case "FromDate":
                             FromDate = SwilConvert.ToDateTime(xmlreader1.ReadString());
                            break;
                        case "ToDate":
                            ToDate = SwilConvert.ToDateTime(xmlreader1.ReadString());
                            break;

                    }
                }
            }

            // The action number chooses what the report service runs.
            DataSet dsReport = objReport.wsExecMenuTag(action, FromDate, ToDate, ID);

            if (dsReport != null && dsReport.Tables.Count > 0)
            {
                if (dsReport.Tables[0].Rows.Count > 0)
                {
                    // Each of the two tables holds its XML fragment in the first cell of its first
                    // row.
                    xmlSummary = dsReport.Tables[0].Rows[0][0].ToString();
                }

                // Tables[1] is read without a count check, so the result must have two tables
                // whenever it has any.
                if (dsReport.Tables[1].Rows.Count > 0)
                {
                    xmlDetail = dsReport.Tables[1].Rows[0][0].ToString();
                }

                // Detail comes before summary inside NewDataSet. The reply stays empty when the
                // report returns null or no tables.
                xmlData = "<NewDataSet>" + xmlDetail + xmlSummary + "</NewDataSet>";
            }

            return xmlData;

         }
        /// <summary>
        /// Fetches the home-delivery invoices for the payload's SalesPerson and returns them as
        /// indented JSON through CustomDatasetConvertor.
        /// </summary>
        public string GetInvoiceList(string message)
        {
            string SalesPerson="";
            if (message.Contains('<'))
            {
                XmlTextReader xmlreader1 = new XmlTextReader(new StringReader(message.Substring(message.IndexOf('<'))));
                while (xmlreader1.Read())
                {
                    if (xmlreader1.IsStartElement() && xmlreader1.Name == "SalesPerson")
                    {
                        SalesPerson = xmlreader1.ReadString().Trim();
                    }
                }
            }
            wsTran objTran = new wsTran("SINV");
            DataSet dsInvoices = objTran.wsGetInvoicesForHomeDelivery(SalesPerson) ;

            // Both renames need at least two tables; the names become the keys of the JSON output.
            dsInvoices.Tables[0].TableName = "InvoiceDtl";
            dsInvoices.Tables[1].TableName = "Product";

            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new CustomDatasetConvertor());
            settings.Formatting = Newtonsoft.Json.Formatting.Indented;

            var xmlData = JsonConvert.SerializeObject(dsInvoices, settings);
            return xmlData;
        }
        /// <summary>
        /// Records a home-delivery result for one invoice: it adds the delivery image as a new row
        /// of the invoice's image list and calls wsSalesInvHomeDelivery with this connection's
        /// UserId. The reply is "PkInvID:&lt;id&gt;,IsSave:True" or "False".
        /// </summary>
        public string InvoiceSave(string message)
        {
            bool issave = true;
            string reqString = "";
            string CstmName = "";
            string Image = "";
            string Series = "";
            string pkInvID = "";
            string FKSeriesID = "";
            string Remarks = "";
            string InvNumber = "";
            string RecName = "";
            string RecAmt = "";
            wsTran objTran = new wsTran("SINV");
            if (message.Contains('<'))
            {
                reqString = message.Substring(message.IndexOf('<'));
            }
            XmlTextReader reader = new XmlTextReader(new StringReader(reqString));
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "CustomerName":
                            CstmName = reader.ReadString();
                            break;
                        case "Amount":
                            // Amount is read and discarded.
                            reader.ReadString();
                            break;
                        case "RecAmt":
                            RecAmt = reader.ReadString();
                            break;
                        case "Image":
                            Image = reader.ReadString();
                            break;
                        case "Series":
                            Series = reader.ReadString();
                            break;
                        case "FKSeriesID":
                            FKSeriesID = reader.ReadString();
                            break;
                        case "Remarks":
                            Remarks = reader.ReadString();
                            break;
                        case "InvNumber":
                            InvNumber = reader.ReadString();
                            break;
                        case "RecName":
                            RecName = reader.ReadString();
                            break;
                        case "PkInvID":
                            pkInvID = reader.ReadString();
                            break;
                    }
                }
            }
            wsGeneralService objGeneralService = new wsGeneralService();
            Int16 tran = Convert.ToInt16(SystemClass.General.Transactions.ImageFile);
            // For example Remarks "ok", RecName "A" and RecAmt "250" give "okRecName:ARecAmt:250".
            Remarks = Remarks + "RecName:" + RecName +"RecAmt:"+RecAmt;
            // Strips the series prefix, so "SI0042" with Series "SI" becomes "0042"; InvNumber
            // must be at least as long as Series.
            InvNumber = InvNumber.Substring(Series.Length);
            // Convert.ToInt64 throws on empty text, so FKSeriesID and PkInvID must be present and
            // numeric.
            DataSet dsI = objGeneralService.wsGetImageList(Convert.ToInt64(FKSeriesID), Convert.ToInt64(pkInvID));
             // The existing row count is the index of the row added next. For example, two
             // existing images put the new row at index 2 with SrNo 3.
             int RowI = dsI.Tables[0].Rows.Count;
            
            // The "ImageDtl" table and Tables[0] are both used for the new row, so they must be
            // the same table.
            dsI.Tables["ImageDtl"].Rows.Add();
            dsI.Tables["ImageDtl"].Rows[RowI]["FKID"] = Convert.ToInt64(pkInvID);
            dsI.Tables[0].Rows[RowI]["FKSeriesID"] = Convert.ToInt64(FKSeriesID);
            dsI.Tables[0].Rows[RowI]["SrNo"] = RowI+1;
            dsI.Tables[0].Rows[RowI]["Image"] = Image;
            dsI.Tables[0].Rows[RowI]["ModeForm"] = 1;
            // 'E' is passed as the mode together with the image table and the invoice's series,
            // number and customer name.
            issave = objTran.wsSalesInvHomeDelivery(Convert.ToInt64(FKSeriesID), UserId, tran, Remarks, 'E', dsI.Tables[0], Convert.ToInt64(pkInvID),Series,InvNumber, CstmName);
            return "PkInvID:"+ pkInvID + ",IsSave:" + issave;
        } 
        public string GetOrderDetail(string message)
        {
            string Customer = "";
            DataSet dsOrderDetail;
            wsSalesInvoice objSalesInvoice = new wsSalesInvoice();
            if (message.Contains('<'))
            {
                XmlTextReader xmlreader1 = new XmlTextReader(new StringReader(message.Substring(message.IndexOf('<'))));
                while (xmlreader1.Read())
                {
                    if (xmlreader1.IsStartElement() && xmlreader1.Name == "Customer")
                    {
                        Customer = xmlreader1.ReadString().Trim();
                    }
                } 
            }

            // The Customer element is converted to an id; 'B' and today's date are fixed
            // arguments.
            dsOrderDetail = objSalesInvoice.wsSalesOrdNoGet(SwilConvert.ToInt64(Customer), 'B', DateTime.Now.Date);

            return dsOrderDetail.GetXml();
        }

        /// <summary>
        /// Reads the order filter, customer, series, date and option flags, and asks wsSalesInvoice
        /// to convert the orders into an invoice. Returns true when no error message comes back; an
        /// error is also logged.
        /// </summary>
        private bool ConvertOrdToInv(string message)
        {
            string CustomerId="";
            string StrFilterOrd="";
            string fkSeriesID="";
            string reqString = "";
            string sepInv = "";
            string UserOrdDisc = "";
            string AllowNearExpired="";
            string NoOfProd="";

            string invDate="";
            string strFilterOrder = "";

            wsSalesInvoice objSalesInvoice = new wsSalesInvoice();

            if (message.Contains('<'))
            {
                reqString = message.Substring(message.IndexOf('<'));
            }
            XmlTextReader reader = new XmlTextReader(new StringReader(reqString));
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "StrFilterOrd":
                            StrFilterOrd = reader.ReadString();
                            break;
                        case "CustomerId":
                            CustomerId = reader.ReadString();
                            break;
                        case "FkSeriesId":
                            fkSeriesID = reader.ReadString();
                            break;
                        case "SepInv":
                            sepInv = reader.ReadString();
                            break;
                        case "UserOrdDisc":
                            UserOrdDisc = reader.ReadString();
                            break;
                        case "AllowNearExpired":
                            AllowNearExpired = reader.ReadString();
                            break;
                        case "NoOfProd":
                            NoOfProd = reader.ReadString();
                            break;
                        case "InvDate":
                            invDate = reader.ReadString();
                            break;
                    }
                }
            }

            string errorMsg = "";
            // Absent elements stay "" and go through SwilConvert; the remaining arguments are
            // fixed, including the text "Distribution Invoice". The error text comes back through
            // errorMsg.
            objSalesInvoice.wsConvertSalesOrdToInv(StrFilterOrd, SwilConvert.ToInt64(fkSeriesID), SwilConvert.ToDateTime(invDate), SwilConvert.ToInt64(CustomerId), SwilConvert.ToBoolean(AllowNearExpired), SwilConvert.ToInt16(NoOfProd), "Distribution Invoice", "", "", "", "", "", SwilConvert.ToBoolean(sepInv), SwilConvert.ToBoolean(UserOrdDisc), false, false, ref errorMsg, false, true, false, ref strFilterOrder, true, 0, 0);

            if (!string.IsNullOrEmpty(errorMsg))
            {
                string strmsg = "\r\n" + DateTime.Now.ToString() + "\t Error in Convert Order to Invoice !! \r\n"+errorMsg;
                this.objfrmwebsocket.txtWebsocketMsgLog.AppendText(strmsg);
                this.objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
            }
            // An empty or null error message counts as success.
            return string.IsNullOrEmpty(errorMsg);
        }

        /// <summary>
        /// Finds a sales entry by series name, entry number, alias and date, loads it in edit mode,
        /// and returns its Transaction and Detail rows as XML.
        /// </summary>
        private string GetSalesInv(string message)
        {
            string request = "";
            string Series = "";
            string EntryNo = "";
            string TranAlias = "";
            string EntryDate = "";
            Int64 FKSeriesId = 0;
            // Series are listed for the user's location, or for all locations when the user is an
            // admin, as in GetSeries.
            string locName = General.objSystemDef.IsAdmin ? "" : General.objSystemDef.UserLocationID;

            wsReports objgetSeries = new wsReports();

            DataSet dsSend = new DataSet();
            

            if (message.Contains('<'))
            {
                request = message.Substring(message.IndexOf('<'));
            }
           
            XmlTextReader reader = new XmlTextReader(new StringReader(request));
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "Series":
                            Series = reader.ReadString();
                            break;
                        case "EntryNo":
                            EntryNo = reader.ReadString();
                            break;
                        case "TranAlias":
                            TranAlias = reader.ReadString();
                            break;
                        case "EntryDate":
                            EntryDate = reader.ReadString();
                            break;
                    }
                }
            }

            wsTran objwninvoice = new wsTran(TranAlias);
            DataSet dsgetSeries = objgetSeries.wsGetAllSeries(locName, TranAlias, 'B');
            foreach (DataRow row in dsgetSeries.Tables[0].Rows)
            {
                // The last series whose name equals the payload's Series wins; with no match the
                // series id stays 0.
                if (row["Series"].Equals(Series))
                {
                    FKSeriesId = SwilConvert.ToInt64(row["PKSeriesID"]);
                }
            }

            Int64  TranID;

            wsGeneralService obj = new wsGeneralService();
            // Unlike Reprint, this passes the series id as text and uses the payload's EntryDate.
            TranID = obj.wsGetIDIfExist(SwilConvert.ToString(TranAlias),SwilConvert.ToString(FKSeriesId), EntryNo, SwilConvert.ToDateTime(EntryDate));

             // Loads the entry into objwninvoice.dsInvoice, which the loops below read.
             objwninvoice.wsGetData(FKSeriesId, TranID,General.FormMode.Edit);

            DataTable dtDetailNew = new DataTable("Detail");
            DataTable dtTransactionNew = new DataTable("Transaction");
            

            dtDetailNew.Columns.Add("Product", typeof(String));
            dtDetailNew.Columns.Add("Qty", typeof(Int32));
            dtDetailNew.Columns.Add("Batch", typeof(Int32));
            dtDetailNew.Columns.Add("IsBatchApplied", typeof(Boolean));
            dtDetailNew.Columns.Add("Color", typeof(String));
            dtDetailNew.Columns.Add("LotId", typeof(Int64));
            dtDetailNew.Columns.Add("ModeForm", typeof(Int32));


            dtTransactionNew.Columns.Add("LRNo", typeof(String));
            dtTransactionNew.Columns.Add("PaymentMode", typeof(String));
            dtTransactionNew.Columns.Add("FKUserID", typeof(long));
            dtTransactionNew.Columns.Add("PKInvID", typeof(Int64));
            dtTransactionNew.Columns.Add("Party", typeof(String));
            dtTransactionNew.Columns.Add("EntryDate", typeof(DateTime));

            dsSend.Tables.Add(dtTransactionNew);
            dsSend.Tables.Add(dtDetailNew);
            
            Int32 detailCount = objwninvoice.dsInvoice.Tables["Detail"].Rows.Count;
            foreach (DataRow dr in objwninvoice.dsInvoice.Tables["Transaction"].Rows)
            {
                DataRow drT = dtTransactionNew.NewRow();
                drT["LRNo"] = dr["LRNo"];
                drT["PaymentMode"] = dr["PayMentMode"];
                drT["FKUserID"] = SwilConvert.ToString(dr["FKUserID"]);
                drT["PKInvID"] = dr["PKInvID"];
                drT["Party"] = dr["Party"];
                drT["EntryDate"] = dr["EntryDate"];
                dtTransactionNew.Rows.Add(drT);
            }            
            if ((objwninvoice.dsInvoice != null) && (detailCount > 0))
            {
                foreach (DataRow dr in objwninvoice.dsInvoice.Tables["Detail"].Rows)
                {
                    DataRow drD = dtDetailNew.NewRow();
                    drD["Product"] = dr["NameToDisplay"];
                    drD["Qty"] = dr["Qty"];

                    // Batch and Color stay null when empty, and null columns are left out of the
                    // XML.
                    if (dr["Batch"].ToString() != "")
                    {
                        drD["Batch"] = dr["Batch"];
                        drD["IsBatchApplied"] = dr["IsBatchApplied"];
                    }
                    if (dr["Color"].ToString() != "")
                    {
                        drD["Color"] = dr["Color"];                       
                    }
                    drD["ModeForm"] = dr["ModeForm"];
                    drD["LotId"] = dr["FKLotID"];
                    dtDetailNew.Rows.Add(drD);                    
                }
            }
            // The XML holds the Transaction table first, then Detail.
            return dsSend.GetXml();
        }

        /// <summary>
        /// Adds a customer or edits one: a first pass finds CUCODE, then an existing record is
        /// loaded or a new row added, a second pass fills the fields, and the record is validated
        /// and saved. The reply is the joined validation messages, or the text the save returns.
        /// </summary>
        private string CustomerAdd(string message)
        {
            string xmlData = "";
            string station = "";
            string dtGSTIN = "";
            string dtCOMISSUE = "";
            string dtCOMTILL = "";
            string dtDISC = "";
            string strComposition = "";
            string disc = "";
            Int64 CUCODE = 0;
            wsCustomerService objParty = new wsCustomerService();
            wsStation objSt = new wsStation();

            // Get XML from message
            if (message.Contains('<'))
            {
                xmlData = message.Substring(message.IndexOf('<'));
            }
            XmlTextReader reader = new XmlTextReader(new StringReader(xmlData));
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    if (reader.Name == "CUCODE")
                    {
                        CUCODE = SwilConvert.ToInt64(reader.ReadString());
                        // The break ends the whole loop at the first CUCODE element.
                        break;
                    }
                }
            }

            drCustVend drParty;
            if (CUCODE > 0)
            {
                // Loads the existing customer in edit mode, and the first Transaction row is
                // edited.
                objParty.wsGetUniqueData(CUCODE, General.FormMode.Edit);
                drParty = objParty.dsParty.Transaction[0];
            }
            else
            {
                drParty = objParty.dsParty.Transaction.GetNewRow();
                // A new row is added to the party table before any field is set.
                objParty.dsParty.Transaction.Rows.Add(drParty);
            }
            // The owner is the system definition's user, not this connection's UserId.
            drParty.FKUserID = General.objSystemDef.UserID;

            // The fields are read from the start, wherever CUCODE stands.
            reader = new XmlTextReader(new StringReader(xmlData));
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "CUNAME":
                            // The same name goes into both Customer and Party.
                            drParty.Customer = drParty.Party = reader.ReadString();
                            break;
                        case "CUALIAS":
                            drParty.Alias = reader.ReadString();
                            break;
                        case "CUADDRESS":
                            drParty.Address = reader.ReadString();
                            break;
                        case "CUSTATION":
                            station = reader.ReadString();
                            if(station!="")
                            {
                                // Looks up the station by the given text; the first match's PKID
                                // is used, or 0 when none matches.
                                objSt.wsGetData(station);

                                if (objSt.dsStationList.Station_Mas.Count > 0)
                                {
                                    drParty.FKStationID = objSt.dsStationList.Station_Mas[0].PKID;
                                }
                                else
                                {
                                    drParty.FKStationID = 0;
                                }
                            }else
                            {
                                drParty.FKStationID = 0;
                            }

                            break;
                        case "CUPHONE":
                            drParty.Phone1 = reader.ReadString();
                            break;
                        case "CUMOBILE":
                            drParty.Phone2 = reader.ReadString();
                            break;
                        case "CUEMAIL":
                            drParty.Email = reader.ReadString();
                            break;
                        case "CUGSTINDATE":
                            dtGSTIN = reader.ReadString();
                            if (dtGSTIN != "")
                            {
                                // Dates are read by position as day, month and year, so
                                // "DD-MM-YYYY" becomes "YYYY/MM/DD" whatever the separators; the
                                // text must be at least 10 characters. An empty date stores
                                // DBNull.
                                drParty.GSTDate = SwilConvert.ToDateTime(dtGSTIN.Substring(6,4)+"/"+dtGSTIN.Substring(3,2)+ "/"+ dtGSTIN.Substring(0,2));
                            }else
                            {
                                drParty.GSTDate = DBNull.Value;
                            }
                            break;
                        case "CUCOMISSUEDATE":
                            dtCOMISSUE = reader.ReadString();
                            if (dtCOMISSUE != "") { 
                                drParty.CompIDate = SwilConvert.ToDateTime(dtCOMISSUE.Substring(6, 4) + "/" + dtCOMISSUE.Substring(3, 2) + "/" + dtCOMISSUE.Substring(0, 2));
                            }else
                            {
                                drParty.CompIDate = DBNull.Value;
                            }
                            break;
                        case "CUCOMTILLDATE":
                            dtCOMTILL = reader.ReadString();
                            if (dtCOMTILL != "") { 
                            drParty.CompVDate = SwilConvert.ToDateTime(dtCOMTILL.Substring(6, 4) + "/" + dtCOMTILL.Substring(3, 2)+ "/" + dtCOMTILL.Substring(0, 2));
                            }else
                            {
                                drParty.CompVDate = DBNull.Value;
                            }
                            break;
                        case "CUDISCDATE":
                            dtDISC = reader.ReadString();
                            if (dtDISC != "") { 
                            drParty.DiscDate = SwilConvert.ToDateTime(dtDISC.Substring(6, 4) + "/" + dtDISC.Substring(3, 2)+ "/" + dtDISC.Substring(0, 2));
                            }
                            else
                            {
                                drParty.DiscDate = DBNull.Value;
                            }
                            break;
                        case "CUGSTINNO":
                            drParty.GSTNo = reader.ReadString();
                            break;
                        case "CUCOM":
                            strComposition = reader.ReadString();
                            if (strComposition != "") { 
                            // Empty text means false; anything else goes through
                            // SwilConvert.ToBoolean.
                            drParty.Composition = SwilConvert.ToBoolean(strComposition);
                            }
                            else
                            {
                                drParty.Composition = false;
                            }
                            break;
                        case "CUDISC":
                            disc = reader.ReadString();
                            if (disc != "")
                            {
                                drParty.IsDefaulter = SwilConvert.ToBoolean(disc);
                            }
                            else
                            {
                                drParty.IsDefaulter = false;
                            }
                            break;
                    }
                }
            }
            string xml = "";

            // The whole party dataset is written to the log before validation.
            objfrmwebsocket.txtWebsocketMsgLog.AppendText(objParty.dsParty.GetXml());
            objfrmwebsocket.txtWebsocketMsgLog.ScrollToCaret();
            
            dsMessage dsMsg = objParty.wsValidData();
            // Any validation message stops the save, and the messages are joined without
            // separators as the reply.
            if (dsMsg != null && dsMsg.Messages.Count > 0)
            {
                foreach (drMessage dr in dsMsg.Messages)
                {
                    xml = xml + dr.Message;
                }
                
            }
            else
            {
                // The save's own result text comes back through xml.
                objParty.wsSaveData(ref xml);
            }

            return xml;
        }
        private string LocationAdd(string message)
        {
            // The reply stays "Success" when the message has no '<', in which case nothing is
            // stored.
            string strmsg = "Success";
            try
            {
                if (message.Contains('<'))
                {
                    StringReader theReader = new StringReader(message.Substring(message.IndexOf('<')));
                    DataSet dsLocationAdd = new DataSet();
                    // The schema is inferred from the payload, and the resulting dataset goes to
                    // wsSetAppLocData unchanged.
                    dsLocationAdd.ReadXml(XmlReader.Create(theReader), XmlReadMode.InferSchema);
                    wsLog objLog = new wsLog();
                    objLog.wsSetAppLocData(dsLocationAdd);
                }
            }
            catch (Exception ex)
            {
                // Any read or store failure is returned as the exception message.
                strmsg = ex.Message;
            }
            return strmsg;
        }

        /// <summary>
        /// The per-connection clones hold the same window and server references, so disposing any
        /// of them closes the shared window and stops the shared server.
        /// </summary>
        public void Dispose()
        {
            objfrmwebsocket.Close();
            objfrmwebsocket.Dispose();
            server.Dispose();
        }

    }
}
