// Stand-in for SimpleJSON's JSONData (library not here): a plain JSON value (string, number, true, false or null) kept as its text.
using System.Text;

namespace SimpleJSON {
	public class JSONData : JSONNode {
		string value;
		// false for numbers, true, false and null read from text: they are written back bare.
		bool quoted;

		public JSONData(string value) {
			this.value = value;
			this.quoted = true;
		}

		internal JSONData(string literal, bool quoted) {
			this.value = literal;
			this.quoted = quoted;
		}

		public override string Value {
			get { return value; }
		}

		internal override void Write(StringBuilder sb, string indent) {
			if (value == null) {
				sb.Append("null");
			} else if (quoted) {
				WriteString(sb, value);
			} else {
				sb.Append(value);
			}
		}
	}
}
