/*
 * Puts a FieldInfo behind ISettableMemberInfo so callers can read, write and inspect fields the
 * same way as properties. Every member forwards to the wrapped FieldInfo or to Utils.
 */
using System;
using System.Reflection;

namespace UnityShared.Common {
	public class FieldInfoWrapper : ISettableMemberInfo {
		private FieldInfo sourceFieldInfo;

		public FieldInfoWrapper(FieldInfo source) {
			this.sourceFieldInfo = source;
		}

		public T GetAttribute<T>() {
			return Utils.GetAttribute<T>(sourceFieldInfo);
		}

		public T[] GetAttributes<T>() {
			return Utils.GetAttributes<T>(sourceFieldInfo);
		}

		#region ISettableMemberInfo Members
		
		public Type MemberType {
			get {
				return sourceFieldInfo.FieldType;
			}
		}

		public Type DeclaringType {
			get { 
				return sourceFieldInfo.DeclaringType; 
			}
		}

		/// <summary>
		/// ctx is the object whose field is set, and reflection passes it straight on.
		/// </summary>
		public void Set(object ctx, object value) {
			sourceFieldInfo.SetValue(ctx, value);
		}

		public object Get(object ctx) {
			return sourceFieldInfo.GetValue(ctx);
		}

		public string Name {
			get {
				return sourceFieldInfo.Name;
			}
		}

		#endregion
	}
}
