using UnityEngine;

/// <summary>
/// Slides a RectTransform between its starting anchored position and EndPosition over Duration
/// unscaled seconds.
/// </summary>
public class SlideAnim : MonoBehaviour
{
	public enum PlayMode
	{
		// Wont/cant play
		Stopped,
		// Plays in a forward direction
		Forward,
		// Plays in a reverse direction
		Reverse,
	}
	
	private PlayMode mode = PlayMode.Stopped;
	
	public bool ControlVisibility = false;
	
	// Where we start
	private Vector3 StartPosition;
	
	// Where we stop
	public Vector3 EndPosition;
	
	// The transition time in seconds
	public float Duration = 1;
	
	// Initial T position to use in seconds (on game start)
	public float InitTime = 0;
	
	// Current T position in seconds
	private float TrackTime = 0;

	// Cached RectTransform
	private RectTransform rXform;
	

	private void Awake()
	{
		rXform = this.transform as RectTransform;
		// The position at Awake becomes the start point, so it must be set in the scene before
		// play.
		StartPosition = rXform.anchoredPosition;
		TrackTime = InitTime;
		ApplyAtTime(InitTime);
	}
	
	public void Play(PlayMode newMode)
	{
		this.mode = newMode;
		
		if (ControlVisibility && newMode == PlayMode.Forward)
		{
			gameObject.SetActive(true);
		}
	}
	
	public void SetInstant(PlayMode newState)
	{
		switch (newState)
		{
		case PlayMode.Forward:
			TrackTime = 1.0f;
			break;
		case PlayMode.Reverse:
			TrackTime = 0.0f;
			break;
		}
		
		// Applies at once, but a Stopped mode leaves the position unchanged until a later Play.
		Update();
	}
	
	private void Update()
	{
		// Optimization: cache unscaledDeltaTime
		float deltaTime = Time.unscaledDeltaTime;

		switch (mode)
		{
		case PlayMode.Forward:
			// TrackTime is normalised 0..1, so 0.5 s of a 2 s Duration adds 0.25.
			TrackTime += deltaTime / Duration;
			break;
		case PlayMode.Reverse:
			TrackTime -= deltaTime / Duration;
			break;
		}
		
		if (PlayMode.Stopped != mode)
		{
			TrackTime = Mathf.Clamp01(TrackTime);
			ApplyAtTime(TrackTime);
			
			// Deactivate if unneeded
			if (ControlVisibility && TrackTime <= 0)
			{
				gameObject.SetActive(false);
			}
		}		
	}
	
	private void OnEnable()
	{
		ApplyAtTime(TrackTime);
	}
	
	private void ApplyAtTime(float T)
	{
		// Lerp T
		// Clamp TrackTime to between 0.0 and 1.0
		float currT = Mathf.Clamp01(T);
		
		// Apply smoothing
		float smoothT = Mathf.SmoothStep(0.0f, 1.0f, currT);
		
		// Update position
		rXform.anchoredPosition = Vector3.Lerp(StartPosition, EndPosition, smoothT);
	}	
} 
