/*
 * Drives the torch light and the camera in each LateUpdate, and registers the torch with
 * GameManager. Light intensity is the torch strength times a flickering random value, and the
 * range is that strength eased and scaled by the light's starting range.
 */
using UnityEngine;

public class ItemTorch : MonoBehaviourBase
{
	public new Light light;
	public RandomValueSwitcher valueSwitcher;
	public float lightZ = -1.5f;
	public float cameraFollowSpeed = 2.0f;
	public EaseType lightRangeEase;
	private float baseRange;
	
	void Awake()
	{
		valueSwitcher.Initialize();
		baseRange = light.range;
	}
	
	void LateUpdate()
	{
		SingletonMonoBehaviour<GameManager>.Instance.Torch = this;
		valueSwitcher.Update(null);
		light.intensity = SingletonMonoBehaviour<GameManager>.Instance.CurrentTorchStrength * valueSwitcher.CurrentValue;
		light.range = Ease.ChangeFloat(lightRangeEase, SingletonMonoBehaviour<GameManager>.Instance.CurrentTorchStrength, 0.0f, 1.0f, 1.0f) * baseRange;
		UnityHelper.SetPosition(light.transform, null, null, lightZ);
		Transform cameraTransform = Camera.main.transform;
		float distance = Vector2.Distance(cameraTransform.position, transform.position);
		// The step grows with distance, so the camera slows as it nears the torch: distance 4,
		// speed 2 and a 0.02 s frame move it 0.16.
		cameraTransform.position = Vector3.MoveTowards(Camera.main.transform.position, new Vector3(this.transform.position.x, this.transform.position.y, Camera.main.transform.position.z), Time.deltaTime * cameraFollowSpeed * distance);
	}
	
	public bool IsInsideRange(Vector2 position)
	{
		return Vector2.Distance(position, transform.position) <= light.range;
	}
}
