namespace UnityShared.IO
{
    /// <summary>
    /// A setting with a typed value.
    /// </summary>
    public interface ISetting<T> : ISetting
    {
        T Value { get; set; }
    }
}
