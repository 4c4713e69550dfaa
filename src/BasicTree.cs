using UnityEngine;

/// <summary>
/// Some kind of general purpose tree, where all nodes
/// are children unless the parent is the null node
/// </summary>
/// <T> Templetized class, effectively using the Curiously
/// Recursive Template Pattern. The class a node is an instance
/// of is always the same as the class of the nodes children</T>
public class BasicTree<T> where T : BasicTree<T>
{
    /// <summary>
    /// Children form a doubly linked list. The parent's first/last links and each child's prev/next
    /// links must stay consistent, so every mutator updates both ends.
    /// </summary>
    private T mParent;
    private T mFirstChild;
    private T mLastChild;
    private T mNextSibling;
    private T mPrevSibling;
    
    public BasicTree()
    {
        mParent = null;
        mFirstChild = null;
        mLastChild = null;
        mNextSibling = null;
        mPrevSibling = null;                                
    }
    
    /// <summary>
    /// Take ownership of and push back the given node
    /// into the child array of this tree.
    /// </summary>
    /// <param name="node">Node being added.</param>
    public void PushBack(T node)
    {
        if (mLastChild != null)
        {
            mLastChild.NextSibling = node;
        }
        else
        {
            mFirstChild = node;
        }        
        
        node.mPrevSibling = mLastChild;
        node.mNextSibling = null;
        // The cast works because T derives from BasicTree<T>. A class whose T is a different type
        // would throw InvalidCastException.
        node.mParent = (T)this;
        mLastChild = node;
    }
    /// <summary>
    /// Take ownership of and push front the given node
    /// into the child array of this tree.
    /// </summary>
    /// <param name="node">Node being added.</param>
    
    public void PushFront(T node)
    {
        if (mFirstChild != null)
        {
            mFirstChild.PrevSibling = node;
        }
        else
        {
            mLastChild = node;
        }
        node.mParent = (T)this;
        node.mPrevSibling = null;
        node.NextSibling = mFirstChild;
        mFirstChild = node;
    }
        
    /// <summary>
    /// Remove a node from its parent list. Doesn't delete
    /// the node.
    /// </summary>
    public void RemoveFromParent()
    {
        if (mParent == null)
        {
            return;
        }
                
        T prev = PrevSibling;
        T next = NextSibling;
        
        if (prev != null)
        {
            prev.mNextSibling = next;
        }
        else
        {
            // Removing the first child moves the parent's head to the next sibling.
            mParent.mFirstChild = next;   
        }
        
        if (next != null)
        {
            next.mPrevSibling = prev;
        }
        else
        {
            mParent.mLastChild = prev;
        }
        
        mParent = null;
        mPrevSibling = null;
        mNextSibling = null;
    }
    
    /// <summary>
    /// Add the given node as a child in the given position of this 
    /// node.
    /// </summary>
    /// <param name="node">
    /// The node being inserted as a child.
    /// </param>
    /// <param name="position">
    /// The position to insert (0 represents first object in the child list).
    /// </param>
    public void AddChildInPosition(T node, int position)
    {
        int currentPos = 0;
        
        // assume it's an error to add at a position greater than the count
        HdDebug.Assert(position >= 0 && position <= GetNumberOfChildren(), string.Format("Invalid position {0} not in range 0->{1}.",
            position, GetNumberOfChildren() + 1));
              
        T child = FirstChild;
        while (child != null)
        {
            if (currentPos == position)
            {
                InsertBeforeChild(node, child);
                return;
            }
            child = child.NextSibling;
            currentPos++;
        }
        
        PushBack(node);
    }
    
    /// <summary>
    /// Inserts a new child before a given child of this node.
    /// </summary>
    /// <param name="node">
    /// The node being inserted.
    /// </param>
    /// <param name="child">
    /// The child that the new node will be inserted before.
    /// </param>
    public void InsertBeforeChild(T node, T child)
    {
        bool Assert = true;
        HdDebug.Assert(child.mParent == this, "Child's parent doesn't match");
        HdDebug.Assert(IsChildPresent(child) == Assert, "Child not found");
        
        T prev = child.mPrevSibling;
        if (prev != null)
        {
            prev.mNextSibling = node;
        }        
        else
        {
            mFirstChild = node;
        }
        
        child.mPrevSibling = node;
        node.mPrevSibling = prev;
        node.mNextSibling = child;
        node.mParent = (T)this;                               
    }
    
    /// <summary>
    /// Determines whether a give node is one of the children of
    /// this node in the list of children.
    /// </summary>
    /// <param name="node">
    /// The node that may be a child.
    /// </param>
    /// <returns>
    /// True if it is a child.
    /// </returns>
    public bool IsChildPresent(T node)
    {
        for (T child = FirstChild; child != null; child = child.NextSibling)
        {
            if (child == node)
            {
                return true;
            }
        }
        return false;        
    }
    
    /// <summary>
    /// Returns the number of children currently associated
    /// with this node.
    /// </summary>
    public int GetNumberOfChildren()
    {
        int num = 0;
        for (T child = FirstChild; child != null; child = child.NextSibling)
        {
            num++;
        }
        return num;
    }
    
    /// <summary>
    /// Determines whether this node has any children.
    /// </summary>
    public bool HasChildren()
    {
        return FirstChild != null;
    }
    
    /// <summary>
    /// Gets the parent of this node.
    /// </summary>
    public T Parent
    {
        get {return mParent;}
    }
    
    /// <summary>
    /// Gets or sets the first child of this node.
    /// </summary>
    public T FirstChild
    {
        get {return mFirstChild;}
        set {mFirstChild = value;}
    }
    
    /// <summary>
    /// Gets or sets the last child of this node.
    /// </summary>
    public T LastChild
    {
        get {return mLastChild;}
        set {mLastChild = value;}
    }
    
    /// <summary>
    /// Gets or sets the next sibling of this child (i.e a child of the
    /// same parent as this node).
    /// </summary>
    public T NextSibling
    {
        get {return mNextSibling;}
        set {mNextSibling = value;}
    }
    
    /// <summary>
    /// Gets or sets the prev sibling of this child (i.e a child of the
    /// same parent as this node).
    /// </summary>
    public T PrevSibling
    {
        get {return mPrevSibling;}           
        set {mPrevSibling = value;}
    }
}
