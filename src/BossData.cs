/*
 * Data record for a boss: tier, order, name, image and width flag.
 */
using System;
using String = System.String;

public class BossData : BaseData
{
    public int tier;
    public int order;
    public string name;
    public string image;
    public bool isWide;
}
