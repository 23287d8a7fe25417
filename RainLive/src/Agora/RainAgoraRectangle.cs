/*
 * Wraps a rectangle object whose type is looked up by name at runtime through RainLiveUtils, so
 * this assembly needs no compile-time reference to it. Each constructor creates the wrapped
 * instance and records its type, and each property reads or writes the property of the same name
 * on that instance by reflection. After Dispose, every property throws ObjectDisposedException.
 */
using System;
namespace Rain.Live.Agora {
    public class RainAgoraRectangle : IDisposable {
        #region Reflected

        private const string CLASSNAME = "Rain.Agora.AgoraRectangle";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        /// <summary>
        /// Holds the type the instance was created from, so later reflective calls go to that type
        /// instead of looking the class name up again.
        /// </summary>
        internal Type CurReflectedType { get; private set; }

        /// <summary>
        /// Calls the wrapped object's own Dispose and then drops it, so a second Dispose does
        /// nothing. Any exception, including a missing Dispose member, is swallowed.
        /// </summary>
        public void Dispose() {
            try {
                if (_instance != null) {
                    CurReflectedType.InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, _instance, new object[] { });
                    _instance = null;
                }
            } catch { }
        }

        private object _instance;
        #endregion

        internal object Instance { get { return _instance; } }

        /// <summary>
        /// Throws NotSupportedException when either the assembly or the named class cannot be
        /// found, so a constructed wrapper always holds an instance.
        /// </summary>
        public RainAgoraRectangle() {
            if (RainLiveUtils.ReflectedAssembly == null || ReflectedType == null) throw new NotSupportedException("Agora is not supported.");
            _instance = Activator.CreateInstance(ReflectedType);
            CurReflectedType = ReflectedType;
        }

        /// <summary>
        /// The four values are passed to the wrapped type's constructor in this order, so that type
        /// needs a matching four-Int32 constructor or Activator throws.
        /// </summary>
        public RainAgoraRectangle(Int32 xx, Int32 yy, Int32 ww, Int32 hh) {
            if (RainLiveUtils.ReflectedAssembly == null || ReflectedType == null) throw new NotSupportedException("Agora is not supported.");
            _instance = Activator.CreateInstance(ReflectedType, new object[] { xx, yy, ww, hh });
            CurReflectedType = ReflectedType;
        }

        public Int32 X {
            get {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRectangle", "Object is disposed.");
                // The result is unboxed as Int32, so the wrapped property has to return exactly
                // Int32.
                return (Int32)CurReflectedType.InvokeMember("X", System.Reflection.BindingFlags.GetProperty, null, _instance, null);
            }
            set {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRectangle", "Object is disposed.");
                CurReflectedType.InvokeMember("X", System.Reflection.BindingFlags.SetProperty, null, _instance, new object[] { value });
            }
        }

        public Int32 Y {
            get {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRectangle", "Object is disposed.");
                return (Int32)CurReflectedType.InvokeMember("Y", System.Reflection.BindingFlags.GetProperty, null, _instance, null);
            }
            set {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRectangle", "Object is disposed.");
                CurReflectedType.InvokeMember("Y", System.Reflection.BindingFlags.SetProperty, null, _instance, new object[] { value });
            }
        }

        public Int32 Width {
            get {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRectangle", "Object is disposed.");
                return (Int32)CurReflectedType.InvokeMember("Width", System.Reflection.BindingFlags.GetProperty, null, _instance, null);
            }
            set {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRectangle", "Object is disposed.");
                CurReflectedType.InvokeMember("Width", System.Reflection.BindingFlags.SetProperty, null, _instance, new object[] { value });
            }
        }

        public Int32 Height {
            get {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRectangle", "Object is disposed.");
                return (Int32)CurReflectedType.InvokeMember("Height", System.Reflection.BindingFlags.GetProperty, null, _instance, null);
            }
            set {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRectangle", "Object is disposed.");
                CurReflectedType.InvokeMember("Height", System.Reflection.BindingFlags.SetProperty, null, _instance, new object[] { value });
            }
        }
    }
}
