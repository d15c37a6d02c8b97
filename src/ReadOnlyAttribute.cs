using System;

/// <summary>
/// Inspector hint: the field is shown but not editable. No effect at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReadOnlyAttribute : Attribute
{
}
