/*
 * Holds an empty Start and a nested enumerable whose two-argument Add allows
 * collection-initializer syntax.
 */
using UnityEngine;
using System.Collections;

public class Test : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{

	}
 
 	private class C : IEnumerable
 	{
 		public void Add(int a, int b)
 		{
 		}
 
		public IEnumerator GetEnumerator ()
		{
			yield break;
		}
 	}
}
