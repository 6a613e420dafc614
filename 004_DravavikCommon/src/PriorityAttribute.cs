/*
 * Attribute that puts one integer priority on a class. AllowMultiple is false, so a class can
 * carry at most one.
 */
namespace Dravavik.Common
{
    [AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PriorityAttribute : Attribute
    {
        public PriorityAttribute(int priority)
        {
            Priority = priority;
        }

        public int Priority { get; private set; }
    }
}
