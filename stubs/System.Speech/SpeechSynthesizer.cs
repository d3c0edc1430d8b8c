// Stand-in for System.Speech.Synthesis.SpeechSynthesizer, which Mono does not have. A speech
// engine is a renderer and is not rebuilt here: SpeakAsync prints one line with the text, the
// rate and the volume to standard output. Only the members that CAudioFeedback calls are here.
using System;

namespace System.Speech.Synthesis
{
    public sealed class SpeechSynthesizer : IDisposable
    {
        public int Volume { get; set; }

        public int Rate { get; set; }

        public void SpeakAsync(string textToSpeak)
        {
            Console.WriteLine("SpeechSynthesizer: \"{0}\" rate {1} volume {2}", textToSpeak, Rate, Volume);
        }

        public void Dispose()
        {
        }
    }
}
