/*
 * A dialog whose two toggles drive MusicManager's music and effect volume properties: Awake binds
 * each toggle to one property, and AddAction passes the close callback to BaseBox.
 */
using System;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;

namespace PuzzleBlock
{
    /// <summary>
    /// Music and sound switches: on is full volume, off is silent.
    /// </summary>
    public class VolumeBox : BaseBox
    {
        [Required] [SerializeField] private CustomToggle musicToggle;
        [Required] [SerializeField] private CustomToggle soundToggle;

        protected override void Awake()
        {
            base.Awake();
            BindVolume(musicToggle, MusicManager.CurrentMusicVolume);
            BindVolume(soundToggle, MusicManager.CurrentEffectVolume);
        }

        public static VolumeBox Setup()
        {
            return Setup<VolumeBox>("Boxes/VolumeBox");
        }

        public VolumeBox AddAction(Action onClose)
        {
            SetCloseAction(onClose);
            return this;
        }

        private void BindVolume(CustomToggle toggle, FloatReactiveProperty volume)
        {
            // Any volume above zero shows as on, so a volume of 0.4 shows the toggle on.
            toggle.IsOn.Value = volume.Value > 0;
            // Skip(1) drops the value the toggle replays on subscribe, so opening the box does not
            // turn a volume of 0.4 into 1; only a real switch writes 1 or 0.
            toggle.IsOn.Skip(1).Subscribe(isOn => volume.Value = isOn ? 1 : 0).AddTo(this);
        }
    }
}
