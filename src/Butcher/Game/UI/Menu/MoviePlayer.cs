/*
 * Plays the assigned movies in a loop. Awake starts the first movie, and Update moves to the next
 * one whenever the current one stops playing. OnDisable stops the current movie and OnEnable
 * resumes it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Butcher.Game.UI.Menu
{
	public class MoviePlayer : MonoBehaviour
	{
		[SerializeField]
		private MovieTexture[] movies;
		[SerializeField]
		private RawImage image;

		private MovieTexture currentMovie;
		private int current = -1;

		void Awake()
		{
			NextMovie();
		}
		void Update()
		{
			if(!currentMovie.isPlaying) {
				NextMovie();
			}
		}
		void OnDisable()
		{
			currentMovie.Stop();
			Debug.Log( "Movie stopped." );
		}
		void OnEnable()
		{
			currentMovie.Play();
			Debug.Log( "Movie started." );
		}

		void NextMovie()
		{
			current++;
			// After the last movie, the index wraps back to 0.
			if(current == movies.Length) {
				current = 0;
			}

			if(current < movies.Length)
			{
				if(currentMovie != null) {
					// The previous movie is stopped before the new one takes over the RawImage.
					currentMovie.Stop();
				}
				image.texture = currentMovie = movies[current];
				currentMovie.Play();
			}
		}
	}
}
