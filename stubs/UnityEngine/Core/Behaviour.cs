// Stand-in for Unity's Behaviour, MonoBehaviour (coroutines), ScriptableObject, CanvasGroup and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; Engine.Refresh(this); }
        }
        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GO.m_ActiveH;
    }

    public class MonoBehaviour : Behaviour
    {
        internal int m_Routines;
        /// <summary>
        /// Only the IEnumerator overload exists here. Unity also has a string-named overload, plus
        /// StopCoroutine and StopAllCoroutines.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            Engine.AwakeAsset(o);
            return o;
        }
    }

    /// <summary>
    /// Only alpha is modelled. Unity's CanvasGroup also has interactable, blocksRaycasts and
    /// ignoreParentGroups.
    /// </summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new();
        internal int m_Mode, m_Frame;   // m_Mode: 0 next frame, 1 scaled time, 2 end of frame, 3 async operation, 4 other coroutine
        internal double m_Until;
        internal object m_Wait;
        internal bool m_Done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Stack.Push(routine); }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int m_Scene;
        internal float m_Progress;
        public float progress => m_Progress;
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
