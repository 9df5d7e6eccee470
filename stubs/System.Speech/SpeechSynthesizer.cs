// Stand-in for the speech device (System.Speech.Synthesis.SpeechSynthesizer): nothing is heard;
// each line it is asked to speak is written to speech.log beside the exe, with the voice and rate.
using System;
using System.IO;

namespace System.Speech.Synthesis
{
	public sealed class SpeechSynthesizer : IDisposable
	{
		private string voice = string.Empty;

		public int Rate { get; set; }

		public void SelectVoice(string name)
		{
			voice = name;
			Write("voice " + name);
		}

		public void Speak(string text)
		{
			Write("speak [" + voice + "," + Rate + "] " + text);
		}

		public void SpeakAsync(string text)
		{
			Speak(text);
		}

		public void SpeakAsyncCancelAll()
		{
			Write("cancel");
		}

		public void Dispose()
		{
		}

		private static void Write(string line)
		{
			lock (typeof(SpeechSynthesizer))
			{
				File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "speech.log"), line + Environment.NewLine);
			}
		}
	}
}
