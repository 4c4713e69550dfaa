/*
 * Pairs a scene GameObject with the Locator it belongs to. Destroying through the link first has
 * the locator drop the link from its dynamic children, then destroys the object and clears both
 * references. SetLocator moves the link to another locator without touching the object.
 */
using UnityEngine;

public class GameObjectLocatorLink
{
    private GameObject m_gameObject;
    private Locator m_locator;

    public GameObjectLocatorLink(GameObject gameObject, Locator locator)
    {
        m_gameObject = gameObject;
        m_locator = locator;
    }

	public void DestroyGameObject()
    {
        m_locator.RemoveDynamicChild(this);
        Object.Destroy(m_gameObject);
        m_locator = null;
        m_gameObject = null;
    }

	public void SetLocator(Locator locator)
    {
        m_locator = locator;
    }

	public Locator Locator    { get { return m_locator;    } }
    public GameObject GameObject { get { return m_gameObject; } }
}
