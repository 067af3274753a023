/*
 * Checks the CSV reader on quoting, row endings and rows that are too short or too long. Checks
 * that IntList_data gives each load its own copy of the initial list. Checks that a NetWorkPacket
 * survives a serialize and deserialize round trip.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CsvTests : EngineTest
{
    [Fact]
    public void ReadsRowsColumnsAndQuotedFields()
    {
        // Both CRLF and LF end a row; a quoted field keeps its comma, and each doubled quote
        // inside it becomes a single quote.
        var asset = new TextAsset("name,text\r\nintro,\"Hello, \"\"friend\"\"\"\nend,bye\n");
        Assert.True(Csv.TryReadFromFile(asset, 2, out var csv));
        Assert.Equal(3, csv.NRow);
        var slice = csv.Slice();
        Assert.Equal("text", slice[0, 1]);
        Assert.Equal("Hello, \"friend\"", slice[1, 1]);
        Assert.Equal("bye", slice[2, 1]);
        // The slice from Rows(2, 1) starts at row 2, so its [0, 0] is the first field of the last
        // row.
        Assert.Equal("end", slice.Rows(2, 1)[0, 0]);
    }

    [Fact]
    public void ShortRowIsPaddedAndLongRowCut()
    {
        // With three columns, "d" is padded with two empty strings and "e,f,g,h" is cut to e, f,
        // g.
        Assert.True(Csv.TryParse("a,b,c\nd\ne,f,g,h", 3, out var csv));
        Assert.Equal(3, csv.NRow);
        Assert.Equal("", csv.Slice()[1, 1]);
        Assert.Equal("", csv.Slice()[1, 2]);
        Assert.Equal("g", csv.Slice()[2, 2]);
    }

    [Fact]
    public void BrokenQuotingFails()
    {
        // Both an unclosed quote and a quote inside an unquoted field make parsing fail.
        Assert.False(Csv.TryParse("a,\"open\nb,c", 2, out _));
        Assert.False(Csv.TryParse("a,b\"c", 2, out _));
    }

    [Fact]
    public void ColumnCountComesFromTheFirstLine()
    {
        // The count comes from the first line only: 5, although the second row has just 2 fields.
        Assert.Equal(5, Csv.TryReadNofCol(new TextAsset("a,b,c,d,e\n1,2\n"), ','));
    }
}

public class DataUnitTests : EngineTest
{
    [Fact]
    public void EachLoadGetsAFreshCopyOfTheInitialList()
    {
        var data = ScriptableObject.CreateInstance<IntList_data>();
        data.initialValue = new CopyableIntList { value = new List<int> { 1, 2 } };
        // OnAfterDeserialize fills runtimeValue from initialValue, so changing the runtime list
        // leaves the initial one alone, and calling it again restores [1, 2] in a separate list.
        data.OnAfterDeserialize();
        data.runtimeValue.Add(3);
        Assert.Equal(new List<int> { 1, 2 }, data.initialValue.value);

        data.OnAfterDeserialize();
        Assert.Equal(new List<int> { 1, 2 }, data.runtimeValue);
        Assert.NotSame(data.initialValue.value, data.runtimeValue);
    }
}

public class NetWorkPacketTests
{
    [Fact]
    public void SerializeThenDeserializeGivesBackTypeAndText()
    {
        var packet = new NetWorkPacket { Type = PacketType.CheckVersion, Data = new PacketData("1.2|ü€|end") };
        byte[] bytes = packet.Serialize();
        // The Int32 at offset 0 equals the number of bytes that follow an eight-byte header.
        Assert.Equal(bytes.Length - 8, System.BitConverter.ToInt32(bytes, 0));

        var back = NetWorkPacket.Deserialize(new List<byte>(bytes));
        Assert.Equal(PacketType.CheckVersion, back.Type);
        // The non-ASCII characters come back unchanged through UTF-8.
        Assert.Equal("1.2|ü€|end", System.Text.Encoding.UTF8.GetString(back.Data.data));
    }
}
