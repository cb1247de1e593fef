/*
 * Drives a Spine character through idle, one-off and talking animations, following a player item's
 * state and the messages on screen. ResetContent looks up the item named by itemName, uses its
 * state as an index into gates, subscribes to message, item and track events, and picks the
 * animation for that gate. The handlers share animState, desiredAnim, isTalking and the queue.
 * Track 0 carries the body animation, and OnAnimComplete changes state when the desired animation
 * finishes. Track 1 carries a mouth loop that is started and cut with each message for charName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SELVARIA;
using SELVARIA.UI;
using UnityEngine;

using Spine;
using Spine.Unity;

using AnimationState = Spine.AnimationState;

namespace SELVARIA.Toolkit {
    public class SpineController : MonoBehaviour, IResetable, IContextRelated {
        [ItemName]
        public string itemName;
        /// <summary>
        /// Compared with each message's characterName and with MessageDisplayManager.currentChar to
        /// decide which messages this character speaks.
        /// </summary>
        public string charName;
        /// <summary>
        /// Written to the skeleton data asset by SetSkeletonDefaults during Awake.
        /// </summary>
        public float defaultMix;

        /// <summary>
        /// Indexed by the item state; see curGate for how the index is clamped.
        /// </summary>
        public Gate[] gates;

        /// <summary>
        /// Names waiting behind the current one-off. Loop flags are not stored, so queued
        /// animations play once.
        /// </summary>
        Queue<string> queue;

        /// <summary>
        /// Null until ResetContent runs; curGate throws while it is null.
        /// </summary>
        PlayerDatum roomItem;

        SkeletonAnimation anim;

        AnimState _animState = AnimState.Idle;
        AnimState animState {
            get { return _animState; }
            set { Logger.LogHeaderChannel("Spine", "Animation state changing from {0} to {1}", _animState, value);  _animState = value; }
        }

        /// <summary>
        /// The animation this class last put on track 0. OnAnimComplete ignores completions of any
        /// other animation.
        /// </summary>
        string desiredAnim;

        /// <summary>
        /// What track 0 is actually playing, or null when the track or its animation is empty.
        /// </summary>
        string currentAnim {
            get {
                var track = anim.state.GetCurrent(0);
                if (track == null) {
                    return null;
                }

                var current = track.animation;
                if (current == null) {
                    return null;
                }
                return current.name;
            }
        }

        /// <summary>
        /// The current gate we are in, clamped to the range of available gates.
        /// </summary>
        Gate curGate {
            get {
                if (gates.Length == 0) {
                    throw new UnityException("There are no gates!");
                }
                if (roomItem == null) {
                    throw new UnityException(string.Format("There is no roomItem for {0}!", itemName));
                }
                // Clamping with three gates: state -1 (before any reset) uses gates[0], and state
                // 5 uses gates[2].
                return gates[Mathf.Max(0, Mathf.Min(currentState, gates.Length - 1))];
            }
        }

        /// <summary>
        /// Set to -1 in Awake until ResetContent copies the item's state.
        /// </summary>
        int currentState;

        /// <summary>
        /// True while a message for this character is waiting for, or playing, its talk animation.
        /// Cleared when messages end or on deactivation.
        /// </summary>
        bool isTalking = false;
        /// <summary>
        /// Records whether track 1 holds the mouth loop, so the loop is started once and ended
        /// once.
        /// </summary>
        bool isMouthMoving = false;


        void Awake() {
            Logger.LogAwake(this);
            anim = GetComponent<SkeletonAnimation>();
            if (anim == null) {
                throw new UnityException(string.Format("No SkeletonAnimation attached to {0}!", gameObject.name));
            }
            queue = new Queue<string>();
            currentState = -1;
            SetSkeletonDefaults();
        }

        void OnDisable() {
            OnDeactivated();
        }

        void Start() {
            Logger.LogStart(this);
            ValidateSettings();
        }

        public void ValidateSettings() {
            foreach (var gate in gates) {
                // Every gate needs an idle animation, because ReturnToIdle plays curGate.idleAnim
                // without checking it.
                if (string.IsNullOrEmpty(gate.idleAnim)) { 
                    throw new UnityException(string.Format("All gates must have idle animations!  Idle missing on {0}", gameObject.name));
                }
            }
        }

        public void SetSkeletonDefaults() {
            SetDefaultMix(defaultMix);
            // Spine clears the animation state when the component is disabled, so a reactivated
            // character starts with empty tracks.
            anim.clearStateOnDisable = true;
        }

        void SetDefaultMix(float mixTime) {
            anim.SkeletonDataAsset.defaultMix = mixTime;
        }

        /// <summary>
        /// Plays a one-off animation.  Clears the animation queue and forces the
        /// animation regardless of other animation state.
        /// </summary>
        public void PlayOneOff(string name, bool loop = false) {
            // Unlike QueueAnim and PlayAnim, an unknown name here is only logged, not thrown.
            if (!AnimExists(name)) {
                Logger.LogSpineError("Animation requested does not exist: '{0}'", name);
                return;
            }

            // Without this, the mouth loop on track 1 would keep playing over the one-off.
            if (isMouthMoving) {
                Log("Mouth was moving - ending that.");
                isMouthMoving = false;
                EndMouthAnim();
            }
            Log("Playing one-off anim {0}:{1}", name, loop);
            // A new one-off cancels everything queued behind the previous one.
            queue.Clear();
            animState = AnimState.OneOff;
            desiredAnim = name;
            anim.state.SetAnimation(0, name, loop);
        }

        /// <summary>
        /// Checks whether an animation exists on the character.
        /// </summary>
        /// <returns><c>true</c> if animation is found, <c>false</c> otherwise.</returns>
        /// <param name="name">Animation name.</param>
        public bool AnimExists(string name) {
            return anim.state.Data.SkeletonData.FindAnimation(name) != null;
        }

        /// <summary>
        /// Unlike PlayOneOff, this leaves animState and the queue unchanged and never loops.
        /// </summary>
        void PlayAnim(string name) {
            if (!AnimExists(name)) {
                throw new UnityException(string.Format("Animation requested does not exist: '{0}'", name));
            }
            Logger.LogSpine("Playing anim: {0}", name);
            desiredAnim = name;
            anim.state.SetAnimation(0, name, false);
        }

        public void QueueAnim(string name, bool loop = false) {
            if (!AnimExists(name)) {
                throw new UnityException(string.Format("Animation requested does not exist: '{0}'", name));
            }
            // Only a running one-off can have animations queued behind it. Otherwise the request
            // plays at once as a one-off and keeps its loop flag.
            if (animState != AnimState.OneOff) {
                PlayOneOff(name, loop);
                return;
            }

            Log("Queueing anim {0}:{1}", name, loop);
            queue.Enqueue(name);
        }
            
        /// <summary>
        /// Subscribes to message, item and track events, each removed first, so a reset repeated
        /// without deactivating adds no duplicate handlers; OnDeactivated removes exactly these.
        /// </summary>
        public void ResetContent() {
            animState = AnimState.Idle;
            // Adding a missing item means roomItem and curGate have an item to read.
            if (!PlayerManager.HasItem(itemName)) {
                PlayerManager.AddItem(itemName);
            }
            roomItem = PlayerManager.GetItem(itemName);
            currentState = roomItem.state;
            MessageDisplayManager.Instance.onMessageDisplayed -= OnMessageDisplayed;
            MessageDisplayManager.Instance.onMessageDisplayed += OnMessageDisplayed;
            MessageDisplayManager.Instance.onMessageAnimationComplete -= OnMessageAnimationComplete;
            MessageDisplayManager.Instance.onMessageAnimationComplete += OnMessageAnimationComplete;
            MessageDisplayManager.Instance.onMessagesEnd -= OnMessagesEnd;
            MessageDisplayManager.Instance.onMessagesEnd += OnMessagesEnd;
            PlayerManager.onItemChanged -= PlayerManager_OnItemChanged;
            PlayerManager.onItemChanged += PlayerManager_OnItemChanged;
            anim.state.Complete -= OnAnimComplete;
            anim.state.Complete += OnAnimComplete;
            anim.state.End -= OnAnimEnd;
            anim.state.End += OnAnimEnd;
            Log("{0} SpineController Reset.  Item {1}, state {2}", gameObject.name, roomItem.name, roomItem.state);
            // Runs last because it needs roomItem and currentState already set.
            OnEnterGate();
        }

        public void OnDeactivated() {
            // Without this, a later reset would treat the character as still mid-speech.
            isTalking = false;
            anim.state.Complete -= OnAnimComplete;
            anim.state.End -= OnAnimEnd;
            MessageDisplayManager.Instance.onMessageDisplayed -= OnMessageDisplayed;
            MessageDisplayManager.Instance.onMessageAnimationComplete -= OnMessageAnimationComplete;
            MessageDisplayManager.Instance.onMessagesEnd -= OnMessagesEnd;
            PlayerManager.onItemChanged -= PlayerManager_OnItemChanged;
        }

        void PlayerManager_OnItemChanged(string newItem, int state) {
            if (newItem != roomItem.name) {
                return;
            }
            // The state argument is not read; the new state comes from roomItem, and an unchanged
            // value is ignored.
            if (currentState == roomItem.state) {
                Logger.LogSpine("My item changed, but state remained the same!");
                return;
            }

            Log("State changed from {0} to {1}!", currentState, roomItem.state);
            Logger.LogSpine("Exiting gate {0}", currentState);
            currentState = roomItem.state;
            OnEnterGate();
        }
            
        void OnEnterGate() {
            Logger.LogSpine("Entering gate {0}", currentState);
            // A one-off keeps playing through a gate change. When it completes, InterruptAnim
            // returns to the idle animation of the new gate.
            if (animState == AnimState.OneOff) {
                Logger.LogSpine("Still playing one-off animation {0} while entering new gate {1}", currentAnim, currentState);
                return;
            }

            if (isTalking) {
                ResumeTalkAnimation();
                return;
            }

            // Handles a gate change or reset while this character's messages are already showing.
            if (!string.IsNullOrEmpty(charName) && MessageDisplayManager.Instance != null
            	&& MessageDisplayManager.Instance.currentChar == charName) {
                Logger.LogSpine("On entering gate {0}, messages for my character '{1}' were on screen so talking will be initiated.", currentState, charName);
                ResumeTalkAnimation();
                return;
            }

            ReturnToIdle();
        }

        void ReturnToIdle() {
            // Set before SetAnimation so that OnAnimComplete discards completions of the looping
            // idle.
            animState = AnimState.Idle;
            Logger.Log("Playing idle animation for gate {0} : {1}", currentState, curGate.idleAnim);
            desiredAnim = curGate.idleAnim;
            var track = anim.state.SetAnimation(0, curGate.idleAnim, true);
            Logger.LogSpine("Current track: {0}", track);
        }

        void OnMessagesEnd() {
            isTalking = false;
            // If interruptTalk is false, the talk loop keeps running. Its next matching completion
            // reaches InterruptAnim with isTalking false, which plays the queue or returns to
            // idle.
            if (animState == AnimState.Talking && curGate.interruptTalk) { 
                Log("Messages ended while mid-talk - interrupting talk anim");
                InterruptAnim();
            }
        }

        void OnMessageAnimationComplete(MessagePacket pkt) {
            Logger.LogSpine("Animation of current message bubble complete. ({0})", pkt.msg.id);
            // The mouth stops once the bubble finishes animating, while the body's talk loop
            // continues until messages end.
            if (isMouthMoving) {
                isMouthMoving = false;
                EndMouthAnim();
            }
        }

        void StartMouthAnim() {
            if (string.IsNullOrEmpty(curGate.talkMouthAnim)) {
                Logger.LogSpine("There is no mouth animation for this character.");
                return;
            }

            Logger.LogSpine("Starting mouth animation at frame {0} (matching current animation '{1}'", anim.state.GetCurrent(0).TrackTime, currentAnim);
            // Track 1 overlays the mouth. Copying track 0's TrackTime starts it in step with the
            // body animation.
            var track = anim.state.SetAnimation(1, curGate.talkMouthAnim, true);
            track.TrackTime = anim.state.GetCurrent(0).TrackTime;
        }

        float TrackTimeToFrame(float TrackTime) {
            return TrackTime * 1f / anim.state.Data.skeletonData.fps;
        }

        /// <summary>
        /// Mouth animation was happening on track 1. At the end of
        /// the mouth anim, we set track 1's animation to empty animation
        /// and a mix (fade) time of 0.  The result is that we cut off
        /// the mouth animation immediately, leaving a blank track.
        /// </summary>
        void EndMouthAnim() {
            Logger.LogSpine("Ending mouth animation.");
            anim.state.SetEmptyAnimation(1, 0f);
        }
            
        void OnMessageDisplayed(MessagePacket pkt) {
            Log(pkt.msg.id);

            if (pkt.msg.characterName != charName) {
                Log("Message {0} is not for my character ({1})", pkt.msg.id, pkt.msg.characterName);
                return;
            }
            Log("Message displayed for my character: {0} - {1} - '{2}'", pkt.msg.characterName, pkt.msg.id, pkt.Render());

            // A message's own animation takes priority over the gate's default talkAnim. With
            // neither, the current animation is left as it is.
            if (!string.IsNullOrEmpty(pkt.msg.anim)) {
                Logger.LogSpine("Message displayed with associated animation : {0} - {1}", pkt.msg.id, pkt.msg.anim);
                PlaySpeechAnimIfDifferent(pkt.msg.anim);
                return;
            }

            if (!string.IsNullOrEmpty(curGate.talkAnim)) {
                Log("Playing state {0} default talk anim for message {1}", currentState, pkt.msg.id);
                PlaySpeechAnimIfDifferent(curGate.talkAnim);
                return;
            }
            Log("No talk animation to display for state {0}! (Doing nothing)", currentState);
        }

        void PlaySpeechAnimIfDifferent(string animName) {
            if (!AnimExists(animName)) {
                throw new UnityException(string.Format("Animation requested does not exist: '{0}'", animName)); 
            }

            // If the same animation is already on track 0, it is not restarted, so the loop keeps
            // its place. This branch does not set isTalking.
            if (currentAnim == animName) {
                Log("Already playing animation {0}", animName);
                if (animState != AnimState.Talking) {
                    animState = AnimState.Talking;
                }
            }
            else {
                isTalking = true;

                // During a one-off, isTalking alone records the pending speech. When the one-off
                // completes, InterruptAnim sees isTalking and calls ResumeTalkAnimation.
                if (animState == AnimState.OneOff) {
                    Log("Speech displayed, but waiting for one-off animation {0} to finish before proceeding to talk anim", currentAnim);
                }
                else {
                    animState = AnimState.Talking;
                    Log("Animation state is {0}, so switching to talk anim immediately: {1}", animState, animName);
                    desiredAnim = animName;
                    anim.state.SetAnimation(0, animName, true);
                }
            }
            // The mouth starts only in the Talking state, so it is held back while a one-off
            // plays.
            if (animState == AnimState.Talking && !isMouthMoving) {
                isMouthMoving = true;
                StartMouthAnim();
            }
            else {
                Log("Already talking and mouth is already moving, so not initiating mouth animation.");
            }
        }
            
        /// <summary>
        /// Only logs; state changes are driven by OnAnimComplete.
        /// </summary>
        void OnAnimEnd (TrackEntry track) {
            Log("Animation {0} ({1}) interrupted", track.animation.name, track.trackIndex);
        }

        /// <summary>
        /// Only base-track completions of the desired animation advance the state machine; idle
        /// loops, a looping one-off's loops and stale completions are ignored.
        /// </summary>
        void OnAnimComplete(TrackEntry track) {

            if (track == null || track.animation == null) {
                Logger.LogSpineError("OnAnimComplete probably got fired after object destruction of {0}", gameObject);
                return;
            }

            //ignore non-base track animations
            if (track.trackIndex > 0) {
                return;
            }

            //discard anim cleared signals
            if (animState == AnimState.Idle) {
                return;
            }

            if (track.animation.name != desiredAnim) {
                Logger.LogSpineWarning("Animation {0} ended but it is not my currently-desired animation {1}", track.animation.name, desiredAnim);
                return;
            }

            // A one-off asked to loop goes on looping; its loop completions do not end it.
            if (animState == AnimState.OneOff && track.loop) {
                return;
            }

            Log("Animation {0} completed ({1})", track.animation.name, track.trackTime);
            // Example: a non-looping one-off A completes on track 0 with desiredAnim A. With no
            // speech pending and nothing queued, InterruptAnim calls ReturnToIdle.
            InterruptAnim();
        }

        void InterruptAnim() {
            //if we're talking - we can handle it
            if (isTalking) {

                //if the animation that ended was a talking animation...let it loop
                if (animState == AnimState.Talking) {
                    // The talk animation was set looping, so nothing needs to be restarted.
                    Log("Talk animation complete, and character is still talking - allowing it to loop around.");
                }

                else {
                    Log("Was talking - resume talking animation");
                    animState = AnimState.Talking;
                    ResumeTalkAnimation();
                }
            }
            else {

                //play queue if there is stuff...
                if (queue.Count > 0) {
                    var next = queue.Dequeue();
                    Log("An animation was queued.  Playing it: {0}", next);
                    // AddAnimation appends the next animation after the current entry with no
                    // delay. desiredAnim is updated so its completion is recognised. animState is
                    // left unchanged here.
                    desiredAnim = next;
                    anim.state.AddAnimation(0, next, false, 0f);
                }
                else if(animState != AnimState.Idle) {
                    Log("Animation finished, returning to idle");
                    ReturnToIdle();
                }
                else {
                    Log("Animation was interrupted at state {0} - doing nothing.", animState);
                }
            }
        }

        void ResumeTalkAnimation() {
            Log("Resuming talking animation.");
            // Replays the packet on screen through OnMessageDisplayed if it belongs to this
            // character; otherwise the character goes idle.
            if (MessageDisplayManager.Instance != null && MessageDisplayManager.Instance.currentChar == charName) {
                OnMessageDisplayed(MessageDisplayManager.Instance.currentPacket);
            }
            else {
                ReturnToIdle();
            }
        }

        void Log (object message, params object[] par) {
            // The frame-count prefix lets log lines from the same frame be grouped.
            Logger.LogSpine(Time.frameCount + " " + message, par);
        }

        /// <summary>
        /// Must be set before ResetContent, which looks the item up by this name.
        /// </summary>
        public void SetContext(string context) {
            itemName = context;
        }

        public string GetContext() {
            return itemName;
        }

        /// <summary>
        /// Returns -1 before the first ResetContent.
        /// </summary>
        public int GetState() {
            return currentState;
        }

        public AnimState GetAnimState() {
            return animState;
        } 

        /// <summary>
        /// One item state's animations. talkMouthAnim may be empty, in which case no mouth loop
        /// runs.
        /// </summary>
        [Serializable]
        public class Gate {
            [SpineAnim]
            public string talkAnim;
            [SpineAnim]
            public string talkMouthAnim;
            [SpineAnim]
            public string idleAnim;
            /// <summary>
            /// When true, the talk animation is cut as soon as messages end instead of finishing
            /// its current loop.
            /// </summary>
            public bool interruptTalk = true;
        }

        [Serializable]
        public enum AnimState {
            Idle, OneOff, Talking
        }
    }
}
