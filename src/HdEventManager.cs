/*
 * Owns one event tree: the factories and property manager built at construction, the root
 * HdEventData parsed from XML or passed in, and the runtime HdEvent tree built from that data.
 * Callers load data, call Reset to build the runtime tree and a fresh property manager, then call
 * Update each frame. Until Reset runs, Update only calls DebugRender.
 */
using System.Xml;
using System.Xml.Serialization;

public class HdEventManager
{
    public HdEvent RootEvent
    {
        get { return m_rootEvent; }
    }

    public HdEventConditionFactory ConditionFactory
    {
        get { return m_conditionFactory; }
    }

    public HdEventActionFactory ActionFactory
    {
        get { return m_actionFactory; }
    }

    public HdEventPropertyManager PropertyManager
    {
        get { return m_propertyManager; }
    }


    public HdEventManager()
    {
        m_rootEventData = null;
        m_rootEvent = null;

        InternalInit();
    }

    public HdEventManager( HdEventData rootEventData )
    {
        m_rootEventData = rootEventData;

        InternalInit();
    }

    /// <summary>
    /// Drops any runtime tree, so the new data is not run until Reset is called.
    /// </summary>
    public void LoadFromXml( XmlNode node )
    {
        m_rootEventData = new HdEventData( this );
        m_rootEvent = null;

        for ( XmlNode childNode = node.FirstChild; childNode != null; childNode = childNode.NextSibling )
        {
            // XML comments are skipped; every other child node becomes one child event under an
            // otherwise empty root.
            if ( childNode.NodeType == XmlNodeType.Comment )
            {
                continue;
            }

            HdEventData childEventData = new HdEventData( this );
            childEventData.ParseNode( childNode );

            m_rootEventData.PushBack( childEventData );
        }
    }

    public void Update( float deltaTime )
    {
        if ( m_rootEvent != null )
        {
            m_rootEvent.Update( deltaTime );
        }
        DebugRender();
    }

    public void Reset()
    {
        // Needs root data from LoadFromXml or the data constructor; each call rebuilds the runtime
        // tree from scratch.
        m_rootEvent = new HdEvent();
        m_rootEvent.CreateHierarchy( m_rootEventData );

        m_propertyManager = new HdEventPropertyManager();
    }

    private void DebugRender()
    {
    }

    private void InternalInit()
    {
        m_conditionFactory = new HdEventConditionFactory();
        m_actionFactory = new HdEventActionFactory();
        m_propertyManager = new HdEventPropertyManager();
    }

    private HdEvent m_rootEvent;
    private HdEventData m_rootEventData;
    private HdEventConditionFactory m_conditionFactory;
    private HdEventActionFactory m_actionFactory;
    private HdEventPropertyManager m_propertyManager;
}
