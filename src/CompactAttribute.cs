/*
 * Carries no data; it only marks a serialized field for a property drawer keyed to this attribute
 * type.
 */
using UnityEngine;

public class CompactAttribute : PropertyAttribute {}
