// Builds a packet from name=value arguments (integers stay integers), writes it with
// SCPOHSerializeManager, reads it back and prints every field.
using System;
using CsSCPOH;

var packet = new APacket("Example", 1);
foreach (var arg in args)
{
	var pair = arg.Split('=', 2);
	if (pair.Length == 2 && int.TryParse(pair[1], out var n))
		packet.SetObject(pair[0], n);
	else
		packet.SetObject(pair[0], pair.Length == 2 ? pair[1] : "");
}

var writer = new SCPOHSerializeManager();
writer.SerializeOpen();
writer.WritePacket(packet);
var bytes = writer.Close();
Console.WriteLine($"{bytes.Length} bytes written");

var reader = new SCPOHSerializeManager();
reader.DeserializeOpen(bytes);
var read = reader.ReadPacket();
Console.WriteLine($"packet {read.Name} ({read.PacketId})");
foreach (var field in read)
	Console.WriteLine($"  {field.Key} ({field.Value.Type}) = {field.Value}");
