/*
 * Player cover subtype that reports cyan as its color and exposes the mIsProtectNPCCover flag.
 */
using UnityEngine;

//--------------------------------

public class AllyCover : PlayerCover
{
  public bool mIsProtectNPCCover = false;

  //-Private------------------------

  protected override Color GetColor()
  {
    return Color.cyan;
  }
}
