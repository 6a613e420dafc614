using System.Reactive.Linq;
using System.Reflection;
using Dravavik.Common.Contracts;

namespace Dravavik.Tests.Bootstrapper;

/// <summary>
/// A stand-in for a service interface: a call answers from <see cref="On"/> by method name, else
/// with an empty value (a completed task, a stream that never emits, default).
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    public Dictionary<string, Func<object[], object>> Handlers { get; } = new();

    public static (T Service, Fake<T> Fake) Create()
    {
        var service = DispatchProxy.Create<T, Fake<T>>();
        return (service, (Fake<T>)(object)service);
    }

    /// <summary>A stand-in with the given members (by method name, getters as get_Name).</summary>
    public static T With(Dictionary<string, Func<object[], object>> members)
    {
        var (service, fake) = Create();
        foreach (var (name, member) in members)
            fake.On(name, member);
        return service;
    }

    public Fake<T> On(string name, Func<object[], object> handler)
    {
        Handlers[name] = handler;
        return this;
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        var type = method.ReturnType;
        if (Handlers.TryGetValue(method.Name, out var handler))
        {
            var value = handler(args);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) && value is not Task)
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new[] { value });
            return value;
        }

        if (type == typeof(Task)) return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, new object[] { null });
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IObservable<>))
            return typeof(Observable).GetMethod(nameof(Observable.Never), Type.EmptyTypes)!.MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, null);
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}

/// <summary>The stand-ins several tests share.</summary>
public static class Fakes
{
    /// <summary>A locale that hands back the key it is asked for.</summary>
    public static ILocaleService Locale() => Fake<ILocaleService>.With(new() { [nameof(ILocaleService.GetLocaleString)] = a => a[0] });
}
