// Stand-in for TWS / IB Gateway, the broker's host program, which can't be had here. It is no
// broker: it listens on 127.0.0.1, speaks stubs/IBApi's line protocol (one tab-separated line a
// message), prices snapshots and fills limit orders from a prices file (symbol,bid,ask), and serves
// bars from a bars file (symbol,yyyyMMdd HH:mm:ss,open,high,low,close,volume). Both files are
// read again at each request, so a run can move the prices.
// Usage: Broker <port> <prices file> <bars file>
using System.Globalization;
using System.Net;
using System.Net.Sockets;

var cvInvariant = CultureInfo.InvariantCulture;
string sPricesFile = args[1], sBarsFile = args[2];
var cvOrders = new SortedDictionary<int, cOrder>();
var cvGate = new object();

var cvListener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
cvListener.Start();
Console.WriteLine("Broker stand-in listening on 127.0.0.1:" + args[0]);
while (true)
{
    var cvClient = cvListener.AcceptTcpClient();
    new Thread(() => mServe(cvClient)) { IsBackground = true }.Start();
}

void mServe(TcpClient cvClient)
{
    using var cvStream = cvClient.GetStream();
    var cvIn = new StreamReader(cvStream);
    var cvOut = new StreamWriter(cvStream) { AutoFlush = true, NewLine = "\n" };
    Action<object[]> mSend = f =>
    {
        try { lock (cvOut) cvOut.WriteLine(string.Join('\t', f.Select(x => Convert.ToString(x, cvInvariant)))); }
        catch (Exception) { } // the client has gone
    };
    // The account list is always this one fixed name, unlike TWS, which reports the accounts of
    // the user logged in.
    lock (cvGate) mSend(["nextValidId", cvOrders.Count == 0 ? 1 : cvOrders.Keys.Max() + 1]);
    mSend(["managedAccounts", "DU0000001"]);
    try
    {
        string sLine;
        while ((sLine = cvIn.ReadLine()) != null)
        {
            Console.WriteLine("<- " + sLine);
            lock (cvGate)
            {
                try { mHandle(sLine.Split('\t'), mSend); }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is IOException)
                {
                    mSend(["error", -1, 320, "Error reading request: " + e.Message]);
                }
                mCheckFills();
            }
        }
    }
    catch (IOException) { }
}

void mHandle(string[] f, Action<object[]> mSend)
{
    int iId = int.Parse(f[1]);
    switch (f[0])
    {
        // A snapshot of bid and ask is always sent, whatever the snapshot flag says, unlike TWS,
        // which streams ticks when that flag is 0.
        case "reqMktData":
            if (mPrices().TryGetValue(f[2], out var dPrice))
            {
                mSend(["tickPrice", iId, 1, dPrice.Bid, 1]);
                mSend(["tickPrice", iId, 2, dPrice.Ask, 1]);
                mSend(["tickSnapshotEnd", iId]);
            }
            else mSend(["error", iId, 200, "No security definition has been found for the request"]);
            break;

        case "placeOrder":
            double dQty = double.Parse(f[8], cvInvariant), dLmt = double.Parse(f[9], cvInvariant);
            if (cvOrders.TryGetValue(iId, out var cvLive))
            {
                if (cvLive.Status != "Submitted")
                {
                    mSend(["error", iId, 103, "Duplicate order id"]);
                    return;
                }
                cvLive.Quantity = dQty;
                cvLive.LimitPrice = dLmt;
                cvLive.Send = mSend;
            }
            else cvOrders[iId] = cvLive = new cOrder(iId, f[2..6], f[6], f[7], dQty, dLmt, f[10], int.Parse(f[11]), mSend);
            mSend(["openOrder", iId, .. cvLive.Contract, cvLive.Action, cvLive.OrderType, cvLive.Quantity, cvLive.LimitPrice, "Submitted"]);
            mStatus(cvLive, "Submitted", 0, 0);
            break;

        case "cancelOrder":
            if (cvOrders.TryGetValue(iId, out var cvToCancel) && cvToCancel.Status == "Submitted")
                mStatus(cvToCancel, "Cancelled", 0, 0);
            else mSend(["error", iId, 161, "Cancel attempted when order is not in a cancellable state. Order id =" + iId]);
            break;

        case "reqHistoricalData":
            var dtEnd = DateTime.ParseExact(f[3], "yyyyMMdd HH:mm:ss", cvInvariant);
            // Only the number in the duration is read, and it is taken as seconds, so "2 D" spans
            // 2 seconds, unlike TWS, which reads the unit; bar size, what to show and the
            // regular-hours flag are ignored.
            var dtStart = dtEnd.AddSeconds(-int.Parse(f[4].Split(' ')[0]));
            int iBars = 0;
            foreach (var sBar in File.ReadLines(sBarsFile))
            {
                var b = sBar.Split(',');
                if (b.Length < 7 || b[0] != f[2]
                    || !DateTime.TryParseExact(b[1], "yyyyMMdd HH:mm:ss", cvInvariant, DateTimeStyles.None, out var dtBar)
                    || dtBar < dtStart || dtBar >= dtEnd) continue;
                // The bar count is always 1, WAP is the close and gaps are always reported as
                // none, rather than values TWS works out.
                mSend(["historicalData", iId, dtBar.ToString("yyyyMMdd  HH:mm:ss", cvInvariant), b[2], b[3], b[4], b[5], b[6], 1, b[5], 0]);
                iBars++;
            }
            if (iBars == 0) mSend(["error", iId, 162, "Historical Market Data Service error message:HMDS query returned no data"]);
            else mSend(["historicalDataEnd", iId, dtStart.ToString("yyyyMMdd  HH:mm:ss", cvInvariant), dtEnd.ToString("yyyyMMdd  HH:mm:ss", cvInvariant)]);
            break;
    }
}

// A BUY limit at or above the ask fills at the ask, a SELL limit at or below the bid at the bid;
// a fill cancels the other live orders of its OCA group (OcaType 1), later ones included.
void mCheckFills()
{
    var cvPrices = mPrices();
    bool mOcaFilled(cOrder o) => o.OcaType == 1 && o.OcaGroup != "" && cvOrders.Values.Any(f => f.Status == "Filled" && f.OcaGroup == o.OcaGroup);
    foreach (var cvOrder in cvOrders.Values.Where(o => o.Status == "Submitted").ToList())
    {
        if (mOcaFilled(cvOrder) || !cvPrices.TryGetValue(cvOrder.Contract[0], out var dPrice)) continue;
        double dFill = cvOrder.Action == "BUY" ? dPrice.Ask : dPrice.Bid;
        if (cvOrder.Action == "BUY" ? cvOrder.LimitPrice < dFill : cvOrder.LimitPrice > dFill) continue;

        mStatus(cvOrder, "Filled", cvOrder.Quantity, dFill);
        string sExecId = Guid.NewGuid().ToString("N")[..16];
        cvOrder.Send(["execDetails", -1, .. cvOrder.Contract, sExecId, cvOrder.Id, cvOrder.Quantity]);
        // The commission comes from a fixed formula, 0.005 a share with a floor of 1.00, so 100
        // shares cost 1.00 and 400 cost 2.00, rather than what the broker charges.
        cvOrder.Send(["commissionReport", sExecId, Math.Max(1.00, 0.005 * cvOrder.Quantity), "USD", 0]);
    }
    foreach (var cvOrder in cvOrders.Values.Where(o => o.Status == "Submitted" && mOcaFilled(o)).ToList())
        mStatus(cvOrder, "Cancelled", 0, 0);
}

void mStatus(cOrder cvOrder, string sStatus, double dFilled, double dPrice)
{
    cvOrder.Status = sStatus;
    cvOrder.Send(["orderStatus", cvOrder.Id, sStatus, dFilled, sStatus == "Filled" ? 0 : cvOrder.Quantity, dPrice, cvOrder.Id, 0, dPrice, 0, ""]);
}

Dictionary<string, (double Bid, double Ask)> mPrices()
{
    var cvPrices = new Dictionary<string, (double, double)>();
    foreach (var sLine in File.Exists(sPricesFile) ? File.ReadLines(sPricesFile) : [])
    {
        var p = sLine.Split(',');
        if (p.Length >= 3 && double.TryParse(p[1], NumberStyles.Float, cvInvariant, out var dBid)
                          && double.TryParse(p[2], NumberStyles.Float, cvInvariant, out var dAsk))
            cvPrices[p[0].Trim()] = (dBid, dAsk);
    }
    return cvPrices;
}

class cOrder(int iId, string[] sarContract, string sAction, string sOrderType, double dQty, double dLmt, string sOcaGroup, int iOcaType, Action<object[]> mSend)
{
    public int Id = iId;
    public string[] Contract = sarContract;
    public string Action = sAction, OrderType = sOrderType, OcaGroup = sOcaGroup, Status = "Submitted";
    public double Quantity = dQty, LimitPrice = dLmt;
    public int OcaType = iOcaType;
    public Action<object[]> Send = mSend;
}
