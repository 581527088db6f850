using System;

/// <summary>
/// A note shown above a field in the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class InspectorInfoAttribute : Attribute
{
    public readonly string info;

    public InspectorInfoAttribute(string info)
    {
        this.info = info;
    }
}
