using System;
using System.Reflection;

namespace Galsarel.Tests
{
    // A platform interface answered by name (null or the type's default for the rest), for the
    // services the Android head implements while it is not in the build.
    public class Fake<T> : DispatchProxy where T : class
    {
        Func<string, object> answer;

        public static T With(Func<string, object> answer)
        {
            T fake = Create<T, Fake<T>>();
            ((Fake<T>)(object)fake).answer = answer;
            return fake;
        }

        protected override object Invoke(MethodInfo method, object[] args)
            => answer(method.Name) ?? (method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null);
    }
}
