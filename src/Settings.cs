/*
 * Keeps player options in a SavedData object that StorageManager serializes as XML, and exposes
 * them as properties. The constructor loads any saved file, writes the data straight back, hooks
 * UpdateVolume into the change event and pushes the volumes to SoundManager. Most setters update
 * the data and raise the change event, but nothing reaches disk until Save is called. Several
 * options are fixed constants or are derived from AlternativeControls rather than read from their
 * stored fields.
 */
using Zenmetor;
using Zenmetor.SoundManager;
using System;
using System.IO;
using System.Xml.Serialization;

public class Settings
{
    /// <summary>
    /// This is the serialized form of the options. The field initializers act as defaults for a new
    /// install and for any element missing from the file.
    /// </summary>
    public class SavedData
    {
        public bool MiniZombieControls;
        public bool InvertYAxis;
        public bool TapToCover;
        public bool HoldToCover;
        public bool AutoFire;
        public bool AutoRotate;
        public bool SwipeToChangeCover;
        public bool AutoChangeCovers;
        public bool AutoSnap;
        public bool TwoZonesControls;
        public string MainLocale;
        public float Sensitivity = 1f;
        public float SoundVolume = 1f;
        public float MusicVolume = 0.5f;
        public bool Notifications = true;
        public float FireStateFov = 30f;
        public bool LimitedActivePauseTime = true;
        /// <summary>
        /// XmlIgnore keeps this field out of the file, so after every load it is back to true.
        /// </summary>
        [XmlIgnore]
        public bool AlternativeControls = true;
    }

    public bool InvulnerablePlayer;
    public int ZombieSkinQuality;
    public bool SwipeBlocksInput;
    public bool ZombieAnimations = true;
    public bool ZombieRender = true;
    public bool ZombieUpdate = true;
    private SavedData _data = new SavedData();
    public float DragFilterDamping = 0.32f;
    public float DragFilterStart = 0.25f;
    /// <summary>
    /// Starts as a no-op delegate so setters can invoke it without a null check even when nobody
    /// has subscribed.
    /// </summary>
    private Action _settingsChanged = () => { };

    public event Action onSettingsChanged
    {
        add
        {
            _settingsChanged += value;
        }
        remove
        {
            _settingsChanged -= value;
        }
    }

    public float Sensitivity
    {
        get
        {
            return _data.Sensitivity;
        }
        set
        {
            // Unlike the other setters, this one raises no change event.
            _data.Sensitivity = value;
        }
    }

    public float SoundVolume
    {
        get
        {
            return _data.SoundVolume;
        }
        set
        {
            _data.SoundVolume = value;
            _settingsChanged();
        }
    }

    public float MusicVolume
    {
        get
        {
            return _data.MusicVolume;
        }
        set
        {
            _data.MusicVolume = value;
            _settingsChanged();
        }
    }

    public bool Notifications
    {
        get
        {
            return _data.Notifications;
        }
        set
        {
            // The notification manager is switched before the value is stored and listeners run.
            ANotificationManager.SetEnabled(value);
            _data.Notifications = value;
            _settingsChanged();
        }
    }

    public float FireStateFov
    {
        get
        {
            return _data.FireStateFov;
        }
        set
        {
            _data.FireStateFov = value;
            _settingsChanged();
        }
    }

    public bool InvertYAxis
    {
        get
        {
            return _data.InvertYAxis;
        }
        set
        {
            _data.InvertYAxis = value;
            _settingsChanged();
        }
    }

    public bool TapToCover
    {
        get
        {
            return false;
        }
    }

    public bool HoldToCover
    {
        get
        {
            return true;
        }
    }

    public bool AutoFire
    {
        get
        {
            return false;
        }
    }

    public bool AutoRotate
    {
        get
        {
            // HoldToCover is always true, so this simply returns the stored value.
            return _data.AutoRotate && HoldToCover;
        }
        set
        {
            _data.AutoRotate = value;
            _settingsChanged();
        }
    }

    public bool SwipeToChangeCover
    {
        get
        {
            return false;
        }
    }

    public bool AutoChangeCovers
    {
        get
        {
            return _data.AutoChangeCovers;
        }
        set
        {
            _data.AutoChangeCovers = value;
            _settingsChanged();
        }
    }

    public bool HoldToUseActivePause
    {
        get
        {
            return false;
        }
    }

    public bool LimitedActivePauseTime
    {
        get
        {
            return true;
        }
    }

    public bool AlternativeControls
    {
        get
        {
            return _data.AlternativeControls;
        }
        set
        {
            _data.AlternativeControls = value;
            _settingsChanged();
        }
    }

    /// <summary>
    /// AutoSnap and TwoZonesControls are always opposites, and both follow AlternativeControls.
    /// </summary>
    public bool AutoSnap
    {
        get
        {
            return !AlternativeControls;
        }
    }

    public bool TwoZonesControls
    {
        get
        {
            return AlternativeControls;
        }
    }

    public string MainLocale
    {
        get
        {
            // The locale is filled lazily from the localization manager on first read. Because the
            // value is stored in _data, it persists on the next Save.
            if (string.IsNullOrEmpty(_data.MainLocale))
            {
                _data.MainLocale = Singleton<HdLocalizationManager>.Instance.GetLanguage();
            }
            return _data.MainLocale;
        }
    }

    public Settings()
    {
        // Load must come first so that Save writes the loaded values back rather than defaults. On
        // a first run with no file, Save writes the defaults.
        Load();
        Save();
        // UpdateVolume is subscribed after Load and Save, then invoked once to push the loaded
        // volumes.
        _settingsChanged = (Action)Delegate.Combine(_settingsChanged, new Action(UpdateVolume));
        UpdateVolume();
    }

    public float GetCameraSensitivity()
    {
        float num = _data.Sensitivity;
        // Maps the slider to a multiplier that equals 1 at a setting of 1. Above 1 it grows by 4
        // per unit (2 gives 5); below 1 it shrinks reciprocally (0.5 gives 1/3, 0 gives 0.2).
        return (!(num > 1f)) ? (1f / (1f + (1f - num) * 4f)) : (1f + (num - 1f) * 4f);
    }

    private void Load()
    {
        try
        {
            string text = Path.Combine(StorageManager.PersistentDataPath, Const.SettingsFileName);
            if (File.Exists(text))
            {
                // Exceptions from reading or parsing are logged as warnings and leave the defaults
                // in place. A missing file is not treated as an error.
                _data = StorageManager.ReadXmlFromLocation<SavedData>(text);
            }
        }
        catch (Exception ex)
        {
            HdDebug.Warning("StorageManager Exception:" + ex);
        }
    }

    public void Save()
    {
        StorageManager.WriteXml(Const.SettingsFileName, _data);
    }

    private void UpdateVolume()
    {
        // Skipped when no SoundManager exists yet. In that case the constructor call does nothing,
        // and volumes are applied on the next change event.
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.VolumeSounds = SoundVolume;
            SoundManager.Instance.VolumeMusic = MusicVolume;
        }
    }
}
