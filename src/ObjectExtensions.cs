using System;
using System.Collections.Generic;
using System.Reflection;

public static class ObjectExtensions
{
    /// <summary>
    /// A request model's public fields as form fields: each value as text, null as empty.
    /// </summary>
    public static Dictionary<string, string> AsDictionary(this object source)
    {
        var dict = new Dictionary<string, string>();
        foreach (FieldInfo field in source.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            dict[field.Name] = Convert.ToString(field.GetValue(source));
        }
        return dict;
    }
}
