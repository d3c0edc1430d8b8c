/*
 * Speaks text aloud through System.Speech on a background thread. Play queues text into a
 * CQueueManager whose pump thread calls PlayTextCallback, which applies volume and the current
 * rate and starts asynchronous speech. The queue, synthesizer, rate and silent flag are static, so
 * every instance shares them and each new instance replaces the queue and synthesizer.
 */
using System;
using System.Speech.Synthesis;

namespace EVVETIA.GEN.Tools
{
    [Serializable]
    public class CAudioFeedback
    {
        #region Constructors

        public CAudioFeedback()
        {
            //Init Timing queue
            TextToPlayQueue = new CQueueManager(new CQueueManager.MsgConsumerCallbackHandler(PlayTextCallback));
            TextToPlayQueue.PumpMessages(true);
            voice = new SpeechSynthesizer();
        }
        
        #endregion
        
        #region Private member Functions

        private static CQueueManager TextToPlayQueue = null;
        private static bool bSilent = false;
        private static int Rate = 2;
        private static SpeechSynthesizer voice;
        #region Playback functions 
        public void Dispose()
        {
            TextToPlayQueue.Dispose();
            voice.Dispose();
        }
        public void SetRate(int iRateVal)
        {
            Rate = iRateVal;
        }

        public void SetSilent(bool bVal)
        {
            bSilent = bVal;
        }
        public void Play(string sText)
        {
            // Silence only stops new text from being queued; text already in the queue is still
            // spoken.
            if (!bSilent)
            {
                TextToPlayQueue.EnqueueMessage(sText);
            }
        }


        private static void PlayText(string sTextToPlay)
        {
            try
            {
                lock ("TexyPlaySync")
                {
                    voice.Volume = 100;
                    // Rate is read when the text plays, so SetRate also changes text queued
                    // earlier but not yet spoken.
                    voice.Rate = Rate;
                    voice.SpeakAsync(sTextToPlay);
                }
                
            }
            catch
            {
            
            }
        }

        private static void PlayTextCallback(object TextToPlayObj)
        {
            PlayText((string)TextToPlayObj);
        }
        #endregion

        #endregion
    }
}
