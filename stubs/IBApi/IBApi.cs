// Stand-in for Interactive Brokers' C# client library (namespace IBApi), which no registry serves.
// Written from Raccoon's own calls: only the types and members that Raccoon uses. It talks to
// stubs/Broker over TCP, one tab-separated line per message, and hands the answers to an EWrapper.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace IBApi
{
    /// <summary>The callbacks that this library calls.</summary>
    public interface EWrapper
    {
        void connectAck();
        void connectionClosed();
        void nextValidId(int orderId);
        void managedAccounts(string accountsList);
        void error(int id, int errorCode, string errorMsg);
        void tickPrice(int tickerId, int field, double price, int canAutoExecute);
        void tickSnapshotEnd(int tickerId);
        void orderStatus(int orderId, string status, double filled, double remaining, double avgFillPrice, int permId, int parentId, double lastFillPrice, int clientId, string whyHeld);
        void openOrder(int orderId, Contract contract, Order order, OrderState orderState);
        void execDetails(int reqId, Contract contract, Execution execution);
        void commissionReport(CommissionReport commissionReport);
        void historicalData(int reqId, string date, double open, double high, double low, double close, int volume, int count, double WAP, bool hasGaps);
        void historicalDataEnd(int reqId, string startDate, string endDate);
    }

    public class Contract
    {
        public int ConId { get; set; }
        public string Symbol { get; set; }
        public string SecType { get; set; }
        public string Exchange { get; set; }
        public string Currency { get; set; }
    }

    public class ContractDetails
    {
        public Contract Summary { get; set; }
    }

    public class UnderComp
    {
        public int ConId { get; set; }
        public double Delta { get; set; }
        public double Price { get; set; }
    }

    public class SoftDollarTier
    {
        public string DisplayName { get; set; }
    }

    public class TagValue
    {
    }

    public class Order
    {
        public string Action { get; set; }
        public string OrderType { get; set; }
        public double TotalQuantity { get; set; }
        public double LmtPrice { get; set; }
        public bool Hidden { get; set; }
        public bool AllOrNone { get; set; }
        public string OcaGroup { get; set; }
        public int OcaType { get; set; }
    }

    public class OrderState
    {
        public string Status { get; set; }
    }

    public class Execution
    {
        public string ExecId { get; set; }
        public int OrderId { get; set; }
        public double Shares { get; set; }
    }

    public class CommissionReport
    {
        public string ExecId { get; set; }
        public double Commission { get; set; }
        public string Currency { get; set; }
        public double RealizedPNL { get; set; }
    }

    public interface EReaderSignal
    {
        void issueSignal();
        void waitForSignal();
    }

    /// <summary>A signal that stays raised until one waiter takes it.</summary>
    public class EReaderMonitorSignal : EReaderSignal
    {
        private readonly object cvLock = new object();
        private bool bRaised;

        public void issueSignal()
        {
            lock (cvLock) { bRaised = true; Monitor.PulseAll(cvLock); }
        }

        public void waitForSignal()
        {
            lock (cvLock) { while (!bRaised) Monitor.Wait(cvLock); bRaised = false; }
        }
    }

    /// <summary>The client side of the connection: requests go out as lines on the socket.</summary>
    public class EClientSocket
    {
        internal readonly EWrapper cvWrapper;
        internal readonly EReaderSignal cvSignal;
        private TcpClient cvTcp;
        internal StreamReader cvIn;
        private StreamWriter cvOut;
        private volatile bool bConnected;

        public EClientSocket(EWrapper wrapper, EReaderSignal signal)
        {
            cvWrapper = wrapper;
            cvSignal = signal;
        }

        public void eConnect(string host, int port, int clientId)
        {
            try
            {
                // clientId is never sent and no version handshake takes place, unlike the real
                // library, which sends both to TWS on connecting.
                cvTcp = new TcpClient(host, port);
                cvIn = new StreamReader(cvTcp.GetStream());
                cvOut = new StreamWriter(cvTcp.GetStream()) { AutoFlush = true, NewLine = "\n" };
                bConnected = true;
            }
            catch (Exception e)
            {
                cvWrapper.error(-1, 502, "Couldn't connect to TWS on " + host + ":" + port + ": " + e.Message);
                return;
            }
            cvWrapper.connectAck();
        }

        public bool IsConnected()
        {
            return bConnected;
        }

        public void eDisconnect()
        {
            if (!bConnected) return;
            bConnected = false;
            Close();
            cvWrapper.connectionClosed();
            cvSignal.issueSignal();
        }

        public void Close()
        {
            if (cvTcp != null) cvTcp.Close();
        }

        /// <summary>Called by the reader when the broker closes the connection.</summary>
        internal void mLost(StreamReader cvReaderIn)
        {
            if (cvReaderIn != cvIn) return;
            bConnected = false;
            cvSignal.issueSignal();
        }

        public void reqMktData(int tickerId, Contract contract, string genericTickList, bool snapshot, List<TagValue> mktDataOptions)
        {
            // genericTickList and mktDataOptions are dropped and ConId is not sent, unlike the
            // real library, which sends them; the snapshot flag goes out, but stubs/Broker ignores
            // it.
            mSend(tickerId, "reqMktData", tickerId, contract.Symbol, contract.SecType, contract.Exchange, contract.Currency, snapshot ? 1 : 0);
        }

        public void reqHistoricalData(int tickerId, Contract contract, string endDateTime, string durationString, string barSizeSetting, string whatToShow, int useRTH, int formatDate, List<TagValue> chartOptions)
        {
            // The contract's ConId is left out and chartOptions are dropped, unlike the real
            // library, which sends them.
            mSend(tickerId, "reqHistoricalData", tickerId, contract.Symbol, endDateTime, durationString, barSizeSetting, whatToShow, useRTH, formatDate);
        }

        public void placeOrder(int id, Contract contract, Order order)
        {
            // Only these order fields go out: Hidden, AllOrNone and the contract's ConId are
            // dropped, while the real library sends them among many more.
            mSend(id, "placeOrder", id, contract.Symbol, contract.SecType, contract.Exchange, contract.Currency, order.Action, order.OrderType, order.TotalQuantity, order.LmtPrice, order.OcaGroup ?? "", order.OcaType);
        }

        public void cancelOrder(int orderId)
        {
            mSend(orderId, "cancelOrder", orderId);
        }

        private void mSend(int id, params object[] fields)
        {
            if (!bConnected)
            {
                cvWrapper.error(id, 504, "Not connected");
                return;
            }
            string sLine = string.Join("\t", Array.ConvertAll(fields, f => Convert.ToString(f, CultureInfo.InvariantCulture)));
            lock (cvOut) cvOut.WriteLine(sLine);
        }
    }

    /// <summary>Reads the broker's lines on its own thread; processMsgs hands them to the wrapper.</summary>
    public class EReader
    {
        private readonly EClientSocket cvSocket;
        private readonly EReaderSignal cvSignal;
        private readonly Queue<string> cvQueue = new Queue<string>();

        public EReader(EClientSocket clientSocket, EReaderSignal signal)
        {
            cvSocket = clientSocket;
            cvSignal = signal;
        }

        public void Start()
        {
            StreamReader cvIn = cvSocket.cvIn;
            new Thread(() =>
            {
                try
                {
                    string sLine;
                    while ((sLine = cvIn.ReadLine()) != null)
                    {
                        lock (cvQueue) cvQueue.Enqueue(sLine);
                        cvSignal.issueSignal();
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                cvSocket.mLost(cvIn);
            }) { IsBackground = true }.Start();
        }

        public void processMsgs()
        {
            while (true)
            {
                string sLine;
                lock (cvQueue)
                {
                    if (cvQueue.Count == 0) return;
                    sLine = cvQueue.Dequeue();
                }
                mDispatch(sLine.Split('\t'));
            }
        }

        private static int I(string s) { return int.Parse(s, CultureInfo.InvariantCulture); }
        private static double D(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        private void mDispatch(string[] f)
        {
            EWrapper w = cvSocket.cvWrapper;
            switch (f[0])
            {
                case "nextValidId": w.nextValidId(I(f[1])); break;
                case "managedAccounts": w.managedAccounts(f[1]); break;
                case "error": w.error(I(f[1]), I(f[2]), f[3]); break;
                case "tickPrice": w.tickPrice(I(f[1]), I(f[2]), D(f[3]), I(f[4])); break;
                case "tickSnapshotEnd": w.tickSnapshotEnd(I(f[1])); break;
                case "orderStatus": w.orderStatus(I(f[1]), f[2], D(f[3]), D(f[4]), D(f[5]), I(f[6]), I(f[7]), D(f[8]), I(f[9]), f[10]); break;
                case "openOrder":
                    // The Order handed to openOrder carries only action, type, quantity and limit
                    // price, and its OCA fields and flags stay at their defaults, unlike the real
                    // library, which decodes the whole order.
                    w.openOrder(I(f[1]), mContract(f, 2),
                        new Order { Action = f[6], OrderType = f[7], TotalQuantity = D(f[8]), LmtPrice = D(f[9]) },
                        new OrderState { Status = f[10] });
                    break;
                case "execDetails":
                    w.execDetails(I(f[1]), mContract(f, 2), new Execution { ExecId = f[6], OrderId = I(f[7]), Shares = D(f[8]) });
                    break;
                case "commissionReport":
                    w.commissionReport(new CommissionReport { ExecId = f[1], Commission = D(f[2]), Currency = f[3], RealizedPNL = D(f[4]) });
                    break;
                case "historicalData": w.historicalData(I(f[1]), f[2], D(f[3]), D(f[4]), D(f[5]), D(f[6]), I(f[7]), I(f[8]), D(f[9]), f[10] == "1"); break;
                case "historicalDataEnd": w.historicalDataEnd(I(f[1]), f[2], f[3]); break;
            }
        }

        private static Contract mContract(string[] f, int i)
        {
            return new Contract { Symbol = f[i], SecType = f[i + 1], Exchange = f[i + 2], Currency = f[i + 3] };
        }
    }
}
