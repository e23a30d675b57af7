/*
 * Provides the shared scene setup. Awake builds per-frame observables for the Escape and Menu
 * keys, sets a 60 fps target, initializes MusicManager and Context, and finally calls OnAwake for
 * subclasses.
 */
using System;
using UniRx;
using UnityEngine;

namespace PuzzleBlock
{
	public class BaseScene : MonoBehaviour
	{
        private IObservable<long> _escapeKeyObservable;
        private IObservable<long> _menuKeyObservable;
		public  IObservable<long> EscapeKeyObservable
		{
            get { return _escapeKeyObservable; }
        }
        public  IObservable<long> MenuKeyObservable
        {
            get { return _menuKeyObservable; }
        }

		void Awake()
        {
            // Escape reaches subscribers only if no box is open or the open box's CloseCurrentBox
            // returns false, so an open box handles the key first.
            _escapeKeyObservable = Observable.EveryUpdate().Where(_ =>
              Input.GetKeyDown(KeyCode.Escape)).Where(_=>
              BaseBox.currentBaseBox == null || !BaseBox.currentBaseBox.CloseCurrentBox());

            _menuKeyObservable = Observable.EveryUpdate().Where(_ => Input.GetKeyDown(KeyCode.Menu));

            Application.targetFrameRate = 60;
    		MusicManager.Init();
    		Context.Init ();
            // Called last, so subclasses can subscribe to key observables that already exist.
            OnAwake();
    	}
		
		protected virtual void OnAwake()
        {
        }
	}
}
