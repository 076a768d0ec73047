using UnityEngine;

/// <summary>
/// Switches to a random value between minValue and maxValue after a random interval between
/// minInterval and maxInterval: the torch's flicker.
/// </summary>
[System.Serializable]
public class RandomValueSwitcher
{
	public float minValue;
	public float maxValue;
	public float minInterval;
	public float maxInterval;
	private float timeLeft;
	
	public float CurrentValue { get; private set; }
	
	public void Initialize()
	{
		CurrentValue = Random.Range(minValue, maxValue);
		timeLeft = Random.Range(minInterval, maxInterval);
	}
	
	/// <summary>
	/// Null ticks by the frame's time.
	/// </summary>
	public void Update(float? deltaTime)
	{
		timeLeft -= deltaTime ?? Time.deltaTime;
		if (timeLeft <= 0.0f)
		{
			Initialize();
		}
	}
}
