using System;
using System.Timers;

namespace PrinorixTimers
{
	/// <summary>
	/// One-shot timer. attach (re)starts it to call the handler once after the given time,
	/// replacing any call still pending; it may be called from inside the handler.
	/// </summary>
	public class Timeout : IDisposable
	{
		private readonly object _lock = new object();
		private Timer _timer;

		public void attach(ElapsedEventHandler handler, float seconds)
		{
			lock (_lock)
			{
				Cancel();
				Timer timer = new Timer(Math.Max(seconds * 1000.0, 1.0));
				timer.AutoReset = false;
				timer.Elapsed += delegate (object sender, ElapsedEventArgs e)
				{
					// A timer that has been replaced or cancelled since it was started does not call.
					lock (_lock)
					{
						if (_timer != timer)
						{
							return;
						}
						_timer = null;
					}
					timer.Dispose();
					handler(sender, e);
				};
				_timer = timer;
				timer.Start();
			}
		}

		public void detach()
		{
			lock (_lock)
			{
				Cancel();
			}
		}

		private void Cancel()
		{
			if (_timer != null)
			{
				_timer.Stop();
				_timer.Dispose();
				_timer = null;
			}
		}

		public void Dispose()
		{
			detach();
		}
	}
}
