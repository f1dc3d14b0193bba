/*
 * Puts a PropertyInfo behind ISettableMemberInfo so properties can be used the same way as fields.
 * Every member forwards to the wrapped PropertyInfo or to Utils.
 */
using System;
using System.Reflection;

namespace UnityShared.Common {
	public class PropertyInfoWrapper : ISettableMemberInfo {
		private PropertyInfo sourcePropertyInfo;

		public PropertyInfoWrapper(PropertyInfo source) {
			this.sourcePropertyInfo = source;
		}

		public T GetAttribute<T>() {
			return Utils.GetAttribute<T>(sourcePropertyInfo);
		}

		public T[] GetAttributes<T>() {
			return Utils.GetAttributes<T>(sourcePropertyInfo);
		}

		#region ISettableMemberInfo implementation
		
		public Type MemberType {
			get {
				return sourcePropertyInfo.PropertyType;
			}
		}

		public Type DeclaringType {
			get {
				return sourcePropertyInfo.DeclaringType;
			}
		}

		public void Set(object ctx, object value) {
			// Passing null as the index arguments means only non-indexed properties can be set
			// this way.
			sourcePropertyInfo.SetValue(ctx, value, null);
		}

		public object Get(object ctx) {
			// Reads through the property getter, with no index arguments as in Set.
			return sourcePropertyInfo.GetValue(ctx, null);
		}

		public string Name {
			get {
				return sourcePropertyInfo.Name;
			}
		}
		#endregion
	}
}
