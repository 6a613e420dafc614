using System.Reflection;

namespace Dravavik.Tests.Monitoring;

/// <summary>
/// A stand-in for an interface: each call runs the handler given for the member's name (getters as
/// "get_Name") and otherwise returns the default of the member's type.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    private Dictionary<string, Func<object[], object>> _handlers;

    public static T Of(Dictionary<string, Func<object[], object>> handlers)
    {
        var proxy = Create<T, Fake<T>>();
        ((Fake<T>)(object)proxy)._handlers = handlers;
        return proxy;
    }

    protected override object Invoke(MethodInfo targetMethod, object[] args)
    {
        if (_handlers.TryGetValue(targetMethod.Name, out var handler))
            return handler(args);
        var type = targetMethod.ReturnType;
        if (type == typeof(Task))
            return Task.CompletedTask;
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
