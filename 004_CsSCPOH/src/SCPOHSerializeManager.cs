/*
 * Turns APacket objects into a byte block and back. SerializeOpen starts a write session on a
 * fresh buffer. Each WritePacket appends a name, an ID and the field tree through the recursive
 * WritePValue. Close puts a seven-byte header in front and returns the result: two marker bytes, a
 * compression flag and a four-byte hash of the uncompressed payload. DeserializeOpen checks that
 * header, decompresses when flagged and recomputes the hash, leaving _buffer null on any mismatch
 * so ReadPacket returns null. _buffer and _isWriting are the session state, only one session is
 * open at a time, and Close ends it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace CsSCPOH
{
	///-------------------------------------------------------------------------------------------------
	/// <summary>	Serialize manager.  </summary>
	///-------------------------------------------------------------------------------------------------

	public class SCPOHSerializeManager
	{
		protected Boolean _useCompress;
		private const int HeaderSize = 7;
		/// <summary>
		/// Packet names and field names are encoded in Shift-JIS, while string field values use
		/// UTF-16 (Encoding.Unicode).
		/// </summary>
		private Encoding _sjis = Encoding.GetEncoding("SHIFT-JIS");
		protected cssys.ByteBuffer _buffer = null;
		protected bool _isWriting = false;

		/// <summary>
		/// Registering the code-page provider lets GetEncoding find Shift-JIS on runtimes that lack
		/// it by default; the static constructor runs before the instance field initializer that
		/// calls GetEncoding.
		/// </summary>
		static SCPOHSerializeManager()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		public SCPOHSerializeManager()
		{
			;
		}

		public void SerializeOpenNoCompress()
		{
			SerializeOpen(false);
		}

		public void SerializeOpen(Boolean useCompress=true)
		{
			// A second open while a session is active, for reading or writing, is ignored, so
			// Close must be called first.
			if (_buffer != null)
				return;
			_isWriting = true;
			_useCompress = useCompress;
			_buffer = new cssys.ByteBuffer(8192);
		}

		public void WritePacket(APacket packet)
		{
			if (_buffer==null) 
				return;
			// Only acts in a write session. Packets are appended one after another, so several can
			// share one block and ReadPacket returns them in the same order.
			if (_isWriting) {
				//パッケージ名を入力
				_buffer.PutString(packet.Name, _sjis);
				//パッケージIDを入力
				_buffer.PutShort(packet.PacketId);
				//パッケージの内容を入力
				WritePValue("", packet.Fields);
			}
		}

		public void DeserializeOpen(byte[] data, int size=-1)
		{
			if (_buffer!=null)
				return;
			// A negative size means the whole array and a smaller size trims it, e.g. 100 received
			// bytes with size 40 keep data[0..40); a larger size leaves the array as it is.
			if (size<0)
				size = data.Length;
			else if (size < data.Length)
				data = data[..size];	//受信サイズ分だけがデータ
			_isWriting = false;
			//magic

			if (data.Length < HeaderSize || data[0] != 0xbc || data[1] != 0xde) {
				// Input that is too short or has the wrong marker bytes leaves no session buffer,
				// so ReadPacket returns null.
				_buffer = null;
			} else {
				//書き込み時のハッシュを読み込む
				var xxhashSrc = BitConverter.ToInt32(data, 3);
				//書き込み時のフラグによって処理中身を切り替える
				int xxhashDst;
				// Any nonzero flag byte means the bytes after the header are compressed; the hash
				// is then taken over the decompressed bytes, matching what Close hashed before
				// compressing.
				if (data[2] != 0) {
					//異なっている場合、bytesをデコードして設定する必要がある
					//データサイズ
					var rsize = data.Length - HeaderSize;
					//新しいデータ領域
					byte[] target = new byte[rsize];
					System.Buffer.BlockCopy(data, HeaderSize, target, 0, rsize);
					//デコード
					target = cssys.SLZ4.Decompress(target);
					_buffer = new cssys.ByteBuffer(target, 0);
					//ハッシュを新しい結果から計算する
					xxhashDst = cssys.XXHash.GetXXHash(target);
				} else {
					//同一の場合、単にcssys.ByteBufferの既存クラスを流用
					_buffer = new cssys.ByteBuffer(data, HeaderSize);
					//ハッシュを引数で受けた、ソースから計算
					xxhashDst = cssys.XXHash.GetXXHash(data, HeaderSize);
				}
				//ハッシュの比較（send/recv間でエラーがあるか調査する）
				//書き込み元のハッシュと、読み込んだ結果のハッシュの、比較を行なう
				if (xxhashSrc != xxhashDst) {
					// On a hash mismatch the buffer is dropped, so corrupted or truncated input
					// gives null from ReadPacket rather than partial data.
					_buffer = null;
				}
			}
		}

		public APacket ReadPacket()
		{
			if (_buffer == null)
				return null;
			if (!_isWriting) {
				var packetName = _buffer.GetString(_sjis);
				var packetID = _buffer.GetShort();
				var packet = new APacket(packetName, packetID);
				// The top value must be a Hash, as WritePacket writes it; any other type makes the
				// Hash getter throw InvalidCastException.
				packet.SetFields(ReadPValue(out _).Hash);
				return packet;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Returns the framed bytes only when ending a write session; for a read session, or when
		/// nothing is open, it returns null. In every case _buffer is cleared so a new session can
		/// be opened.
		/// </summary>
		public byte[] Close()
		{
			byte[] data = null;
			if (_buffer!=null) {
				if (_isWriting) {
					//書き込んだデータを[data]にぶち込む
					//ファイルサイズは、Readの形式と同じようにしとく．
					data = _buffer.ToArray();
					//ハッシュ生成とエンコードは失敗前提で最後にやるように処理順を変更
					byte[] head = new byte[HeaderSize];
					// The hash covers the uncompressed payload so DeserializeOpen can check it
					// after decompressing; header byte 2 is then set to record whether compression
					// follows.
					var hash = BitConverter.GetBytes(cssys.XXHash.GetXXHash(data));
					//マジックコード
					head[0] = 0xbc;
					head[1] = 0xde;
					//ハッシュだけ最後に，少なくとも計算せねば確認に立たない．
					//処理の効率化、メモリの無駄遣いが無い、も出来る。
					head[3] = hash[0];
					head[4] = hash[1];
					head[5] = hash[2];
					head[6] = hash[3];
					//圧縮を行うかどうかで分岐
					if (_useCompress) {
						head[2] = 1;
						//LZ4圧縮
						data = cssys.SLZ4.Compress(data, false);
					} else {
						head[2] = 0;
					}
					//ヘッダー情報を先頭に加えて返却させる
					data = cssys.BytesUtil.CatBytes(head, data);
				}
			}
			_buffer = null;
			return data;
		}

		/// <summary>
		/// Each value is written as a bool name flag, then the Shift-JIS name if the flag is true,
		/// then one type byte from VType, then the payload. An empty name is written as no name,
		/// which ReadPValue turns back into null and hash reading maps to the empty key. Arrays and
		/// hashes write an Int32 count and recurse: array elements go unnamed, and hash entries are
		/// named by their keys in the dictionary's enumeration order.
		/// </summary>
		protected void WritePValue(string name, PValue value)
		{
			PValue.VType vtype = value.Type;

			//書き込む
			cssys.ByteBuffer wbf = _buffer;
			if (name.Length > 0) {
				wbf.PutBool(true); //入力値を書き込む．
				wbf.PutString(name, _sjis);
			} else {
				wbf.PutBool(false);
			}
			wbf.PutByte((byte)vtype);
			switch (vtype) {
			case PValue.VType.Null:
				break;
			case PValue.VType.Bool:
				wbf.PutBool(value.Bool);
				break;
			case PValue.VType.Byte:
				wbf.PutByte(value.Byte);
				break;
			case PValue.VType.Short:
				wbf.PutShort(value.Short);
				break;
			case PValue.VType.Int:
				wbf.PutInt(value.Int);
				break;
			case PValue.VType.Long:
				wbf.PutLong(value.Long);
				break;
			case PValue.VType.Float:
				wbf.PutFloat(value.Float);
				break;
			case PValue.VType.Double:
				wbf.PutDouble(value.Double);
				break;
			case PValue.VType.String:
				wbf.PutString(value.String, Encoding.Unicode);
				break;
			case PValue.VType.Bytes:
				wbf.PutBytes(value.Bytes);
				break;
			case PValue.VType.Array: {
					var s = value.Array;
					wbf.PutInt(s.Count);
					foreach (var item in s) {
						WritePValue("", item);
					}
					break;
				}
			case PValue.VType.Hash: {
					var s = value.Hash;
					wbf.PutInt(s.Count);
					foreach (var item in s) {
						WritePValue(item.Key, item.Value);
					}
					break;
				}
			}

		
		}

		/// <summary>
		/// Mirrors WritePValue field for field, so the two must change together.
		/// EnsureSufficientExecutionStack throws InsufficientExecutionStackException when deeply
		/// nested input would otherwise exhaust the stack. Names read for array elements are
		/// discarded, and a type byte outside VType throws InvalidOperationException.
		/// </summary>
		protected PValue ReadPValue(out string name)
		{
			RuntimeHelpers.EnsureSufficientExecutionStack();
			//string name
			cssys.ByteBuffer rbf = _buffer;
			if (rbf.GetBool())
				name = rbf.GetString(_sjis);
			else
				name = null;

			//Type
			var vt = (PValue.VType)rbf.GetByte();
			switch (vt) {
			case PValue.VType.Null:
				return new PValue();
			case PValue.VType.Bool:
				return new PValue(rbf.GetBool());
			case PValue.VType.Byte:
				return new PValue(rbf.GetByte());
			case PValue.VType.Short:
				return new PValue(rbf.GetShort());
			case PValue.VType.Int:
				return new PValue(rbf.GetInt());
			case PValue.VType.Long:
				return new PValue(rbf.GetLong());
			case PValue.VType.Float:
				return new PValue(rbf.GetFloat());
			case PValue.VType.Double:
				return new PValue(rbf.GetDouble());
			case PValue.VType.String:
				return new PValue(rbf.GetString(Encoding.Unicode));
			case PValue.VType.Bytes:
				return new PValue(rbf.GetBytes());
			case PValue.VType.Array: {
					var s = rbf.GetInt();
					var a = new CsSCPOH.PVArray();
					for (var i = 0; i < s; i++) {
						string dmy;
						var v = ReadPValue(out dmy);
						a.Add(v);
					}
					return new PValue(a);
				}
			case PValue.VType.Hash: {
					var s = rbf.GetInt();
					var a = new CsSCPOH.PVHash();
					for (var i = 0; i < s; i++) {
						string key;
						var v = ReadPValue(out key);
						a.Add(key ?? "", v);	//空のキーは名前なしで書かれる
					}
					return new PValue(a);
				}
			default: 
				throw new System.InvalidOperationException("Illegal type!");
			}
		}		
	}
}
