/*
 * Lets code on any thread hand coroutines and actions to one Unity behaviour that runs them on the
 * main thread. Dispatch and StartCoroutineInMainThread only enqueue under a lock. Each LateUpdate
 * then drains and runs the queued actions, then drains the routine queue and starts each
 * coroutine. The Request methods pass straight through to the MonoBehaviour start and stop calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZENRIVAN.Common.Unity
{
    public class CoroutineManager : SingletonBehavior<CoroutineManager>
    {
        /// <summary>
        /// Both queues are shared between threads, so every access locks the queue itself.
        /// </summary>
        readonly Queue<IEnumerator> _routineQueue = new Queue<IEnumerator>();
        readonly Queue<Action> _actionQueue = new Queue<Action>();
        
        public Coroutine StartCoroutineRequest(IEnumerator routine)
        {
            return base.StartCoroutine(routine);
        }
        
        public void StartCoroutineInMainThread(IEnumerator routine)
        {
            lock(_routineQueue)
            {
                _routineQueue.Enqueue(routine);
            }
        }

        public void Dispatch(Action action)
        {
            // A null action is dropped here, so RunActions never invokes null.
            if (action == null)
                return;
            
            lock (_actionQueue)
            {
                _actionQueue.Enqueue(action);
            }
        }

        public void StopAllCoroutinesRequest()
        {
            base.StopAllCoroutines();
        }

        public void StopCoroutineRequest(IEnumerator routine)
        {
            base.StopCoroutine(routine);
        }

        public void StopCoroutineRequest(Coroutine routine)
        {
            base.StopCoroutine(routine);
        }

        public void MakePersistent()
        {
            _isPersistant = true;
            PersistentCheck();
        }

        /// <summary>
        /// Actions queued in a frame run before coroutines queued in the same frame.
        /// </summary>
        protected void LateUpdate()
        {
            RunActions();
            RunCoroutines();
        }

        void RunCoroutines()
        {
            List<IEnumerator> routinesToProcess;
            lock (_routineQueue)
            {
                if (_routineQueue.Count == 0)
                {
                    return;
                }
                
                // The queue is copied out and emptied under the lock, and routines start after it
                // is released, so other threads are not held meanwhile; anything queued during
                // this loop waits for the next LateUpdate.
                routinesToProcess = new List<IEnumerator>(_routineQueue.Count);
                while (_routineQueue.Count > 0)
                {
                    routinesToProcess.Add(_routineQueue.Dequeue());
                }
                
            }

            int routinesCount = routinesToProcess.Count;
            for (int i = 0; i < routinesCount; i++)
            {
                base.StartCoroutine(routinesToProcess[i]);
            }
        }

        void RunActions()
        {
            List<Action> actionsToProcess;
            lock (_actionQueue)
            {
                int count = _actionQueue.Count;
                if (count == 0)
                {
                    return;
                }
                
                // Same snapshot pattern: actions run outside the lock, so an action may call
                // Dispatch, and that new action runs on the following frame.
                actionsToProcess = new List<Action>(count);
                while (_actionQueue.Count > 0)
                {
                    actionsToProcess.Add(_actionQueue.Dequeue());
                }
            }
            
            for (int i = 0; i < actionsToProcess.Count; i++)
            {
                actionsToProcess[i]();
            }
        }
    }
}
