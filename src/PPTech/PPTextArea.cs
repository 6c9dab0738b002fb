using System;

// Marks a string field as multi-line text.
[AttributeUsage(AttributeTargets.Field)]
public class PPTextAreaAttribute : Attribute
{
}
