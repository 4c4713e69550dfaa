/*
 * Serializable record that names a component, a field on it and a value, all held as strings.
 */
using System;

[Serializable]
public class FieldModification
{
	public string field;

	public string component;

	public string value;
}
