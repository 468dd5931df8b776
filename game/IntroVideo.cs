/*
 * Plays a bundled intro movie full screen on handheld devices, with a black background, hidden
 * controls and aspect-fit scaling.
 */
using UnityEngine;

public class IntroVideo
{
	private string path = "intro-22.mp4";

	public void PlayVideo()
	{
		PlayStreamingVideo(path);
	}

	private void PlayStreamingVideo(string moviePath)
	{
		Debug.Log("Play movie");
		Handheld.PlayFullScreenMovie(moviePath, Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);
	}
}
