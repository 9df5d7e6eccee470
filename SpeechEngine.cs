using System;
using System.Collections.Generic;
using System.Speech.Synthesis;

/// <summary>
/// Speech output. The program's engine (AppSettings.Speech) holds the line waiting to be spoken;
/// PollWorker's own engine speaks it through the synthesizer.
/// </summary>
public sealed class SpeechEngine
{
	public bool ExitRequested;
	public bool StopRequested;
	public string PendingText = string.Empty;
	public int Rate = 100;
	public List<string> VoiceList = new List<string>();

	private string voice = string.Empty;
	private SpeechSynthesizer synthesizer;

	/// <summary>
	/// The name of the selected voice.
	/// </summary>
	public string GetVoice()
	{
		return voice;
	}

	public void SelectVoice(string name)
	{
		voice = name;
		if (synthesizer != null)
		{
			synthesizer.SelectVoice(name);
		}
	}

	/// <summary>
	/// Cuts what is being spoken.
	/// </summary>
	public void StopSpeaking()
	{
		if (synthesizer != null)
		{
			synthesizer.SpeakAsyncCancelAll();
		}
	}

	/// <summary>
	/// Speaks text at rate percent of the normal speed; async returns at once.
	/// </summary>
	public void Speak(string text, int rate, bool async)
	{
		if (synthesizer == null)
		{
			synthesizer = new SpeechSynthesizer();
			if (voice != string.Empty)
			{
				synthesizer.SelectVoice(voice);
			}
		}
		synthesizer.Rate = Math.Max(-10, Math.Min(10, (rate - 100) / 10));
		if (async)
		{
			synthesizer.SpeakAsync(text);
		}
		else
		{
			synthesizer.Speak(text);
		}
	}

	/// <summary>
	/// Drops the waiting line and asks the worker to cut the current one.
	/// </summary>
	public void RequestStop()
	{
		lock (AppSettings.SpeechLock)
		{
			PendingText = string.Empty;
			StopRequested = true;
		}
	}

	/// <summary>
	/// Puts the cards' text up to be spoken, in place of a line not yet taken; the text.
	/// </summary>
	public string Say(List<Card> cards)
	{
		string text = CardFormatter.ToText(cards);
		lock (AppSettings.SpeechLock)
		{
			PendingText = text;
		}
		return text;
	}
}
