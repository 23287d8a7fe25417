using System;
using System.Reflection;
namespace Rain.Live {
    /// <summary>
    /// Finds the SDK bridge assembly, which is never referenced at compile time. It is loaded once
    /// by name from the program folder; when it is absent, ReflectedAssembly is null and every
    /// wrapper's constructor throws NotSupportedException.
    /// </summary>
    internal static class RainLiveUtils {
        private const string BRIDGE_ASSEMBLY = "RainLiveBridge";

        private static readonly object _lock = new object();
        private static bool _loaded;
        private static Assembly _assembly;

        public static Assembly ReflectedAssembly {
            get {
                lock (_lock) {
                    if (!_loaded) {
                        _loaded = true;
                        try {
                            _assembly = Assembly.Load(BRIDGE_ASSEMBLY);
                        } catch {
                            _assembly = null;
                        }
                    }
                    return _assembly;
                }
            }
        }

        /// <summary>
        /// Returns null when the bridge or the type is absent.
        /// </summary>
        public static Type GetReflectedType(string fullName) {
            var asm = ReflectedAssembly;
            if (asm == null) return null;
            return asm.GetType(fullName, false);
        }
    }
}
