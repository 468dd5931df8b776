using System;

/// <summary>
/// A casino mini game; onFinish gets the score, onCancel runs when the player leaves it.
/// </summary>
public interface IMiniGame
{
	void Play(Action<int> onFinish, Action onCancel);
}
