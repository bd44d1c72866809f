// Stand-in for Microsoft SQL Server, which can't be had here. It is no database: it answers the
// TDS 7.4 calls that SqlClient makes (PRELOGIN, LOGIN7, RPC of a stored procedure) on 127.0.0.1,
// and runs each stored procedure as the PostgreSQL function of the same name, through Npgsql, on
// the PostgreSQL database named in LOGIN7. One thread and one PostgreSQL connection a client.
// Usage: SqlServer <port> <Npgsql connection string without Database>
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

var cvListener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
cvListener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
while (true)
{
    var cvClient = cvListener.AcceptTcpClient();
    new Thread(() => new cTdsSession(cvClient, args[1]).mRun()) { IsBackground = true }.Start();
}

class cTdsSession(TcpClient cvClient, string sPostgres)
{
    static readonly byte[] barCollation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS
    static readonly Regex cvIdentifier = new("^[A-Za-z_][A-Za-z0-9_]*$");
    readonly NetworkStream cvStream = cvClient.GetStream();
    NpgsqlConnection cvPostgres;

    public void mRun()
    {
        try
        {
            while (mReadMessage(out byte bType, out byte[] barIn))
            {
                // Only PRELOGIN, LOGIN7, RPC and attention are served; a SQL batch or any other
                // message gets an error, unlike SQL Server, which runs batches.
                if (bType == 0x12) mPreLogin();
                else if (bType == 0x10) mLogin(barIn);
                else if (bType == 0x03) mRpc(barIn);
                else if (bType == 0x06) mSend(w => mDone(w, 0xFD, 0x0020));
                else mSend(w => { mError(w, "Only stored procedure calls are served", ""); mDone(w, 0xFD, 0x0002); });
            }
        }
        catch (IOException) { }
        finally
        {
            cvPostgres?.Dispose();
            cvClient.Close();
        }
    }

    bool mReadMessage(out byte bType, out byte[] barPayload)
    {
        var cvPayload = new MemoryStream();
        byte[] barHeader = new byte[8];
        bType = 0;
        do
        {
            if (cvStream.ReadAtLeast(barHeader, 8, false) < 8) { barPayload = null; return false; }
            bType = barHeader[0];
            byte[] barPart = new byte[(barHeader[2] << 8 | barHeader[3]) - 8];
            if (cvStream.ReadAtLeast(barPart, barPart.Length, false) < barPart.Length) { barPayload = null; return false; }
            cvPayload.Write(barPart);
        } while ((barHeader[1] & 0x01) == 0);
        barPayload = cvPayload.ToArray();
        return true;
    }

    // Sends one type 0x04 message, in packets of at most 4096 bytes.
    void mSend(Action<BinaryWriter> mWrite)
    {
        var cvBody = new MemoryStream();
        using (var w = new BinaryWriter(cvBody, Encoding.Unicode, true)) mWrite(w);
        byte[] barBody = cvBody.ToArray();
        int iOffset = 0;
        byte bPacketId = 1;
        do
        {
            int iLength = Math.Min(4088, barBody.Length - iOffset);
            bool bLast = iOffset + iLength == barBody.Length;
            cvStream.Write([0x04, (byte)(bLast ? 1 : 0), (byte)((iLength + 8) >> 8), (byte)(iLength + 8), 0, 0, bPacketId++, 0]);
            cvStream.Write(barBody, iOffset, iLength);
            iOffset += iLength;
        } while (iOffset < barBody.Length);
    }

    void mPreLogin()
    {
        // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID (empty), MARS
        byte[][] barOptions = [[0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00], [0x02], [0x00], [], [0x00]];
        mSend(w =>
        {
            int iOffset = barOptions.Length * 5 + 1;
            for (int i = 0; i < barOptions.Length; i++)
            {
                w.Write([(byte)i, (byte)(iOffset >> 8), (byte)iOffset, 0, (byte)barOptions[i].Length]);
                iOffset += barOptions[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (var barOption in barOptions) w.Write(barOption);
        });
    }

    void mLogin(byte[] barLogin)
    {
        // Only the database name is read from LOGIN7: the user name and password are never
        // checked, unlike SQL Server, and the PostgreSQL session uses the credentials in the
        // Npgsql connection string.
        string sDatabase = Encoding.Unicode.GetString(barLogin, BitConverter.ToUInt16(barLogin, 68), 2 * BitConverter.ToUInt16(barLogin, 70));
        var cvBuilder = new NpgsqlConnectionStringBuilder(sPostgres) { Database = sDatabase };
        cvPostgres = new NpgsqlConnection(cvBuilder.ConnectionString);
        try { cvPostgres.Open(); }
        catch (Exception e)
        {
            mSend(w => { mError(w, "Cannot open database \"" + sDatabase + "\": " + e.Message, ""); mDone(w, 0xFD, 0x0002); });
            return;
        }
        mSend(w =>
        {
            w.Write((byte)0xE3); // ENVCHANGE database
            w.Write((ushort)(3 + 2 * sDatabase.Length));
            w.Write((byte)1);
            mBVarChar(w, sDatabase);
            w.Write((byte)0);
            w.Write((byte)0xE3); // ENVCHANGE SQL collation
            w.Write((ushort)8);
            w.Write([7, 5, .. barCollation, 0]);
            const string sProgram = "Raccoon SQL Server stand-in";
            w.Write((byte)0xAD); // LOGINACK, TDS 7.4
            w.Write((ushort)(10 + 2 * sProgram.Length));
            w.Write([1, 0x74, 0x00, 0x00, 0x04]);
            mBVarChar(w, sProgram);
            w.Write([0x0F, 0x00, 0x07, 0xD0]);
            mDone(w, 0xFD, 0);
        });
    }

    record cParameter(int Ordinal, string Name, bool Output, ushort MaxLength, object Value, NpgsqlDbType Type);

    void mRpc(byte[] barRpc)
    {
        var r = new BinaryReader(new MemoryStream(barRpc), Encoding.Unicode);
        r.BaseStream.Position = r.ReadUInt32(); // ALL_HEADERS
        ushort iNameLength = r.ReadUInt16();
        // A procedure given by id becomes "#" followed by the number, which fails the name check
        // below, so system procedures called by id, such as sp_executesql, never run here, unlike
        // on SQL Server.
        string sProcedure = iNameLength == 0xFFFF ? "#" + r.ReadUInt16() : mChars(r, iNameLength);
        r.ReadUInt16(); // option flags
        var cvParameters = new List<cParameter>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string sName = mChars(r, r.ReadByte());
            byte bStatus = r.ReadByte();
            var cvParameter = mReadValue(r, cvParameters.Count, sName, (bStatus & 0x01) != 0);
            if ((bStatus & 0x02) == 0 || cvParameter.Output) cvParameters.Add(cvParameter); // default flag: the function's default applies
        }

        var cvOutputs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string sError = null;
        try
        {
            var cvInputs = cvParameters.Where(p => !p.Output).ToList();
            foreach (var sIdentifier in cvInputs.Select(p => p.Name.TrimStart('@')).Append(sProcedure))
                if (!cvIdentifier.IsMatch(sIdentifier)) throw new ArgumentException("Not a plain name: " + sIdentifier);
            using var cvCommand = new NpgsqlCommand("SELECT * FROM " + sProcedure + "("
                + string.Join(", ", cvInputs.Select((p, i) => p.Name.TrimStart('@') + " => $" + (i + 1))) + ")", cvPostgres);
            foreach (var p in cvInputs) cvCommand.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = p.Type, Value = p.Value });
            using var cvReader = cvCommand.ExecuteReader();
            // Only the first row of the function's result is read, to fill output parameters by
            // column name, and no result set is sent back, unlike SQL Server, which returns a
            // procedure's rows to the client.
            if (cvReader.Read())
                for (int i = 0; i < cvReader.FieldCount; i++)
                    if (!cvReader.IsDBNull(i)) cvOutputs[cvReader.GetName(i)] = Convert.ToString(cvReader.GetValue(i), CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is NpgsqlException || e is ArgumentException || e is InvalidOperationException)
        {
            sError = e.Message;
        }

        mSend(w =>
        {
            if (sError != null) mError(w, sError, sProcedure);
            else foreach (var p in cvParameters.Where(p => p.Output))
                {
                    w.Write((byte)0xAC); // RETURNVALUE, as nvarchar
                    w.Write((ushort)p.Ordinal);
                    mBVarChar(w, p.Name);
                    w.Write((byte)0x01);
                    w.Write(0);
                    w.Write((ushort)0x0001);
                    w.Write((byte)0xE7);
                    w.Write(p.MaxLength);
                    w.Write(barCollation);
                    cvOutputs.TryGetValue(p.Name.TrimStart('@'), out string sValue);
                    mWriteNVarChar(w, sValue, p.MaxLength == 0xFFFF);
                }
            // No RETURNSTATUS token comes before this DONEPROC, unlike SQL Server, which sends the
            // procedure's return status.
            mDone(w, 0xFE, (ushort)(sError == null ? 0 : 0x0002));
        });
    }

    static cParameter mReadValue(BinaryReader r, int iOrdinal, string sName, bool bOutput)
    {
        byte bType = r.ReadByte();
        if (bType == 0xE7) // NVARCHAR
        {
            ushort iMax = r.ReadUInt16();
            r.ReadBytes(5);
            byte[] barText = iMax == 0xFFFF ? mReadPlp(r) : r.ReadUInt16() is var n && n == 0xFFFF ? null : r.ReadBytes(n);
            return new(iOrdinal, sName, bOutput, iMax, barText == null ? DBNull.Value : Encoding.Unicode.GetString(barText), NpgsqlDbType.Text);
        }
        byte iMaxLength = r.ReadByte();
        byte iLength = r.ReadByte();
        object cvValue = DBNull.Value;
        NpgsqlDbType eType;
        switch (bType)
        {
            case 0x26: // INTN
                eType = iMaxLength == 8 ? NpgsqlDbType.Bigint : NpgsqlDbType.Integer;
                if (iLength > 0) cvValue = iLength switch { 1 => (int)r.ReadByte(), 2 => (int)r.ReadInt16(), 4 => r.ReadInt32(), _ => (object)r.ReadInt64() };
                break;
            case 0x6D: // FLTN
                eType = NpgsqlDbType.Double;
                if (iLength > 0) cvValue = iLength == 4 ? (double)r.ReadSingle() : r.ReadDouble();
                break;
            case 0x68: // BITN
                eType = NpgsqlDbType.Boolean;
                if (iLength > 0) cvValue = r.ReadByte() != 0;
                break;
            case 0x6F: // DATETIMN
                eType = NpgsqlDbType.Timestamp;
                if (iLength == 8) cvValue = new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(r.ReadUInt32() * 10 / 3.0);
                else if (iLength == 4) cvValue = new DateTime(1900, 1, 1).AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16());
                break;
            default:
                // Any other parameter type ends the session, because mRun stops on the IOException
                // and closes the connection, whereas SQL Server accepts such types.
                throw new IOException("Parameter type not served: 0x" + bType.ToString("X2"));
        }
        return new(iOrdinal, sName, bOutput, 0, cvValue, eType);
    }

    static byte[] mReadPlp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var cvBytes = new MemoryStream();
        for (uint iChunk; (iChunk = r.ReadUInt32()) != 0;) cvBytes.Write(r.ReadBytes((int)iChunk));
        return cvBytes.ToArray();
    }

    static void mWriteNVarChar(BinaryWriter w, string sValue, bool bPlp)
    {
        byte[] barText = sValue == null ? null : Encoding.Unicode.GetBytes(sValue);
        if (!bPlp) { w.Write((ushort)(barText?.Length ?? 0xFFFF)); if (barText != null) w.Write(barText); return; }
        if (barText == null) { w.Write(ulong.MaxValue); return; }
        w.Write((ulong)barText.Length);
        if (barText.Length > 0) { w.Write(barText.Length); w.Write(barText); }
        w.Write(0);
    }

    static string mChars(BinaryReader r, int iChars) => Encoding.Unicode.GetString(r.ReadBytes(2 * iChars));

    static void mBVarChar(BinaryWriter w, string s)
    {
        w.Write((byte)s.Length);
        w.Write(Encoding.Unicode.GetBytes(s));
    }

    static void mDone(BinaryWriter w, byte bToken, ushort iStatus)
    {
        w.Write(bToken);
        w.Write(iStatus);
        w.Write((ushort)0);
        w.Write(0UL);
    }

    // Class 16: SqlClient throws a SqlException.
    static void mError(BinaryWriter w, string sMessage, string sProcedure)
    {
        const string sServer = "RACCOON";
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + 2 * sMessage.Length + 1 + 2 * sServer.Length + 1 + 2 * sProcedure.Length + 4));
        // Every error carries number 50000 and state 1, whatever went wrong, unlike SQL Server,
        // whose error number identifies the error.
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)sMessage.Length);
        w.Write(Encoding.Unicode.GetBytes(sMessage));
        mBVarChar(w, sServer);
        mBVarChar(w, sProcedure);
        w.Write(0);
    }
}
