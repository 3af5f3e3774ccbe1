// Stand-in for Rain World's extensible enums: a type's values are names registered at run time;
// Index is the value's live place among the registered names, -1 once unregistered.
using System.Collections.Generic;

public class ExtEnumType
{
    public readonly List<string> entries = new List<string>();
    public int Count => entries.Count;
}

public abstract class ExtEnum<T> where T : ExtEnum<T>
{
    public static readonly ExtEnumType values = new ExtEnumType();

    // The game's own values are registered before anything reads the list.
    static ExtEnum() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);

    public readonly string value;
    bool registered;

    protected ExtEnum(string value, bool register = false)
    {
        this.value = value;
        if (register && !values.entries.Contains(value))
        {
            values.entries.Add(value);
            registered = true;
        }
        else
        {
            registered = values.entries.Contains(value);
        }
    }

    public int Index => registered ? values.entries.IndexOf(value) : -1;

    public void Unregister()
    {
        if (registered)
        {
            values.entries.Remove(value);
            registered = false;
        }
    }

    public static bool operator ==(ExtEnum<T> a, ExtEnum<T> b) => a is null ? b is null : b is not null && a.value == b.value;
    public static bool operator !=(ExtEnum<T> a, ExtEnum<T> b) => !(a == b);
    public override bool Equals(object obj) => obj is ExtEnum<T> other && other.value == value;
    public override int GetHashCode() => value.GetHashCode();
    public override string ToString() => value;
}
