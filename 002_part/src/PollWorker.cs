using System.Threading;

public sealed class PollWorker
{
	public bool Running;
	private SpeechEngine source;
	private SpeechEngine engine;
	public PollWorker(SpeechEngine sourceEngine)
	{
		this.engine = new SpeechEngine();
		this.source = sourceEngine;
	}
	/// <summary>
	/// Checks the source every 50 ms until its ve flag ends the loop.
	/// </summary>
	public void Poll()
	{
		string lastText = string.Empty;
		string currentText = string.Empty;
		string message = string.Empty;
		int rate = 100;
		while (true)
		{
			Thread.Sleep(50);
			object firstLock = AppSettings.bwr;
			lock (firstLock)
			{
				if (this.source.ve)
				{
					break;
				}
				if (this.source.vd)
				{
					this.source.vd = false;
					this.engine.cds();
					continue;
				}
				currentText = this.source.cdo();
				if (lastText != currentText && currentText != null && this.source.un.Count > 0)
				{
					this.engine.un.Clear();
					this.engine.un = this.source.un;
					lastText = this.source.cdo();
					this.engine.cdf(this.source.cdo());
					continue;
				}
				if (this.source.vc == string.Empty || this.source.vc == null)
				{
					continue;
				}
				message = this.source.vc;
				rate = this.source.vf;
				// Clearing vc under the lock consumes each message once.
				this.source.vc = string.Empty;
			}
			Thread.Sleep(50);
			object secondLock = AppSettings.bws;
			// Speaking runs outside the first lock, so the source is not held while vi runs.
			lock (secondLock)
			{
				this.engine.vi(message, rate, false);
			}
		}
	}
}
