/*
 * Grows managed memory in 1 MiB steps every half second for as long as its coroutine runs. The
 * list keeps every block referenced so none can be collected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MemoryFiller : MonoBehaviour
{
	private class Logger : LoggerSingleton<Logger>
	{
		public Logger()
		{
			SetLoggerName( "App.Memory" );
			SetLevel( Logging.Level.DEBUG );
		}
	}

	const int KILO_STEP = 1024;
	const float TIME_STEP_SEC = 0.5f;
	const string BUTTON_SPACE = "\n\n\n\n";

	List<byte[]> _fill = new List<byte[]>();

	int _fillMeg { get { return _fill.Count * KILO_STEP / KILO_STEP; } }
	/// <summary>
	/// Shifting by 20 turns a byte count into whole MiB; for example 104857600 &gt;&gt; 20 is 100.
	/// </summary>
	int _totalMeg { get { return HdNativeUtils.CurrentUsedMemory() >> 20; } }

	IEnumerator FillMemoryCoroutine()
	{
		while ( true )
		{
			AddMoreMemory();
			yield return new WaitForSeconds( TIME_STEP_SEC );
		}
	}	

	void AddMoreMemory()
	{
		int size = KILO_STEP * KILO_STEP;
		byte[] data = new byte[size];
		// Writes every byte, with the cast wrapping the index into a repeating 0–255 pattern.
		for ( int i = 0; i < size; i++ )
		{
			data[i] = ( byte ) i;
		}
		_fill.Add( data );
	}

}
