using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SelsaRio.Schlicht.Tools
{
    /// <summary>
    /// Base for objects animated with iTween: a queue of tween coroutines, and coroutines that run
    /// one iTween on this object and end when it completes.
    /// </summary>
    public class iTweenable : MonoBehaviour
    {
        public iTween.EaseType StandardEasing = iTween.EaseType.linear;
        public iTween.LoopType StandardLooping = iTween.LoopType.none;

        public Queue<IEnumerator> tweenQueue = new Queue<IEnumerator>();

        private static int _nextTweenId;
        private readonly HashSet<int> _runningTweens = new HashSet<int>();

        public bool isTweening
        {
            get { return _runningTweens.Count > 0; }
        }

        public IEnumerator ValueTo(float from, float to, float time, string onUpdateMethod, iTween.EaseType easing)
        {
            return RunTween(id => iTween.ValueTo(gameObject, iTween.Hash("from", from, "to", to, "time", time,
                "onupdate", onUpdateMethod, "easetype", easing, "oncomplete", "OnTweenComplete", "oncompleteparams", id)));
        }

        public IEnumerator MoveToAnimation(float time, Vector3 pos, bool useheight, iTween.EaseType easetype, iTween.LoopType looptype = iTween.LoopType.none)
        {
            // Without useheight the object keeps its own depth and only moves in the plane.
            if (!useheight)
                pos.z = transform.position.z;
            return RunTween(id => iTween.MoveTo(gameObject, iTween.Hash("position", pos, "time", time, "easetype", easetype,
                "looptype", looptype, "oncomplete", "OnTweenComplete", "oncompleteparams", id)));
        }

        public IEnumerator RotateToAnimation(float time, Vector3 rotation, bool islocal, iTween.EaseType easetype, iTween.LoopType looptype = iTween.LoopType.none)
        {
            return RunTween(id => iTween.RotateTo(gameObject, iTween.Hash("rotation", rotation, "time", time, "islocal", islocal,
                "easetype", easetype, "looptype", looptype, "oncomplete", "OnTweenComplete", "oncompleteparams", id)));
        }

        private IEnumerator RunTween(System.Action<int> start)
        {
            int id = ++_nextTweenId;
            _runningTweens.Add(id);
            start(id);
            while (_runningTweens.Contains(id))
                yield return null;
        }

        // iTween sends its oncomplete message to every component of the object; each keeps its own ids.
        private void OnTweenComplete(int id)
        {
            _runningTweens.Remove(id);
        }
    }
}
