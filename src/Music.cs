/*
 * Loops one clip without a gap using two AudioSources: near the end of the playing source's clip,
 * the other source starts from zero. Configure either fades in from silence over fade seconds, or
 * stops both sources and saves the playback time in the static _start so the next start resumes
 * there. Awake fetches the settings before Start assigns the clip and calls Configure(false).
 */
using UnityEngine;

//------------------------------------------------------------------------------------------------------------------
public class Music : MonoBehaviour
{
  public AudioSource[] sources;
  public AudioClip clip;
  public float blend;
  public float volume;
  public float fade;

  private Settings _settings;
  private float _fade;
  private int _previous;
  private int _current;
  private bool _active;
  private static float _start;

  //========================================================================
  public void Configure(bool stop)
  {
    if (stop || !_settings.SoundMusic)
    {
      // Saving the time before Stop lets the next Configure(false) resume from here; a stopped
      // source has nothing to save.
      if (_active)
        _start = sources[_current].time;

      _active = false;
      sources[_current].Stop();
      sources[_previous].Stop();
    }
    else
    {
      _active = true;
      _fade = 0;
      SetVolumeScale(0);
      sources[_current].time = _start;
      sources[_current].Play();
    }
  }

  //========================================================================
  public void SetVolumeScale(float scale)
  {
    // The result stays within 0 and volume: with volume 0.8, scale 0.5 gives 0.4, and any scale
    // above 1 gives 0.8.
    float volume = Mathf.Clamp(scale * this.volume, 0, this.volume);
    for (int i = 0; i < sources.Length; i++)
      sources[i].volume = volume;
  }

  //========================================================================
  void Update()
  {
    if (!_active)
      return;

    if (_fade < fade)
    {
      _fade += Time.deltaTime;
      if (_fade > fade)
        _fade = fade;

      // The fade is a linear ramp from 0 to full volume over fade seconds.
      SetVolumeScale(_fade / fade);
    }

    //blending music loops
    //when the clip is within the blend time of its end start the other source
    if (sources[_current].time >= clip.length - blend) 
    {
      _previous = _current;
      // Toggles between sources 0 and 1, so only the first two sources take part in the loop.
      _current = (_current + 1) % 2;
      sources[_current].time = 0;
      sources[_current].Play();
    }
  }

  //========================================================================
  void Start()
  {
    //set audiosources and volume
    for (int i = 0; i < sources.Length; i++)
    {
      sources[i].clip = clip;
      sources[i].volume = volume;
    }

    _fade = 0;
    _current = _previous = 0;

    Configure(false);
  }

  //========================================================================
  void Awake()
  {
    _settings = Settings.Instance;
  }
}
