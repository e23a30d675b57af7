namespace PuzzleBlock
{
    public enum PanelEnum
    {
        Home,
        LoadReplay
    }

    /// <summary>
    /// Asks the home screen to show a panel.
    /// </summary>
    public class HomeMessage
    {
        public PanelEnum panel;
    }
}
