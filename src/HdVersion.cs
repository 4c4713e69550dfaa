using System;

/// <summary>
/// Three-part version ordered by major, then minor, then micro.
/// </summary>
public class HdVersion
{
    private int mMajor;
    private int mMinor;
    private int mMicro;

    /*
     * Initialize the HdVersion object to 0.0.0.
     */
    public HdVersion()
    {
        mMajor = 0;
        mMinor = 0;
        mMicro = 0;
    }

    /*
     * Initializes the HdVersion object with specified version numbers.
     *
     * Parameters:
     * - major: The major version number.
     * - minor: The minor version number.
     * - micro: The micro version number.
     */
    public HdVersion(int major, int minor, int micro)
    {
        mMajor = major;
        mMinor = minor;
        mMicro = micro;
    }


    ~HdVersion()
    {
    }

    /*
     * Initializes the HdVersion object with the version number represented by a string.
     *
     * Parameters:
     * - version: The version, in the format "xx.yy.zz"
     *
     * Returns:
     * - True: If conversion was successful.
     * - False: If the string could not be parsed.
     */
    public bool setFromString(string version)
    {
        // Exactly three dot-separated integers are required; "1.2" and "1.2.x" return false.
        // Fields change only after all parts parse. int.TryParse allows signs and surrounding
        // whitespace.
        string[] tokens = version.Split('.');
        int numberOfTokens = tokens.Length;
        if (numberOfTokens != 3)
        {
            return false;
        }

        int[] intTokens = new int[numberOfTokens];
        for (int i = 0; i < numberOfTokens; ++i)
        {
            if (!int.TryParse(tokens[i], out intTokens[i]))
            {
                return false;
            }
        }

        mMajor = intTokens[0];
        mMinor = intTokens[1];
        mMicro = intTokens[2];

        return true;
    }

    public override bool Equals(System.Object obj)
    {
        HdVersion versionObj = obj == null ? null : obj as HdVersion;
        // The cast to object avoids the overloaded == in the null test.
        if ((object)versionObj == null)
        {
            return false;
        }
        else
        {
            return compare(this, versionObj) == 0;
        }
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Mixes the parts so equal versions hash equally, e.g. 1.2.3 gives ((397 ^ 2) * 397) ^
            // 3 = 158400.
            return ((mMajor * 397) ^ mMinor) * 397 ^ mMicro;
        }
    }

    public override string ToString()
    {
        return string.Format("{0}.{1}.{2}", mMajor, mMinor, mMicro);
    }

    /*
     * Get the major version number.
     */
    public int major { get { return mMajor; } }

    /*
     * Get the minor version number.
     */
    public int minor { get { return mMinor; } }

    /*
     * Get the micro version number.
     */
    public int micro { get { return mMicro; } }

    /// <summary>
    /// Null arguments throw here. Only == and != accept null.
    /// </summary>
    private static int compare(HdVersion left, HdVersion right)
    {
        if (left.major < right.major)
        {
            return -1;
        }
        if (left.major > right.major)
        {
            return 1;
        }
        if (left.minor < right.minor)
        {
            return -1;
        }
        if (left.minor > right.minor)
        {
            return 1;
        }
        if (left.micro < right.micro)
        {
            return -1;
        }
        if (left.micro > right.micro)
        {
            return 1;
        }
        return 0;
    }

    public static bool operator <(HdVersion left, HdVersion right)
    {
        return compare(left, right) < 0;
    }
    public static bool operator <=(HdVersion left, HdVersion right)
    {
        return compare(left, right) <= 0;
    }
    public static bool operator >(HdVersion left, HdVersion right)
    {
        return compare(left, right) > 0;
    }
    public static bool operator >=(HdVersion left, HdVersion right)
    {
        return compare(left, right) >= 0;
    }
    public static bool operator ==(HdVersion left, HdVersion right)
    {
        // Also covers both sides being null.
        if (ReferenceEquals(left, right))
        {
            return true;
        }
        if ((object)left == null || (object)right == null)
        {
            return false;
        }
        return compare(left, right) == 0;
    }
    public static bool operator !=(HdVersion left, HdVersion right)
    {
        return !(left == right);
    }
}
