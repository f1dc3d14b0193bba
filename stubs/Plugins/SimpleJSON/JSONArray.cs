// Stand-in for SimpleJSON's JSONArray (library not here): a JSON array as JSON.Parse reads it and ToString writes it back.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON {
	public class JSONArray : JSONNode {
		readonly List<JSONNode> items = new List<JSONNode>();

		public void Add(JSONNode item) {
			items.Add(item ?? new JSONData(null, false));
		}

		internal override void Write(StringBuilder sb, string indent) {
			if (items.Count == 0) {
				sb.Append("[]");
				return;
			}
			string inner = indent == null ? null : indent + "\t";
			sb.Append('[');
			for (int i = 0; i < items.Count; i++) {
				if (i > 0) {
					sb.Append(',');
				}
				if (inner != null) {
					sb.Append('\n').Append(inner);
				}
				items[i].Write(sb, inner);
			}
			if (indent != null) {
				sb.Append('\n').Append(indent);
			}
			sb.Append(']');
		}
	}
}
