using System;

namespace UnityShared.IO
{
    /// <summary>
    /// How ConfigIO loads and saves: flags, tested with (mode & X) == X.
    /// </summary>
    [Flags]
    public enum ConfigIOMode
    {
        NONE = 0,
        /// <summary>After loading, send OnSettingsChanged to every object.</summary>
        SEND_SETTINGS_EVENT = 1,
        /// <summary>The file is a game asset (Utils.GetAbsoluteGamePath), not a user config file.</summary>
        ASSET = 2
    }
}

// Named by `using` in GameManager and ScriptEnvironment; no type of the game lives there.
namespace UnityShared.Config { }
namespace UnityShared.Persistence { }
namespace UnityShared.Saving { }
