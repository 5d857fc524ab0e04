using CsSCPOH;
using Xunit;

public class PacketTests
{
	static SPacketClass AllTypes()
	{
		var inner = new PVHash();
		inner.Add("k", "v");
		var array = new PVArray();
		array.Add(1);
		array.Add(inner);
		var packet = new SPacketClass("Values", 7);
		packet.Set("bool", true);
		packet.Set("byte", (byte)200);
		packet.Set("short", (short)-3);
		packet.Set("int", 123456);
		packet.Set("long", 1L << 40);
		packet.Set("float", 1.5f);
		packet.Set("double", -2.25);
		packet.Set("string", "日本語 text");
		packet.Set("bytes", new byte[] { 1, 2, 3 });
		packet.Set("array", array);
		packet.Set("null", new PValue());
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
		writer.WritePacket(new SPacketClass("Second", 8));
		var data = writer.Close();

		var reader = new SCPOHSerializeManager();
		reader.DeserializeOpen(data);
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
		data[20] ^= 0x55;
		var reader = new SCPOHSerializeManager();
		reader.DeserializeOpen(data);
		Assert.Null(reader.ReadPacket());
	}
}
