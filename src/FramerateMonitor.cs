/*
 * Triggers the user-reporting monitor once the frame rate has stayed below MinimumFramerate (15 by
 * default) for longer than MaximumDurationInSeconds (10 by default).
 */
using UnityEngine;

public class FramerateMonitor : UserReportingMonitor
{
	private float duration;
	public float MaximumDurationInSeconds;
	public float MinimumFramerate;

	public FramerateMonitor()
	{
		this.MaximumDurationInSeconds = 10f;
		this.MinimumFramerate = 15f;
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		// Any frame at or above the limit resets the count; a 0.1 s frame (10 fps) adds 0.1.
		if (((float) 1f) / deltaTime < this.MinimumFramerate)
		{
			this.duration += deltaTime;
		}
		else
		{
			this.duration = 0f;
		}
		if (this.duration > this.MaximumDurationInSeconds)
		{
			this.duration = 0f;
			this.Trigger();
		}
	}
}
