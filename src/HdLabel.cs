using System;
using UnityEngine;

// Class used for Text fields. Will relocalize when language changed.
[AttributeUsage(AttributeTargets.Field)]
public class LocalizeAttribute : Attribute
{
}

// Class used for labels on buttons widgets
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class LocalizeByPropertyNameAttribute : Attribute
{
}

// Mark class with this Attribute to localize all its Properties widgets.
[AttributeUsage(AttributeTargets.Class)]
public class LocalizeAllPropertiesByNameAttribute : Attribute
{
}
