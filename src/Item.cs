/*
 * Abstract MonoBehaviour base for items, whose Stack does nothing unless overridden.
 */
using Zenmetor.SoundManager;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;

public abstract class Item : MonoBehaviour
{
    public virtual void Stack(int count) {}
}
