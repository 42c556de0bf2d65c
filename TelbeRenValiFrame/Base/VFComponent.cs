using System;

namespace TelbeRen.ValiFrame.Base
{
    /// <summary>
    /// The entry point of a plug-in: the host creates the plug-in's component class through it.
    /// </summary>
    public abstract class VFComponent
    {
        public abstract IVFComponentClass CreateInstance();
    }

    /// <summary>
    /// A class that a plug-in hands to the host; OnCreate runs once, before the host uses it.
    /// </summary>
    public interface IVFComponentClass
    {
        void OnCreate();
    }

    /// <summary>
    /// A named value of a component that can be read as the value itself.
    /// </summary>
    public class VFParameter<T>
    {
        public VFParameter(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public static implicit operator T(VFParameter<T> parameter)
        {
            return parameter.Value;
        }
    }

    /// <summary>
    /// An error reported by an instrument or met while talking to it.
    /// </summary>
    public class VFInstrumentException : ApplicationException
    {
        public VFInstrumentException(string message)
            : base(message)
        {
        }

        public VFInstrumentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
