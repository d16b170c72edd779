using UnityEngine;

/// <summary>
/// One TimerManager entry. It calls back every durationTime seconds of the time it is given.
/// disposableDurationTime, when above 0, replaces durationTime for the next call only.
/// repeatTimes counts the calls left; -1 repeats until removed.
/// </summary>
public class Timer {

	public delegate void TimerDelegete(object paramsObj);

	public float elapsedTime;
	public float durationTime;
	public float disposableDurationTime;
	public int repeatTimes;

	private TimerDelegete callback;
	private object paramsObj;
	private bool removed = false;

	/// <summary>
	/// Without needDelay the first call comes at the first update instead of after a full
	/// duration.
	/// </summary>
	public Timer(float duration, TimerDelegete cb, int times, bool needDelay, object paramsObj)
	{
		durationTime = duration;
		disposableDurationTime = 0.0f;
		repeatTimes = times;
		callback = cb;
		this.paramsObj = paramsObj;
		elapsedTime = needDelay ? 0.0f : duration;
	}

	public void forceRemove()
	{
		removed = true;
	}

	/// <summary>
	/// Returns true once the timer is finished and should be removed.
	/// </summary>
	public bool update(float deltaTime)
	{
		if ( removed )
			return true;

		elapsedTime += deltaTime;

		float duration = disposableDurationTime > 0.0f ? disposableDurationTime : durationTime;
		if ( elapsedTime < duration )
			return false;

		elapsedTime = 0.0f;
		disposableDurationTime = 0.0f;

		if ( callback != null )
			callback(paramsObj);

		if ( repeatTimes > 0 ) {
			repeatTimes--;
			if ( repeatTimes == 0 )
				return true;
		}

		// The callback may have removed this timer.
		return removed;
	}
}
