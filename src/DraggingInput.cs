/*
 * Turns mouse or touch presses into drag events for 2D colliders tagged "Draggable" that carry an
 * IDragItem, using per-frame UniRx streams. A press raycasts at the cursor's world position and
 * begins a drag. A release, or CanDrag switching to false, ends it. Between those, a repeating
 * stream feeds the cursor's world position to the item every frame. The static CanDrag switch and
 * the static begin/end observables are how other game states pause input and follow drags; the
 * observables stay null until an instance has run Awake.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PuzzleBlock
{
    public class DraggingInput : MonoBehaviour
    {
        /// <summary>
        /// Holds the item hit by the last qualifying press; it is not cleared when the drag ends.
        /// </summary>
        IDragItem gameObjectToDrag;
        Vector3 offset;
        bool draggingMode = false;
        /// <summary>
        /// Static and shared by every instance, so game states toggle input through it without a
        /// reference to this component.
        /// </summary>
        public static readonly BoolReactiveProperty CanDrag = new BoolReactiveProperty(true);
        List<RaycastResult> results;
        IObservable<Vector3> _mouseDownStream;
        IObservable<Vector3> _mouseUpStream;

        Subject<Unit> beginDragSubject;
        Subject<Unit> endDragSubject;

        public static IObservable<Unit> beginDragObservable { get; private set; }
        public static IObservable<Unit> endDragObservable { get; private set; }

        public static void FroceEndDrag()
        {
           
        }

        void Awake()
        {
            // AddTo(this) disposes the subjects and every subscription below when this component
            // is destroyed.
            beginDragSubject = new Subject<Unit>().AddTo(this);
            endDragSubject = new Subject<Unit>().AddTo(this);
            beginDragObservable = beginDragSubject.AsUnitObservable();
            endDragObservable = endDragSubject.AsUnitObservable();

            // A press only counts when dragging is enabled and the pointer is not over UI. A
            // zero-direction raycast returns the collider under the point.
            var mouseDownStream = Observable.EveryUpdate()
               .Where(_ => Input.GetMouseButtonDown(0) && CanDrag.Value && !IsPointerOverUIObject())
               .Select(_ => Physics2D.Raycast((Vector2)Camera.main.ScreenToWorldPoint(CursorPosition), Vector2.zero))
               .Where(hit2d => hit2d.collider != null && hit2d.collider.CompareTag("Draggable"));
            mouseDownStream
               .Subscribe(hit2d =>
               {
                   gameObjectToDrag = hit2d.collider.GetComponent<IDragItem>();
                   if (gameObjectToDrag != null)
                       gameObjectToDrag.OnBeginDrag();
                   // Begin fires even if the tagged collider has no IDragItem.
                   beginDragSubject.OnNext(Unit.Default);
               }).AddTo(this);

            // Release is not filtered by UI or by a hit, so end fires on every release while
            // CanDrag is true.
            var mouseUpStream = Observable.EveryUpdate().Where(_ => CanDrag.Value && Input.GetMouseButtonUp(0));
            mouseUpStream.Subscribe(_ =>
            {
                if (gameObjectToDrag != null)
                    gameObjectToDrag.OnEndDrag();
                endDragSubject.OnNext(Unit.Default);
            }).AddTo(this);

            // ReactiveProperty replays its current value on subscribe, so this also runs at once
            // if CanDrag is already false in Awake.
            CanDrag.AsObservable().Where(canDrag => !canDrag)
             .Subscribe(_ =>
             {
                 if (gameObjectToDrag != null)
                     gameObjectToDrag.OnEndDrag();
                 endDragSubject.OnNext(Unit.Default);
             }).AddTo(this);

            // SkipUntil waits for a begin, and TakeUntil stops at an end. RepeatUntilDestroy then
            // resubscribes, so each new begin restarts the OnDrag feed.
            Observable.EveryUpdate()
                     .Where(_ => CanDrag.Value)
                     .SkipUntil(beginDragSubject)
                     .TakeUntil(endDragSubject)
                     .RepeatUntilDestroy(this)
                     .Select(_ => Camera.main.ScreenToWorldPoint(CursorPosition))
                     .Subscribe(position => gameObjectToDrag.OnDrag(position))
                     .AddTo(this);
        }

        Vector3 CursorPosition
        {
            get
            {
                // With more than one touch the first touch is used; otherwise the mouse position
                // is used.
                return Input.touchCount > 1 ? (Vector3)Input.touches[0].position : Input.mousePosition;
            }
        }

        bool IsPointerOverUIObject()
        {
            return EventSystem.current.IsPointerOverGameObject();
        }
    }
}
