/*
 * Holds references to a scroll view's panel, draggable panel, input collider and item root; it has
 * no behavior of its own.
 */
using UnityEngine;

public class UIScrollController : MonoBehaviour
{
    public UIPanel panel;

    public UIDraggablePanel draggablePanel;

    public BoxCollider inputCollider;

    public Transform items;
}
