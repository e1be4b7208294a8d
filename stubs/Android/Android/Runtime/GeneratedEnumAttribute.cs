// Stand-in for Mono.Android's Android.Runtime.GeneratedEnumAttribute, which marks enum parameters of bound methods.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
