// Stand-in for SimpleJSON's JSONNode (library not here): the base of every JSON value; ConfigIO reads members by key, their Value, and writes text.
using System.Text;

namespace SimpleJSON {
	public abstract class JSONNode {
		// The member of that name; null when this is no object or has no such member.
		public virtual JSONNode this[string key] {
			get { return null; }
			set { throw new System.InvalidOperationException("JSON: only an object has members by name"); }
		}

		// The text of a plain value (string, number, true, false); null for JSON null, empty for objects and arrays.
		public virtual string Value {
			get { return string.Empty; }
		}

		public static implicit operator JSONNode(string value) {
			return new JSONData(value);
		}

		// Compact JSON text.
		public override string ToString() {
			var sb = new StringBuilder();
			Write(sb, null);
			return sb.ToString();
		}

		// JSON text laid out on lines, each nested level one tab deeper than prefix.
		public string ToString(string prefix) {
			var sb = new StringBuilder();
			Write(sb, prefix ?? string.Empty);
			return sb.ToString();
		}

		// indent null: all on one line.
		internal abstract void Write(StringBuilder sb, string indent);

		internal static void WriteString(StringBuilder sb, string s) {
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ') {
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						} else {
							sb.Append(c);
						}
						break;
				}
			}
			sb.Append('"');
		}
	}
}
