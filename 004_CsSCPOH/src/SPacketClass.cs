/*
 * Represents one message made of a name, a 16-bit ID and a string-keyed field table. The table is
 * held twice: _fields is the PVHash that SetObject and the getters use, and _fieldsValue wraps
 * that same PVHash as a Hash-typed PValue so the serializer can write the whole table with one
 * call. SetFields replaces the table after reading and re-wraps it so both refer to the same
 * object.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace CsSCPOH
{
	///-------------------------------------------------------------------------------------------------
	/// <summary>	Packet class.  </summary>
	///-------------------------------------------------------------------------------------------------
	public class APacket : IEnumerable<KeyValuePair<string, PValue>>
	{
		//名前
		protected string _name;
		//ID
		protected Int16 _packetId;
		//フィールド
		protected PValue _fieldsValue;
		protected PVHash _fields;
		
		public APacket()
			: this("AnnonymousPacket")
		{
		}

		/// <summary>
		/// Copies only the name and ID; the new packet starts with an empty field table.
		/// </summary>
		public APacket(APacket packet)
			: this(packet.Name, packet.PacketId)
		{
		}

		public APacket(string name, Int16 packetId=0)
		{
			_name = name;
			_packetId = packetId;
			_fields = new PVHash();
			_fieldsValue = new PValue();
			_fieldsValue.Set(_fields);
		}

		///-------------------------------------------------------------------------------------------------
		/// <summary>	Gets or sets the name.  </summary>
		///
		/// <value>	The name.  </value>
		///-------------------------------------------------------------------------------------------------
		public string Name 
		{
			get { return _name; } 
			set { _name = value; }
		}

		///-------------------------------------------------------------------------------------------------
		/// <summary>	Gets or sets Packet ID.  </summary>
		///
		/// <value>	Packet ID.  </value>
		///-------------------------------------------------------------------------------------------------
		public Int16 PacketId
		{
			get { return _packetId; }
			set { _packetId = value; }
		}

		
		///-------------------------------------------------------------------------------------------------
		/// <summary>	Gets the fields.  </summary>
		///
		/// <value>	The fields.  </value>
		///-------------------------------------------------------------------------------------------------
		public PValue Fields
		{
			get { return _fieldsValue; }
		}
		/// <summary>
		/// Adds through PVHash.Add, so a repeated name throws ArgumentException instead of
		/// overwriting, and the value must be a type that PValue.Set accepts.
		/// </summary>
		public void SetObject(string name, object v)
		{
			_fields.Add(name, v);
		}

		/// <summary>
		/// Called when reading a packet; re-wrapping _fieldsValue keeps Fields pointing at the new
		/// table rather than the replaced one.
		/// </summary>
		internal void SetFields(PVHash fields)
		{
			_fields = fields;
			_fieldsValue.Set(_fields);
		}

		public Boolean GetBool(string key)
		{
			return this._fields[key].Bool;
		}
		/// <summary>
		/// Unlike GetBool, a field holding Null returns null instead of throwing; a missing key
		/// still throws KeyNotFoundException.
		/// </summary>
		public Boolean? GetBoolean(string key)
		{
			var v = this._fields[key];
			return v.Type == PValue.VType.Null ? null : v.Bool;
		}
		public Byte GetByte(string key)
		{
			return this._fields[key].Byte;
		}
		public Int16 GetShort(string key)
		{
			return this._fields[key].Short;
		}
		public Int32 GetInt(string key)
		{
			return this._fields[key].Int;
		}
		public Int64 GetLong(string key)
		{
			return this._fields[key].Long;
		}

		public float GetFloat(string key)
		{
			return this._fields[key].Float;
		}
		public double GetDouble(string key)
		{
			return this._fields[key].Double;
		}
		public String GetString(string key)
		{
			return this._fields[key].String;
		}
		public Byte[] GetBytes(string key)
		{
			return this._fields[key].Bytes;
		}
		public PVArray GetArray(string key)
		{
			return this._fields[key].Array;
		}
		/// <summary>
		/// The lookup is deferred until the first enumeration. A Null field yields an empty
		/// sequence, and a non-Int element throws InvalidCastException when it is reached.
		/// </summary>
		public IEnumerable<Int32> GetInts(string key)
		{
			var array = this._fields[key].Array;
			if (array == null)
				yield break;
			foreach (var v in array)
				yield return v.Int;
		}
		public PVHash GetHash(string key)
		{
			return this._fields[key].Hash;
		}
		public PValue this[string key]
		{
			get { return this._fields[key]; }
		}

		//-------------------------------------------------------------------------------------------------
		///	<summary>ハッシュをイテレータで取得 </summary>
		//-------------------------------------------------------------------------------------------------
		public IEnumerator<KeyValuePair<string, PValue>> GetEnumerator()
		{
			foreach (var v in _fields){
				yield return v;
			}
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		/// <summary>
		/// Example: a packet Login with ID 3 and field user = "a" prints Packet[Login](3) : { user
		/// : a }.
		/// </summary>
		public override string ToString()
		{
			return $"Packet[{_name}]({_packetId}) : {_fields.ToString()}";
		}
	}
}
