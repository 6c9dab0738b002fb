using System;

// Marks a string field as a sound alias, the name PPSoundManager.RequestSound takes.
[AttributeUsage(AttributeTargets.Field)]
public class PPSoundAliasAttribute : Attribute
{
}
