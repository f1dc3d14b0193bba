// Stand-in for SimpleJSON's JSONClass (library not here): a JSON object, its members by name in the order they were first set.
using System.Collections.Generic;
using System.Text;

namespace SimpleJSON {
	public class JSONClass : JSONNode {
		readonly List<string> keys = new List<string>();
		readonly Dictionary<string, JSONNode> members = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key] {
			get {
				JSONNode node;
				// A missing key gives null here; SimpleJSON instead returns a lazy node that adds
				// the member when set.
				return members.TryGetValue(key, out node) ? node : null;
			}
			set {
				if (!members.ContainsKey(key)) {
					keys.Add(key);
				}
				members[key] = value ?? new JSONData(null, false);
			}
		}

		internal override void Write(StringBuilder sb, string indent) {
			if (keys.Count == 0) {
				sb.Append("{}");
				return;
			}
			string inner = indent == null ? null : indent + "\t";
			sb.Append('{');
			for (int i = 0; i < keys.Count; i++) {
				if (i > 0) {
					sb.Append(',');
				}
				if (inner != null) {
					sb.Append('\n').Append(inner);
				}
				WriteString(sb, keys[i]);
				sb.Append(inner != null ? ": " : ":");
				members[keys[i]].Write(sb, inner);
			}
			if (indent != null) {
				sb.Append('\n').Append(indent);
			}
			sb.Append('}');
		}
	}
}
