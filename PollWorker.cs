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
	/// Checks the source every 50 ms until its ExitRequested flag ends the loop.
	/// </summary>
	public void Poll()
	{
		string lastVoice = string.Empty;
		string currentVoice = string.Empty;
		string message = string.Empty;
		int rate = 100;
		while (true)
		{
			Thread.Sleep(50);
			lock (AppSettings.SpeechLock)
			{
				if (this.source.ExitRequested)
				{
					break;
				}
				if (this.source.StopRequested)
				{
					this.source.StopRequested = false;
					this.engine.StopSpeaking();
					continue;
				}
				currentVoice = this.source.GetVoice();
				if (lastVoice != currentVoice && currentVoice != null && this.source.VoiceList.Count > 0)
				{
					this.engine.VoiceList.Clear();
					this.engine.VoiceList = this.source.VoiceList;
					lastVoice = this.source.GetVoice();
					this.engine.SelectVoice(this.source.GetVoice());
					continue;
				}
				if (this.source.PendingText == string.Empty || this.source.PendingText == null)
				{
					continue;
				}
				message = this.source.PendingText;
				rate = this.source.Rate;
				// Clearing PendingText under the lock consumes each message once.
				this.source.PendingText = string.Empty;
			}
			Thread.Sleep(50);
			// Speaking runs outside SpeechLock, so the source is not held while Speak runs.
			lock (AppSettings.SpeakingLock)
			{
				this.engine.Speak(message, rate, false);
			}
		}
	}
}
