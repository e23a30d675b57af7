namespace PuzzleBlock
{
    /// <summary>
    /// The home screen's settings: the same switches as the volume box.
    /// </summary>
    public class SettingBox : VolumeBox
    {
        public new static SettingBox Setup()
        {
            return Setup<SettingBox>("Boxes/SettingBox");
        }
    }
}
