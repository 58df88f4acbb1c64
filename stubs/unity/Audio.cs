// Stands in for the Unity engine's audio: clips and sources keep what is played and sound nothing.
namespace UnityEngine
{
  public partial class AudioClip : Object
  {
    public int samples { get; private set; }
    public int channels { get; private set; }
    public int frequency { get; private set; }
    public float length => frequency > 0 ? (float)samples / frequency : 0f;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
      new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
  }

  public partial class AudioSource : Behaviour
  {
    public AudioClip clip;
    public float volume = 1f;
    public bool loop;
    public float time;

    public bool isPlaying { get; private set; }

    // The clip last handed to PlayOneShot, and how many one-shots were played.
    public AudioClip LastOneShot { get; private set; }
    public int OneShots { get; private set; }

    public void Play() => isPlaying = clip != null;

    public void Stop()
    {
      isPlaying = false;
      time = 0f;
    }

    public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
    {
      LastOneShot = clip;
      OneShots++;
    }

    internal void Advance(float dt)
    {
      if (!isPlaying)
        return;
      time += dt;
      if (time < clip.length)
        return;
      if (loop && clip.length > 0)
        time %= clip.length;
      else
        Stop();
    }
  }
}
