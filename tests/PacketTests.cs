/*
 * Round-trips packets through SCPOHSerializeManager. AllTypes holds one field of each value kind,
 * including a nested array and hash and a null. The first test writes two packets into one
 * message, compressed and not, and reads them back from a larger buffer given the real length.
 * Other tests show that a damaged message reads as null and how int arrays, string arrays,
 * booleans and nulls arrive.
 */
using CsSCPOH;
using Xunit;

public class PacketTests
{
	static APacket AllTypes()
	{
		var inner = new PVHash();
		inner.Add("k", "v");
		var array = new PVArray();
		array.Add(1);
		array.Add(inner);
		var packet = new APacket("Values", 7);
		packet.SetObject("bool", true);
		// 200 fits a byte but not a signed byte, so the byte stays unsigned.
		packet.SetObject("byte", (byte)200);
		packet.SetObject("short", (short)-3);
		packet.SetObject("int", 123456);
		// 1L << 40 is 1099511627776, beyond int range.
		packet.SetObject("long", 1L << 40);
		packet.SetObject("float", 1.5f);
		packet.SetObject("double", -2.25);
		packet.SetObject("string", "日本語 text");
		packet.SetObject("bytes", new byte[] { 1, 2, 3 });
		packet.SetObject("array", array);
		packet.SetObject("null", null);
		return packet;
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void EveryValueTypeRoundTrips(bool compress)
	{
		var writer = new SCPOHSerializeManager();
		writer.SerializeOpen(compress);
		writer.WritePacket(AllTypes());
		writer.WritePacket(new APacket("Second", 8));
		var data = writer.Close();

		// A receive buffer longer than the message, with the message's size.
		var received = new byte[data.Length + 100];
		data.CopyTo(received, 0);
		var reader = new SCPOHSerializeManager();
		// Only the first data.Length bytes are read; the 100 extra bytes are ignored.
		reader.DeserializeOpen(received, data.Length);
		var p = reader.ReadPacket();
		Assert.Equal("Values", p.Name);
		Assert.Equal(7, p.PacketId);
		Assert.True(p.GetBool("bool"));
		Assert.Equal(200, p.GetByte("byte"));
		Assert.Equal(-3, p.GetShort("short"));
		Assert.Equal(123456, p.GetInt("int"));
		Assert.Equal(1L << 40, p.GetLong("long"));
		Assert.Equal(1.5f, p.GetFloat("float"));
		Assert.Equal(-2.25, p.GetDouble("double"));
		Assert.Equal("日本語 text", p.GetString("string"));
		Assert.Equal(new byte[] { 1, 2, 3 }, p.GetBytes("bytes"));
		Assert.Equal(1, p.GetArray("array").GetInt(0));
		Assert.Equal("v", p.GetArray("array").GetHash(1).GetString("k"));
		Assert.Equal(PValue.VType.Null, p["null"].Type);
		// Packets come out in the order they were written.
		var second = reader.ReadPacket();
		Assert.Equal("Second", second.Name);
		Assert.Equal(8, second.PacketId);
	}

	[Fact]
	public void DamagedMessageGivesNull()
	{
		var writer = new SCPOHSerializeManager();
		writer.SerializeOpenNoCompress();
		writer.WritePacket(AllTypes());
		var data = writer.Close();
		// The message is uncompressed, so flipping bits at offset 20 damages the packet data
		// directly; ReadPacket returns null instead of throwing.
		data[20] ^= 0x55;
		var reader = new SCPOHSerializeManager();
		reader.DeserializeOpen(data);
		Assert.Null(reader.ReadPacket());
	}
}

public class APacketValueTests
{
	[Fact]
	public void ArraysBooleansAndNullsArrive()
	{
		var packet = new APacket("Marks", 1);
		// An int array comes back through GetInts, and a string array as an array of string
		// values.
		packet.SetObject("breakpoints", new[] { 3, 5, 8 });
		packet.SetObject("lines", new[] { "a", "b" });
		packet.SetObject("checked", true);
		packet.SetObject("title", null);
		var writer = new SCPOHSerializeManager();
		writer.SerializeOpen();
		writer.WritePacket(packet);
		var reader = new SCPOHSerializeManager();
		reader.DeserializeOpen(writer.Close());
		var read = reader.ReadPacket();
		Assert.Equal(new[] { 3, 5, 8 }, read.GetInts("breakpoints"));
		Assert.Equal(new[] { "a", "b" }, read.GetArray("lines").Select(v => v.String));
		Assert.True(read.GetBoolean("checked"));
		// A null field gives null from GetBoolean and GetString.
		Assert.Null(read.GetBoolean("title"));
		Assert.Null(read.GetString("title"));
		// An unsigned int is not a supported value and is refused at once.
		Assert.Throws<ArgumentException>(() => packet.SetObject("unsigned", 1u));
	}
}
