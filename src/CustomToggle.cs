/*
 * Flips IsOn on each click, and while enabled mirrors the value into the animator's "IsOn" bool
 * parameter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace PuzzleBlock
{
    public class CustomToggle : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        public BoolReactiveProperty IsOn = new BoolReactiveProperty();

        IDisposable _toggleSubcribe;

        private const string IS_ON = "IsOn";
        void OnEnable()
        {
            // A ReactiveProperty emits its current value on subscribe, so the animator is back in
            // sync every time the object is enabled.
            _toggleSubcribe = IsOn.Subscribe((bool isOn) =>
            {
                animator.SetBool(IS_ON, isOn);
            });
        }

        void OnDisable()
        {
            // Disposing on disable stops animator updates while the object is inactive; OnEnable
            // subscribes again.
            _toggleSubcribe.Dispose();
        }

        public void OnClickToggle()
        {
            IsOn.Value = !IsOn.Value;
        }
    }
}
