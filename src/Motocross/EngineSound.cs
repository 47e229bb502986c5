/*
 * Mixes engine audio from rpm and throttle. Below sampleRPM only the low-rpm source plays. Above
 * it, each harmonic source gets a volume blended between the acceleration and deceleration curve
 * data, and a pitch proportional to rpm times the harmonic number.
 */
using UnityEngine;

namespace Motocross
{
  public class EngineSound : MonoBehaviour
  {
    public AudioSource lowRPM;
    public AudioSource[] harmonicAudioSources;
    public float sampleRPM = 2200;
    [System.Serializable]
    public class EngineData
    {
      public AnimationCurve[] harmonics = new AnimationCurve[1];

      /// <summary>
      /// Returns 115 minus the curve value at this rpm. An index outside the curve array returns
      /// -144, which DecibelToLinear turns into about 6e-8, so it is effectively silent.
      /// </summary>
      public float GetDB(int harmonicId, float rpm)
      {
        if (harmonicId >= 0 && (harmonicId < harmonics.Length))
        {
          float factor = harmonics[harmonicId].Evaluate(rpm);
          return 115 - factor;
        }
        return -144;
      }
      public float GetVolume(int harmonicId, float rpm)
      {
        return DecibelToLinear(GetDB(harmonicId, rpm));
      }
    }
    public EngineData dec = new EngineData(); // Deceleration
    public EngineData acc = new EngineData(); // Acceleration

    public void UpdateSound(float inCurrentRpm, float inAcc)
    {
      if (inCurrentRpm < sampleRPM)
      {
        for (int i = 0; i < harmonicAudioSources.Length; i++)
        {
          harmonicAudioSources[i].volume = 0;
        }
        // Below 1 rpm the low source is muted; otherwise it plays at full volume.
        lowRPM.volume = inCurrentRpm < 1 ? 0.0f : 1.0f;
      }
      else
      {
        for (int i = 0; i < harmonicAudioSources.Length; i++)
        {
          // inAcc weights the two curve sets. For example, at 0.25 the volume is 0.25 times the
          // acceleration volume plus 0.75 times the deceleration volume.
          harmonicAudioSources[i].volume = (inAcc * acc.GetVolume(i, inCurrentRpm)) + ((1.0f - inAcc) * dec.GetVolume(i, inCurrentRpm));
          // Example: at 4800 rpm the first harmonic (i = 0) gets pitch 0.1 and the second gets
          // 0.2.
          harmonicAudioSources[i].pitch = (inCurrentRpm * (i + 1)) / 48000.0f;
        }
        lowRPM.volume = 0;
      }
    }

    /// <summary>
    /// see: https://answers.unity.com/questions/421875/convert-linear-volume-to-decibels.html
    /// <para/>
    /// Converts decibels to linear volume.
    /// <para/>
    /// </summary>
    private static float DecibelToLinear(float dB)
    {
      // For example, 0 dB gives 1, -20 dB gives 0.1 and +20 dB gives 10.
      return Mathf.Pow(10.0f, dB / 20.0f);
    }
  }
}
