// TEMPORARY until the headless Forms platform is merged: just enough Device.PlatformServices for DependencyService.
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galsarel.Tests
{
    public class InterimForms : DispatchProxy
    {
        public static void Init()
        {
            Device.PlatformServices = Create<IPlatformServices, InterimForms>();
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name == "GetAssemblies")
                return AppDomain.CurrentDomain.GetAssemblies();
            if (method.Name == "get_RuntimePlatform")
                return "Test";
            return method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
