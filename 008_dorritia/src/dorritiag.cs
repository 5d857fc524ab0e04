/*
 * Packet types for table rows that can nest. PTableItems holds PTableItem rows, each row holds
 * PTableColumn cells (an icon number and text) plus an optional children collection. Each type
 * names itself through Name and builds an empty instance of itself through NewObject.
 */
using System.Collections.Generic;
using CsSCPOH;
using CsSHttpServer;
using cssys;

namespace dorritia {
	public class PTableColumn : Packet {
		public int icon;
		public string text;

		public PTableColumn() {
		}

		public PTableColumn(int icon,string text) {
			this.icon = icon;
			this.text = text;
		}

		public override string Name {
			get {
				return "PTableColumn";
			}
		}

		public override IProtocolBase NewObject() {
			return new PTableColumn();
		}
	}

	public class PTableItem : Packet {
		public PTableColumn[] columns;
		public PTableItems children;
		public string userId;//TableItemをtreeの更新後も参照する場合は、headがnullになる前にこれを使って探す
		public bool update;
		protected List<PTableColumn> _columns = new List<PTableColumn>();

		public PTableItem() {
		}

		public PTableItem(string userId) {
			this.userId = userId;
		}
		public PTableItem(int userId) {
			this.userId = userId.ToString();
		}

		public override string Name {
			get {
				return "PTableItem";
			}
		}

		public override IProtocolBase NewObject() {
			return new PTableItem();
		}

		public void AddColumn(int icon,string text) {
			_columns.Add(new PTableColumn(icon,text));
			// The list and the public array are kept in step: the array is rebuilt after every
			// add, so it always holds all columns added so far.
			columns = _columns.ToArray();
		}

		public void AddColumn(string text) {
			// Icon -1 marks a text-only column.
			_columns.Add(new PTableColumn(-1,text));
			columns = _columns.ToArray();
		}
	}

	public class PTableItems : Packet {
		public PTableItem[] items;
		protected List<PTableItem> _items = new List<PTableItem>();
		/// <summary>
		/// Name returns this property, so the same class can be sent under another packet name.
		/// </summary>
		public string PacketName { get; set; } = "PTableItems";

		public PTableItems() {
		}

		public override string Name {
			get {
				return PacketName;
			}
		}

		public override IProtocolBase NewObject() {
			return new PTableItems();
		}

		public void AddItem(PTableItem item) {
			_items.Add(item);
			// The array is rebuilt from the list on each add, so items always matches everything
			// added.
			items = _items.ToArray();
		}
	}

}
