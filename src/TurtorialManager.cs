/*
 * Drives the tutorial canvas. It holds its UI references and the per-step board and piece data. It
 * types messages with a tween and shows or hides an animated hand, whose "Next" bool selects the
 * second animation once PlaySecondAnim has been called.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    public class TurtorialManager : MonoBehaviour
    {
        [Required] [SerializeField] [BoxGroup("UI")] private Canvas mainCanvas;
        [Required] [SerializeField] [BoxGroup("UI")] private Text messageText;
        [Required] [SerializeField] [BoxGroup("UI")] private Animator handAnimator;

        [Required] [BoxGroup("Turtorial")] public TurtorialStep[] turtorialSteps;

        bool _isSecondState;

        void OnEnable()
        {
            // The canvas is created at runtime, so its camera is set to the current main camera
            // each time it is enabled.
            mainCanvas.worldCamera = Camera.main;
        }

        public void ShowMessage(string message)
        {
            // The text is blanked first, so a null or empty message leaves it empty; otherwise the
            // message is typed out over 0.5 s.
            messageText.text = string.Empty;
            if (!string.IsNullOrEmpty(message))
                messageText.DOText(message, 0.5f);
        }

        public void SetActiveHand(bool isActive)
        {
            handAnimator.gameObject.SetActive(isActive);
            // Re-applies the stored flag each time the hand is shown, so after PlaySecondAnim it
            // keeps the second animation.
            handAnimator.SetBool("Next", _isSecondState);
        }

        public void PlaySecondAnim()
        {
            // Nothing resets this flag, so the hand stays on the second animation for the rest of
            // the tutorial.
            _isSecondState = true;
            handAnimator.SetBool("Next", _isSecondState);
        }
    }

    /// <summary>
    /// One tutorial step: the starting board layout and the pieces offered. Steps are read by
    /// index.
    /// </summary>
    [System.Serializable]
    public class TurtorialStep
    {
        public TableSerializedState tableSerializedState;

        public PieceData[] pieceDatas;
    }
}
