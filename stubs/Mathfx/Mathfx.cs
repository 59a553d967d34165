// Stand-in for the Unify community's Mathfx: interpolation from start to end with ease curves, written from its callers.
using UnityEngine;

public static class Mathfx
{
	// Eases in and out; value is clamped to 0..1, as some callers run past 1 (the fog's distance is never reset).
	public static float Hermite(float start, float end, float value)
	{
		value = Mathf.Clamp01(value);
		return Mathf.Lerp(start, end, value * value * (3f - 2f * value));
	}

	// Eases out: fast at the start, slow at the end. Not clamped: the achievement toast passes 2 down to 1, the sine's
	// second quarter; Mathf.Lerp keeps the result between start and end.
	public static float Sinerp(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
	}

	// Eases in: slow at the start, fast at the end.
	public static float Coserp(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, 1f - Mathf.Cos(value * Mathf.PI * 0.5f));
	}

	public static float Lerp(float start, float end, float value)
	{
		return Mathf.Lerp(start, end, value);
	}

	public static Vector3 Vector3Hermite(Vector3 start, Vector3 end, float value)
	{
		return new Vector3(Hermite(start.x, end.x, value), Hermite(start.y, end.y, value), Hermite(start.z, end.z, value));
	}

	public static Vector3 Vector3Sinerp(Vector3 start, Vector3 end, float value)
	{
		return new Vector3(Sinerp(start.x, end.x, value), Sinerp(start.y, end.y, value), Sinerp(start.z, end.z, value));
	}
}
