using UnityEngine;

/// <summary>
/// Counts down from a duration, frame by frame.
/// </summary>
public class Countdown
{
	private float duration;
	
	public Countdown(float duration)
	{
		this.duration = duration;
		TimeLeft = duration;
	}
	
	public float TimeLeft { get; set; }
	
	public void Reset()
	{
		TimeLeft = duration;
	}
	
	/// <summary>
	/// Ticks by the frame's time; true on the frame it runs out, leaving TimeLeft at zero. Called
	/// again once run out, it starts over.
	/// </summary>
	public bool Update()
	{
		if (TimeLeft <= 0.0f)
		{
			Reset();
		}
		TimeLeft -= Time.deltaTime;
		if (TimeLeft > 0.0f)
		{
			return false;
		}
		TimeLeft = 0.0f;
		return true;
	}
}
