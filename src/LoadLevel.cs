/*
 * On Awake, loads the scene whose name equals the chosen enum member, such as "Home"; None loads
 * nothing.
 */
using UnityEngine;

public class LoadLevel : MonoBehaviour
{
	public enum Levels { None, Home, Start } 
	public Levels level = Levels.None;

	void Awake()
	{
		if ( level != Levels.None )
		{
			Application.LoadLevel( level.ToString() );
		}
	}
}
