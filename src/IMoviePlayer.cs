/*
 * Contract for starting, updating, rendering and finishing a movie, with IsComplete to poll for
 * the end.
 */
using UnityEngine;

public interface IMoviePlayer
{
	void StartMovie( string filename, bool canSkip );
	void UpdateMovie();
	void RenderMovie();
	void FinishMovie();
	
	bool IsComplete();
}
