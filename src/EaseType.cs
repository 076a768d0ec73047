/// <summary>
/// Curve that Ease.ChangeFloat applies; Linear, like any value other than QuadIn or QuadOut, falls
/// to its straight-line default.
/// </summary>
public enum EaseType
{
	Linear,
	QuadIn,
	QuadOut
}
