namespace RALROVO.Schedulers.WeeklyScheduler
{
	/// <summary>
	/// A point on the scheduler grid in pixels (written from its callers: the mouse position
	/// and Sec2Position; compared by value with Equals).
	/// </summary>
	public struct RALROVOPointF
	{
		public float X;
		public float Y;

		public RALROVOPointF(float x, float y)
		{
			X = x;
			Y = y;
		}
	}
}
