/*
 * Turns the values of an enum type into a typed array, either as the enum itself or as its
 * numbers.
 */
using System;

namespace UnityShared.Common {
	public static class EnumExt {
		public static T[] GetValues<T>() {
			return GetConvertedValues<T>(typeof(T));
		}

		public static int[] GetNumbers<T>() {
			return GetConvertedValues<int>(typeof(T));
		}

		public static int[] GetNumbers(Type t) {
			return GetConvertedValues<int>(t);
		}

		/// <summary>
		/// Each boxed enum value is cast to T. Casting to int unboxes to the underlying type, so
		/// GetNumbers needs an int-based enum, and any other T must match the boxed type or the
		/// cast throws InvalidCastException.
		/// </summary>
		public static T[] GetConvertedValues<T>(Type t) {
			Array e = Enum.GetValues(t);
			T[] r = new T[e.Length];
			for (int i = 0; i < r.Length; i++) {
				r[i] = (T)e.GetValue(i);
			}
			return r;
		}
	}
}
