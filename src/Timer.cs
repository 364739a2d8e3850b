/// <summary>
/// Counts elapsed time and reports expiry.
/// </summary>
[System.Serializable]
public class Timer
{
	public float CurrTime = 0f;
	public float Duration = 1f;
	public bool Enabled = true;

	public Timer(float D)
	{
		Duration = D;
	}

	public void Reset()
	{
		CurrTime = 0f;
	}

	public void ForceExpire()
	{
		CurrTime = float.MaxValue;
	}

	/// <summary>
	/// Expiry needs CurrTime strictly above Duration; with Duration 0.1 and steps of 0.016, the
	/// seventh call fires and resets CurrTime to zero.
	/// </summary>
	public bool Update(float dt, bool reset = true)
	{
		if (Enabled)
			CurrTime += dt;

		if (CurrTime > Duration)
		{
			if (reset)
				CurrTime = 0f;
			return true;
		}
		return false;
	}
}
