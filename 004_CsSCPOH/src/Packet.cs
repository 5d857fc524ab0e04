using System;
using System.Collections.Generic;
using System.Reflection;

namespace CsSCPOH
{
	///-------------------------------------------------------------------------------------------------
	/// <summary>	A packet type known by name, with a factory for its instances.  </summary>
	///-------------------------------------------------------------------------------------------------
	public interface IProtocolBase
	{
		string Name { get; }
		IProtocolBase NewObject();
	}

	///-------------------------------------------------------------------------------------------------
	/// <summary>	Typed packet: its public fields travel as the fields of an APacket named Name.
	/// 			A nested Packet travels as a hash, an array of Packets as an array of hashes,
	/// 			null as Null.  </summary>
	///-------------------------------------------------------------------------------------------------
	public abstract class Packet : IProtocolBase
	{
		public virtual string Name
		{
			get { return GetType().Name; }
		}

		public virtual IProtocolBase NewObject()
		{
			return (IProtocolBase)Activator.CreateInstance(GetType());
		}

		public APacket ToAPacket(Int16 packetId = 0)
		{
			var packet = new APacket(Name, packetId);
			packet.SetFields(ToHash());
			return packet;
		}

		public PVHash ToHash()
		{
			var hash = new PVHash();
			foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				hash.Add(field.Name, ToPValue(field.GetValue(this)));
			return hash;
		}

		protected static PValue ToPValue(object v)
		{
			if (v is Packet packet)
				return new PValue(packet.ToHash());
			if (v is Packet[] packets) {
				var array = new PVArray();
				foreach (var p in packets)
					array.Add(ToPValue(p));
				return new PValue(array);
			}
			return new PValue(v);
		}

		/// <summary>	Sets the public fields from the values of the same names.  </summary>
		public void SetFields(PVHash hash)
		{
			foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				foreach (var kv in hash) {
					if (kv.Key == field.Name)
						field.SetValue(this, FromPValue(kv.Value, field.FieldType));
				}
			}
		}

		protected static object FromPValue(PValue v, Type type)
		{
			if (v.Type == PValue.VType.Null)
				return null;
			if (typeof(Packet).IsAssignableFrom(type)) {
				var packet = (Packet)Activator.CreateInstance(type);
				packet.SetFields(v.Hash);
				return packet;
			}
			if (type.IsArray && typeof(Packet).IsAssignableFrom(type.GetElementType())) {
				var array = Array.CreateInstance(type.GetElementType(), v.Array.Count);
				for (int i = 0; i < array.Length; i++)
					array.SetValue(FromPValue(v.Array[i], type.GetElementType()), i);
				return array;
			}
			return Convert.ChangeType(v.Value, type);
		}
	}
}
