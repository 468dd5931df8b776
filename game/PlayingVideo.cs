using UnityEngine;

public static class PlayingVideo {
	private const string splash = "valratro_splash.m4v";
	private const string intro_Jiringland = "Jiringland_trailer.mp4";
	private const string intro_KingOfWealth = "kingofwealth_trailer.mp4";

	/// <summary>
	/// Maps the video type to its bundled file name (an unlisted type leaves the name empty) and
	/// plays that file full screen with the given scaling mode.
	/// </summary>
	public static void PlayVideo(VideoType type, FullScreenMovieScalingMode aspectType = FullScreenMovieScalingMode.AspectFit) {
		string videoName = string.Empty;
		switch (type) {
		case VideoType.Intro_Jiringland:
			videoName = intro_Jiringland;
			break;
		case VideoType.Intro_KingOfWealth:
			videoName = intro_KingOfWealth;
			break;
		case VideoType.Splash:
			videoName = splash;
			break;
		}
		Handheld.PlayFullScreenMovie(videoName, Color.black, FullScreenMovieControlMode.Hidden, aspectType);
	}
}
