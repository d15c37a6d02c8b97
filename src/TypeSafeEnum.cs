using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Base of class-based enums: each value is a public static readonly field of its class and is
/// named by that field. A value converts to its name; ImplicitOperator finds a value by name.
/// </summary>
public class TypeSafeEnum
{
    private static Dictionary<string, TypeSafeEnum> s_ValuesByName;
    private static Dictionary<TypeSafeEnum, string> s_NamesByValue;

    /// <summary>
    /// The value of that name among all TypeSafeEnum classes, or null.
    /// </summary>
    public static TypeSafeEnum
    ImplicitOperator(string aName)
    {
        TypeSafeEnum value;
        return aName != null && ValuesByName().TryGetValue(aName, out value) ? value : null;
    }

    public static implicit operator string(TypeSafeEnum aValue)
    {
        return aValue == null ? null : aValue.ToString();
    }

    public override string
    ToString()
    {
        ValuesByName();
        string name;
        return s_NamesByValue.TryGetValue(this, out name) ? name : base.ToString();
    }

    private static Dictionary<string, TypeSafeEnum>
    ValuesByName()
    {
        if (s_ValuesByName == null)
        {
            Dictionary<string, TypeSafeEnum> values = new Dictionary<string, TypeSafeEnum>();
            Dictionary<TypeSafeEnum, string> names = new Dictionary<TypeSafeEnum, string>();
            foreach (Type type in typeof(TypeSafeEnum).Assembly.GetTypes())
            {
                if (!type.IsSubclassOf(typeof(TypeSafeEnum)))
                {
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    TypeSafeEnum value = field.GetValue(null) as TypeSafeEnum;
                    if (value != null)
                    {
                        values[field.Name] = value;
                        names[value] = field.Name;
                    }
                }
            }
            s_NamesByValue = names;
            s_ValuesByName = values;
        }
        return s_ValuesByName;
    }
}
