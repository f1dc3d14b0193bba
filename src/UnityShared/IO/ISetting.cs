using System;

namespace UnityShared.IO
{
    /// <summary>
    /// A setting that ConfigIO loads and saves by reflection and the menu handlers edit without knowing its type.
    /// </summary>
    public interface ISetting
    {
        event Action<object> onChange;

        object BoxedValue { get; set; }

        bool IsDefault { get; }

        Type GetWrappedType();

        object ToLoadedValue(object value);

        object ToSavedValue(object value);
    }
}
