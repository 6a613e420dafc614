using System.Reflection;

namespace Dravavik.Tests.Search;

/// <summary>
/// Implements an interface with the given members (by method name, getters as get_Name); any other
/// member returns its type's default.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    private Dictionary<string, Func<object[], object>> _members;

    public static T With(Dictionary<string, Func<object[], object>> members)
    {
        var proxy = Create<T, Fake<T>>();
        ((Fake<T>)(object)proxy)._members = members;
        return proxy;
    }

    protected override object Invoke(MethodInfo method, object[] args) =>
        _members.TryGetValue(method.Name, out var member) ? member(args)
        : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
}
