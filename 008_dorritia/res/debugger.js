// The dorritia debugger page. It talks with the debugger (BridgeServer) over a WebSocket in
// CsSCPOH packets: a 7-byte header (0xBC 0xDE, compression flag, xxHash32 of the body) and a body
// of packets, each a Shift-JIS name, a short id and a hash of named values.
"use strict";

// ---- CsSCPOH packets ------------------------------------------------------------------------

const VType = { Null: 0, Bool: 1, Byte: 2, Short: 3, Int: 4, Long: 5, Float: 6, Double: 7, String: 8, Bytes: 9, Array: 10, Hash: 11 };

/** A value sent as a short (the debugger reads ids with GetShort). */
function short(n) { return { short: n }; }

/** xxHash32 with seed 0. */
function xxh32(data) {
	const P1 = 2654435761, P2 = 2246822519, P3 = 3266489917, P4 = 668265263, P5 = 374761393;
	const rotl = (x, r) => (x << r) | (x >>> (32 - r));
	const u32 = (i) => data[i] | (data[i + 1] << 8) | (data[i + 2] << 16) | (data[i + 3] << 24);
	const round = (acc, lane) => Math.imul(rotl((acc + Math.imul(lane, P2)) | 0, 13), P1);
	let i = 0, h;
	const len = data.length;
	if (len >= 16) {
		let v1 = (P1 + P2) | 0, v2 = P2, v3 = 0, v4 = -P1 | 0;
		for (; i <= len - 16; i += 16) {
			v1 = round(v1, u32(i)); v2 = round(v2, u32(i + 4)); v3 = round(v3, u32(i + 8)); v4 = round(v4, u32(i + 12));
		}
		h = (rotl(v1, 1) + rotl(v2, 7) + rotl(v3, 12) + rotl(v4, 18)) | 0;
	} else {
		h = P5;
	}
	h = (h + len) | 0;
	for (; i <= len - 4; i += 4)
		h = Math.imul(rotl((h + Math.imul(u32(i), P3)) | 0, 17), P4);
	for (; i < len; i++)
		h = Math.imul(rotl((h + Math.imul(data[i], P5)) | 0, 11), P1);
	h = Math.imul(h ^ (h >>> 15), P2);
	h = Math.imul(h ^ (h >>> 13), P3);
	return (h ^ (h >>> 16)) | 0;
}

class Writer {
	constructor() { this.bytes = []; }
	byte(v) { this.bytes.push(v & 0xff); }
	bool(v) { this.byte(v ? 1 : 0); }
	short(v) { this.byte(v); this.byte(v >> 8); }
	int(v) { this.short(v); this.short(v >> 16); }
	double(v) { const b = new DataView(new ArrayBuffer(8)); b.setFloat64(0, v, true); for (let i = 0; i < 8; i++) this.byte(b.getUint8(i)); }
	raw(bytes) { this.int(bytes.length); bytes.forEach((b) => this.byte(b)); }
	/** Names go as Shift-JIS: ASCII is the same in both. */
	name(text) { this.raw(Array.from(text, (c) => (c.charCodeAt(0) < 0x80 ? c.charCodeAt(0) : 0x3f))); }
	/** Texts go as UTF-16LE. */
	text(text) { const b = []; for (const c of text) for (let i = 0; i < c.length; i++) { const u = c.charCodeAt(i); b.push(u & 0xff, u >> 8); } this.raw(b); }

	value(name, v) {
		if (name === null) this.bool(false); else { this.bool(true); this.name(name); }
		if (v === null || v === undefined) this.byte(VType.Null);
		else if (typeof v === "boolean") { this.byte(VType.Bool); this.bool(v); }
		else if (typeof v === "number" && Number.isInteger(v)) { this.byte(VType.Int); this.int(v); }
		else if (typeof v === "number") { this.byte(VType.Double); this.double(v); }
		else if (typeof v === "string") { this.byte(VType.String); this.text(v); }
		else if (v.short !== undefined) { this.byte(VType.Short); this.short(v.short); }
		else if (Array.isArray(v)) { this.byte(VType.Array); this.int(v.length); v.forEach((e) => this.value(null, e)); }
		else { const keys = Object.keys(v); this.byte(VType.Hash); this.int(keys.length); keys.forEach((k) => this.value(k, v[k])); }
	}
}

/** One message holding one packet, uncompressed. */
function encodePacket(name, id, fields) {
	const w = new Writer();
	w.name(name);
	w.short(id);
	w.value(null, fields);
	const body = new Uint8Array(w.bytes);
	const message = new Uint8Array(7 + body.length);
	const hash = xxh32(body);
	message.set([0xbc, 0xde, 0, hash & 0xff, (hash >> 8) & 0xff, (hash >> 16) & 0xff, (hash >>> 24) & 0xff]);
	message.set(body, 7);
	return message;
}

class Reader {
	constructor(bytes, offset) { this.bytes = bytes; this.view = new DataView(bytes.buffer, bytes.byteOffset); this.pos = offset; }
	byte() { return this.bytes[this.pos++]; }
	short() { const v = this.view.getInt16(this.pos, true); this.pos += 2; return v; }
	int() { const v = this.view.getInt32(this.pos, true); this.pos += 4; return v; }
	raw() { const n = this.int(); if (n < 0) return null; const b = this.bytes.subarray(this.pos, this.pos + n); this.pos += n; return b; }
	name() { const b = this.raw(); return b === null ? null : new TextDecoder("shift_jis").decode(b); }
	text() { const b = this.raw(); return b === null ? null : new TextDecoder("utf-16le").decode(b); }

	value() {
		const name = this.byte() ? this.name() : null;
		const type = this.byte();
		let v = null, n;
		switch (type) {
		case VType.Null: break;
		case VType.Bool: v = this.byte() !== 0; break;
		case VType.Byte: v = this.byte(); break;
		case VType.Short: v = this.short(); break;
		case VType.Int: v = this.int(); break;
		case VType.Long: v = Number(this.view.getBigInt64(this.pos, true)); this.pos += 8; break;
		case VType.Float: v = this.view.getFloat32(this.pos, true); this.pos += 4; break;
		case VType.Double: v = this.view.getFloat64(this.pos, true); this.pos += 8; break;
		case VType.String: v = this.text(); break;
		case VType.Bytes: v = this.raw(); break;
		case VType.Array: n = this.int(); v = []; for (let i = 0; i < n; i++) v.push(this.value().value); break;
		case VType.Hash: n = this.int(); v = {}; for (let i = 0; i < n; i++) { const e = this.value(); v[e.name] = e.value; } break;
		default: throw new Error("unknown value type " + type);
		}
		return { name: name, value: v };
	}
}

/** The packets of a message, or null when it is damaged or compressed. */
function decodePackets(bytes) {
	if (bytes.length < 7 || bytes[0] !== 0xbc || bytes[1] !== 0xde) return null;
	if (bytes[2] !== 0) { console.warn("compressed packets are not read here"); return null; }
	const hash = bytes[3] | (bytes[4] << 8) | (bytes[5] << 16) | (bytes[6] << 24);
	if (xxh32(bytes.subarray(7)) !== hash) return null;
	const r = new Reader(bytes, 7), packets = [];
	while (r.pos < bytes.length)
		packets.push({ name: r.name(), id: r.short(), fields: r.value().value });
	return packets;
}

// ---- the connection -------------------------------------------------------------------------

let socket = null, nextId = 1;

function send(name, fields) {
	if (socket && socket.readyState === WebSocket.OPEN)
		socket.send(encodePacket(name, nextId++ & 0x7fff, fields || {}));
}

function command(id, checked) { send("Command", { id: id, checked: !!checked }); }

function connect() {
	socket = new WebSocket((location.protocol === "https:" ? "wss://" : "ws://") + location.host + "/");
	socket.binaryType = "arraybuffer";
	socket.onopen = () => {
		setState("connected");
		send("Start");
		// A page opened again asks for the output so far.
		if (sessionStorage.getItem("dorritia-started")) send("Start2");
		sessionStorage.setItem("dorritia-started", "1");
		send("ReadyTextEditor");
	};
	socket.onmessage = (e) => {
		const packets = decodePackets(new Uint8Array(e.data));
		if (packets === null) { console.warn("a broken packet"); return; }
		packets.forEach((p) => (handlers[p.name] || ((f) => console.log("unhandled", p.name, f)))(p.fields));
	};
	socket.onclose = () => setState(state === "finished" ? "finished" : "disconnected");
}

// ---- the views ------------------------------------------------------------------------------

const $ = (id) => document.getElementById(id);
let state = "connecting", fileId = -1, lines = [], breakpoints = new Set(), bookmarks = new Set();
let hitLine = -1, cursorLine = -1, errorLine = -1, errorMessage = "", firstFileShown = false, fileNames = {};

function setState(s) {
	state = s;
	$("state").textContent = s;
	const paused = s === "paused";
	$("run").disabled = !paused;
	["stepover", "stepin", "stepout"].forEach((b) => ($(b).disabled = !paused));
	$("pause").disabled = s !== "running";
	$("stop").disabled = !(paused || s === "running");
}

function renderSource() {
	const source = $("source");
	source.textContent = "";
	lines.forEach((text, i) => {
		const no = i + 1, line = document.createElement("div"), number = document.createElement("span"), code = document.createElement("span");
		line.className = "line" + (breakpoints.has(no) ? " breakpoint" : "") + (bookmarks.has(no) ? " bookmark" : "")
			+ (no === hitLine ? " hit" : no === cursorLine ? " cursor" : "") + (no === errorLine ? " error" : "");
		if (no === errorLine) line.title = errorMessage;
		number.className = "no";
		number.textContent = no;
		number.title = "click: breakpoint, ctrl+click: bookmark";
		number.onclick = (e) => toggleMark(e.ctrlKey ? bookmarks : breakpoints, no);
		code.textContent = text;
		line.append(number, code);
		source.append(line);
	});
	const focus = source.children[(hitLine > 0 ? hitLine : cursorLine) - 1];
	if (focus) focus.scrollIntoView({ block: "center" });
}

function toggleMark(set, no) {
	if (set.has(no)) set.delete(no); else set.add(no);
	send("UpdateMarks", { breakpoints: [...breakpoints], bookmarks: [...bookmarks] });
	renderSource();
}

/** A PTableItems tree as nested rows; row(item, depth) makes one. */
function renderTree(container, items, row, depth) {
	(items || []).forEach((item) => {
		container.append(row(item, depth || 0));
		if (item.children) renderTree(container, item.children.items, row, (depth || 0) + 1);
	});
}

function renderTable(table, items, actions) {
	table.textContent = "";
	renderTree(table, items, (item, depth) => {
		const tr = document.createElement("tr");
		if (item.update) tr.className = "update";
		const [name, value, type] = item.columns;
		const tdName = document.createElement("td"), tdValue = document.createElement("td"), tdType = document.createElement("td");
		tdName.style.paddingLeft = 4 + depth * 12 + "px";
		tdName.textContent = name.text;
		tdValue.innerHTML = value ? value.text : "";      // the debugger sends values HTML-encoded
		tdType.className = "type";
		tdType.textContent = type ? type.text : "";
		tr.append(tdName, tdValue, tdType);
		if (actions && depth === 0) actions(tr, item);
		return tr;
	});
}

const handlers = {
	SetupPage(f) {
		document.title = f.title || "dorritia debugger";
		if (f.pageIcon) $("icon").href = "/" + f.pageIcon;
	},
	FileViewSetItems(f) {
		const files = $("files");
		files.textContent = "";
		let first = null;
		renderTree(files, f.items, (item, depth) => {
			const div = document.createElement("div");
			div.style.paddingLeft = 4 + depth * 12 + "px";
			div.textContent = item.columns[0].text;
			const id = parseInt(item.userId, 10);
			fileNames[id] = item.columns[0].text;
			if (id >= 0) {
				div.onclick = () => send("SelectFileView", { userId: short(id) });
				if (first === null) first = id;
			}
			return div;
		});
		if (!firstFileShown && first !== null) { firstFileShown = true; send("SelectFileView", { userId: short(first) }); }
		setState(state === "connected" ? "running" : state);
	},
	SelectFileView(f) { handlers.SetFileText(f); },
	SetFileText(f) {
		fileId = f.fileId;
		lines = f.text.replace(/\r/g, "").replace(/\n$/, "").split("\n");
		hitLine = cursorLine = errorLine = -1;
		breakpoints = new Set(); bookmarks = new Set();
		$("filename").textContent = fileNames[fileId] || "Source";
		renderSource();
	},
	SetMarks(f) { breakpoints = new Set(f.breakpoints || []); bookmarks = new Set(f.bookmarks || []); renderSource(); },
	SetFileBreakHit(f) { hitLine = f.line; cursorLine = -1; renderSource(); },
	SetFileCursor(f) { cursorLine = f.line; hitLine = -1; renderSource(); },
	SetFileErrorMark(f) { errorLine = f.line; errorMessage = f.message; renderSource(); },
	VariableViewSetItems(f) { renderTable($("variables"), f.items); },
	WatchViewSetItems(f) {
		renderTable($("watches"), f.items, (tr, item) => {
			const id = parseInt(item.userId, 10), remove = document.createElement("button");
			remove.textContent = "×";
			remove.title = "remove";
			remove.onclick = () => send("RemoveWatch", { userId: short(id) });
			tr.firstChild.ondblclick = () => {
				const expression = prompt("Watch expression", item.columns[0].text);
				if (expression) send("UpdateWatch", { userId: short(id), expression: expression });
			};
			tr.append(remove);
		});
	},
	CallStacksViewSetItems(f) {
		const list = $("callstack");
		list.textContent = "";
		(f.items || []).forEach((item) => {
			const div = document.createElement("div");
			div.textContent = item.columns[0].text;
			div.onclick = () => send("SelectCallStackView", { userId: short(parseInt(item.userId, 10)) });
			list.append(div);
		});
	},
	Output(f) { appendOutput(f.text, f.error); },
	Outputs(f) { $("output").textContent = ""; (f.lines || []).forEach((l) => appendOutput(l.substring(2) + "\n", l.startsWith("e:"))); },
	Run() { hitLine = -1; renderSource(); setState("running"); },
	Stop() { setState("stopping"); },
	Pause() { setState("paused"); },
	CloseDebugger() { setState("finished"); send("End"); },
};

function appendOutput(text, isError) {
	const span = document.createElement("span");
	if (isError) span.className = "error";
	span.textContent = text;
	$("output").append(span);
	$("bottom").scrollTop = $("bottom").scrollHeight;
}

$("run").onclick = () => command("RunStop", true);
$("stop").onclick = () => command("RunStop", false);
$("pause").onclick = () => command("Pause");
$("stepover").onclick = () => command("Stepover");
$("stepin").onclick = () => command("Stepin");
$("stepout").onclick = () => command("Stepout");
$("watchform").onsubmit = (e) => {
	e.preventDefault();
	const expression = $("watchinput").value.trim();
	if (expression) send("AddWatch", { expression: expression });
	$("watchinput").value = "";
};
setState("connecting");
connect();
