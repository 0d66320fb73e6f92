// Stand-in for MvvmCross 6 plug-ins (MvvmCross.Plugin: IMvxPlugin and the MvxPlugin attribute that marks a plug-in class).
using System;

namespace MvvmCross.Plugin
{
    public interface IMvxPlugin
    {
        void Load();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MvxPluginAttribute : Attribute
    {
    }
}
