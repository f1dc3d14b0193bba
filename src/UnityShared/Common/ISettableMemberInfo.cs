using System;

namespace UnityShared.Common {
	/// <summary>
	/// A field or property that can be read and set the same way (FieldInfoWrapper, PropertyInfoWrapper).
	/// </summary>
	public interface ISettableMemberInfo {
		string Name { get; }

		Type MemberType { get; }

		Type DeclaringType { get; }

		/// <summary>
		/// ctx is the instance that owns the member; Get and Set work alike for fields and
		/// properties.
		/// </summary>
		object Get(object ctx);

		void Set(object ctx, object value);

		T GetAttribute<T>();

		T[] GetAttributes<T>();
	}
}

// Named by `using` in GameManager, Boss1AI and BehaviorParticleEmitter; no type of the game lives there.
namespace UnityShared.Core { }
namespace UnityShared.DataConatiners { }
namespace UnityShared.GameObjects { }
