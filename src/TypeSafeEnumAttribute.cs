using System;

/// <summary>
/// Marks a string field that holds the name of a value of a TypeSafeEnum class.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class TypeSafeEnumAttribute : Attribute
{
    public Type EnumType { get; private set; }

    public TypeSafeEnumAttribute(Type aEnumType)
    {
        EnumType = aEnumType;
    }
}
