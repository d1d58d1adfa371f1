// Stand-in for Microsoft SQL Server: one client connection, spoken to in TDS 7.4 as the public
// MS-TDS description gives it (PRELOGIN, LOGIN7, SQL batches, RPC, transaction manager requests).
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

class TdsSession
{
    // Message types
    const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
    // Done tokens and their status bits
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly Session db;
    readonly int spid;
    int packetSize = 4096;
    byte packetId;
    long transactionId;

    public TdsSession(TcpClient client, Session db, int spid)
    {
        this.client = client;
        this.stream = client.GetStream();
        this.db = db;
        this.spid = spid;
    }

    public void Run()
    {
        try
        {
            using (client)
            using (db)
            {
                while (true)
                {
                    byte[] header = new byte[8];
                    byte[] data = ReadMessage(header);
                    // A pooled connection taken again asks for a reset: its open transaction ends.
                    if ((header[1] & 0x08) != 0) db.Rollback();
                    Handle(header[0], data);
                }
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
    }

    /// <summary>Reads one message, packet by packet until the end-of-message bit; header gets the first packet's header.</summary>
    byte[] ReadMessage(byte[] header)
    {
        var message = new MemoryStream();
        byte[] packet = new byte[8];
        bool first = true;
        do
        {
            stream.ReadExactly(packet);
            if (first) packet.CopyTo(header, 0);
            first = false;
            byte[] body = new byte[(packet[2] << 8 | packet[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((packet[1] & 0x01) == 0);
        return message.ToArray();
    }

    void Send(TokenWriter w)
    {
        byte[] payload = w.ToArray();
        int offset = 0;
        do
        {
            int n = Math.Min(packetSize - 8, payload.Length - offset);
            bool last = offset + n == payload.Length;
            byte[] header = { Reply, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(spid >> 8), (byte)spid, ++packetId, 0 };
            stream.Write(header);
            stream.Write(payload, offset, n);
            offset += n;
        } while (offset < payload.Length);
    }

    void Handle(byte type, byte[] data)
    {
        var w = new TokenWriter();
        switch (type)
        {
            case PreLogin:
                // VERSION 11.0, ENCRYPTION 2 (not supported), INSTOPT 0, MARS 0.
                w.Bytes(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 11, 0, 0, 0, 0, 0, 2, 0, 0 });
                Send(w);
                return;
            case Login7:
                int requested = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(8));
                string database = LoginString(data, 68) ?? "master";
                w.EnvChange(1, TokenWriter.VarChar(database), TokenWriter.VarChar("master"));
                w.EnvChange(7, TokenWriter.VarByte(TokenWriter.Collation), TokenWriter.VarByte(new byte[0]));
                w.EnvChange(4, TokenWriter.VarChar(requested.ToString(CultureInfo.InvariantCulture)), TokenWriter.VarChar(packetSize.ToString(CultureInfo.InvariantCulture)));
                w.LoginAck();
                w.Done(Done, 0, 0, 0);
                Send(w);
                packetSize = requested;
                return;
            // Messages are handled one at a time, so any earlier batch has already finished by the
            // time this is read; the stub only acknowledges, while SQL Server cancels the request
            // that is running.
            case Attention:
                w.Done(Done, DoneAttention, 0, 0);
                Send(w);
                return;
        }
        int pos = BinaryPrimitives.ReadInt32LittleEndian(data); // past ALL_HEADERS
        try
        {
            if (type == SqlBatch)
            {
                db.Run(Encoding.Unicode.GetString(data, pos, data.Length - pos), null, r => w.Statement(r, Done, DoneMore));
                w.Done(Done, 0, 0, 0);
            }
            else if (type == Rpc)
                RunRpc(data, pos, w);
            else if (type == TransactionManager)
            {
                RunTransactionRequest(BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos)), w);
                w.Done(Done, 0, 0, 0);
            }
            else throw new NotSupportedException("TDS message type " + type);
        }
        catch (Exception e) when (e is not IOException)
        {
            w.Error(e.Message);
            w.Done(type == Rpc ? DoneProc : Done, DoneError, 0, 0);
        }
        Send(w);
    }

    static string LoginString(byte[] data, int at)
    {
        int offset = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at));
        int length = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(at + 2));
        return length == 0 ? null : Encoding.Unicode.GetString(data, offset, length * 2);
    }

    /// <summary>A stored procedure by name, or sp_executesql (procedure id 10) for parameterised text.</summary>
    void RunRpc(byte[] data, int pos, TokenWriter w)
    {
        string name;
        int nameLength = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos));
        pos += 2;
        if (nameLength == 0xFFFF)
        {
            int id = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(pos));
            pos += 2;
            // Procedure id 10 is the only system procedure taken here; SQL Server also answers
            // others, such as sp_prepare and sp_execute, which here end in an error reply.
            if (id != 10) throw new NotSupportedException("system procedure " + id);
            name = "sp_executesql";
        }
        else
        {
            name = Encoding.Unicode.GetString(data, pos, nameLength * 2);
            pos += nameLength * 2;
        }
        pos += 2; // option flags
        var positional = new List<object>();
        var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        while (pos < data.Length)
        {
            string parameter = Encoding.Unicode.GetString(data, pos + 1, data[pos] * 2);
            pos += 1 + data[pos] * 2 + 1; // name, status flags
            object value = ParameterValue.Read(data, ref pos);
            positional.Add(value);
            if (parameter.Length > 0) named[parameter] = value;
        }
        if (name == "sp_executesql")
            db.Run((string)positional[0], named, r => w.Statement(r, DoneInProc, DoneMore));
        else
            db.Call(name, named, r => w.Statement(r, DoneInProc, DoneMore));
        // The return status is 0 whatever the procedure did, where SQL Server sends the value of
        // the procedure's RETURN.
        w.ReturnStatus(0);
        w.Done(DoneProc, 0, 0, 0);
    }

    void RunTransactionRequest(int request, TokenWriter w)
    {
        byte[] none = TokenWriter.VarByte(new byte[0]);
        switch (request)
        {
            case 5: // begin
                db.Begin();
                w.EnvChange(8, TokenWriter.VarByte(BitConverter.GetBytes(++transactionId)), none);
                break;
            case 7: // commit
                db.Commit();
                w.EnvChange(9, none, TokenWriter.VarByte(BitConverter.GetBytes(transactionId)));
                break;
            case 8: // rollback
                db.Rollback();
                w.EnvChange(10, none, TokenWriter.VarByte(BitConverter.GetBytes(transactionId)));
                break;
            default:
                // Only begin, commit and rollback are taken; SQL Server's transaction manager also
                // takes requests such as saving a transaction, which here produce an error reply.
                throw new NotSupportedException("transaction manager request " + request);
        }
    }
}
