/*
 * Property attribute that carries a Type, fixed when the attribute is constructed.
 */
using UnityEngine;
using System;

public class CommaSeparatedListAttribute : PropertyAttribute
{
	public CommaSeparatedListAttribute(Type type)
	{
		Type = type;
    }
	public Type Type { get; private set; }
}
