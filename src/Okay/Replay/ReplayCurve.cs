/*
 * Records one float per frame as keyframes and plays it back through a Unity AnimationCurve. Stage
 * sets the value for the current frame, Save(frame) stores it after trimming later keys, and
 * Save(frame, value) inserts or replaces a key directly. Refresh must be called after saving
 * before Evaluate can see new keys. Only Refresh sorts the keys, optionally sets linear tangents
 * and copies them into curve.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Okay.Replay { 
    [System.Serializable]
    public class ReplayCurve {
        public float currentValue = 0.0f;
        public AnimationCurve curve = new AnimationCurve();
        /// <summary>
        /// Null means nothing to record: Stage(null) resets currentValue to 0, and Save(frame) then
        /// only trims.
        /// </summary>
        public float? stagedValue = null;

        List<Keyframe> _keys;
        bool linearTangents;

        public ReplayCurve(int inSize, bool inLinearTangents) {
            _keys = new List<Keyframe>(inSize);
            linearTangents = inLinearTangents;
        }

        public void Awake() {
        }

        public void Stage(float? inStagedValue) {
            stagedValue = inStagedValue;
            if(stagedValue.HasValue)
                currentValue = stagedValue.Value;
            else
                currentValue = 0f;
        }

        Keyframe CreateKeyframe(int time, float value) {
            return new Keyframe(time, value);
        }

        /// <summary>
        /// Drops the keys of this frame and later ones first, so saving after a rewind overwrites
        /// the old future.
        /// </summary>
        public void Save(int currentKeyId) {
            float time = currentKeyId;
            while (_keys.Count > 0 && _keys[_keys.Count - 1].time >= time)
                _keys.RemoveAt(_keys.Count - 1);
            if (stagedValue.HasValue)
                _keys.Add(CreateKeyframe(currentKeyId, stagedValue.Value));
        }

        // A usefull method to forward a value to replay from another one
        // without staging.
        public void Save(int currentKeyId, float value) {
            // Matches the frame by approximate time, so a second save at the same frame replaces
            // the key instead of adding one. A new key may sit out of order until Refresh sorts
            // the list.
            int index = _keys.FindIndex(k => Mathf.Approximately(k.time, currentKeyId));
            if (index >= 0)
                _keys[index] = CreateKeyframe(currentKeyId, value);
            else
                _keys.Add(CreateKeyframe(currentKeyId, value));
        }

        public void Evaluate(int currentFrame) {
            currentValue = curve.Evaluate(currentFrame);
        }

        // Compute linear tangents when requested
        void EvaluateTangents() {
            if(linearTangents) {
                for(int i = 0; i < _keys.Count; i++) {
                    Keyframe key = _keys[i];
                    if(i > 0) {
                        // Slope from the previous key: values 2 then 6 one frame apart give 4. The
                        // first and last keys keep their existing tangent on the open side.
                        key.inTangent = (key.value - _keys[i-1].value)/(key.time - _keys[i-1].time);
                    }
                    if(i < _keys.Count - 1) {
                        key.outTangent = (_keys[i+1].value - key.value)/(_keys[i+1].time - key.time);
                    }
                    _keys[i] = key;
                }
            }
        }

        public void Refresh() {
            _keys = new List<Keyframe>(_keys.OrderBy(k => k.time));
            EvaluateTangents();
            curve.keys = _keys.ToArray();
        }

    }
}
