/*
 * Registry mapping action type names to delegates that create HdEventActionData, keyed by the
 * name's hash code, with the names kept in registration order so they can be listed by index.
 */
using System.Collections.Generic;

public class HdEventActionFactory
{
    public HdEventActionFactory()
    {
        mFactory = new Dictionary<int, CreateDelegate>();
        mTypes = new List<string>();
    }

    public delegate HdEventActionData CreateDelegate();

    public void Register( string type, CreateDelegate creator )
    {
        int typeHash = type.GetHashCode();

        // Lookup uses only the hash, so two different names with equal hash codes would share a
        // slot; the second assert reports that, and Dictionary.Add throws on a repeated key.
        HdDebug.Assert( !mTypes.Contains( type ), string.Format( "Factory: '{0}' already registered.", type ) );
        HdDebug.Assert( !mFactory.ContainsKey( typeHash ), string.Format( "Factory: '{0}' already registered.", type ) );

        mFactory.Add( typeHash, creator );
        mTypes.Add( type );
    }

    public HdEventActionData Create( string type )
    {
        // A null or empty type means no action and yields null without asserting.
        if ( string.IsNullOrEmpty( type ) )
        {
            return null;
        }

        int typeHash = type.GetHashCode();

        CreateDelegate creator;
        if ( mFactory.TryGetValue( typeHash, out creator ) == false )
        {
            HdDebug.Assert( false, string.Format( "Cannot create data '{0}' with factory {1} as it isn't registered.", type, this.GetType() ) );
            return null;
        }

        HdEventActionData data = creator();

        return data;
    }

    /// <summary>
    /// Names come back in registration order; index must be from 0 to TypeCount - 1.
    /// </summary>
    public string GetType( int index )
    {
        return mTypes[index];
    }

    public int TypeCount
    {
        get { return mTypes.Count; }
    }

    private Dictionary<int, CreateDelegate> mFactory;
    private List<string> mTypes;
}
