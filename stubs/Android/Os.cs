// Stands in for android.os of the Android API (Mono.Android, not served here): the platform
// version, a window token and a Handler that runs posted work when its time comes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
	public enum BuildVersionCodes
	{
		Kitkat = 19,
		Lollipop = 21,
		UpsideDownCake = 34
	}

	public static class Build
	{
		public static class VERSION
		{
			public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
		}
	}

	public interface IBinder
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}

	/// <summary>
	/// Runs posted work on the looper of the thread. There is no looper here, so work runs when
	/// Looper.RunPending is called with the elapsed time, in order of its due time.
	/// </summary>
	public class Handler : Java.Lang.Object
	{
		public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis)
		{
			Looper.Post(this, r, Looper.Now + delayMillis);
			return true;
		}

		public void RemoveCallbacks(Java.Lang.IRunnable r)
		{
			Looper.Remove(this, r);
		}
	}

	public static class Looper
	{
		private static readonly List<(Handler Handler, Java.Lang.IRunnable Work, long Due)> _queue = new();

		public static long Now { get; private set; }

		internal static void Post(Handler handler, Java.Lang.IRunnable work, long due)
		{
			_queue.Add((handler, work, due));
		}

		internal static void Remove(Handler handler, Java.Lang.IRunnable work)
		{
			_queue.RemoveAll(x => x.Handler == handler && x.Work == work);
		}

		/// <summary>Moves the clock on and runs the work that has come due.</summary>
		public static void RunPending(long elapsedMillis)
		{
			Now += elapsedMillis;
			while (true)
			{
				var next = _queue.Where(x => x.Due <= Now).OrderBy(x => x.Due).FirstOrDefault();
				if (next.Work == null)
					return;
				_queue.Remove(next);
				next.Work.Run();
			}
		}
	}
}
