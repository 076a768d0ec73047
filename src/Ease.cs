/// <summary>
/// Easing curves: the value at a time, going from start by change over the duration.
/// </summary>
public static class Ease
{
	public static float ChangeFloat(EaseType type, float time, float start, float change, float duration)
	{
		float t = time / duration;
		switch (type)
		{
		case EaseType.QuadIn:
			return start + change * t * t;
		case EaseType.QuadOut:
			return start - change * t * (t - 2.0f);
		default:
			return start + change * t;
		}
	}
}
