// Replacement for the Windows.Foundation.Metadata attributes that WinRT component metadata carries; outside Windows
// they describe the type and do nothing else.
using System;

namespace Windows.Foundation.Metadata
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class VersionAttribute : Attribute
    {
        public VersionAttribute(uint version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StaticAttribute : Attribute
    {
        public StaticAttribute(Type type, uint version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ActivatableAttribute : Attribute
    {
        public ActivatableAttribute(Type type, uint version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ExclusiveToAttribute : Attribute
    {
        public ExclusiveToAttribute(Type typeName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Delegate)]
    public sealed class GuidAttribute : Attribute
    {
        public GuidAttribute(uint a, ushort b, ushort c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OverloadAttribute : Attribute
    {
        public OverloadAttribute(string method)
        {
        }
    }
}
