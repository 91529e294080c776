using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.LowLevel;

namespace BribeTro
{
#if(UNITY_EDITOR)
    using UnityEditor;
#endif
    //This class is meant to be a less clunky version of Unity coroutines
    public static class SpecialCoroutines
    {
        
        
        public class Coroutine
        {

            public IEnumerator enumerator;
            public Action<bool> OnUpdate;
            public List<IEnumerator> history = new List<IEnumerator>();


        }
        public static class PlayerCoroutines
        {

            private static readonly List<Coroutine> coroutines = new List<Coroutine>();




            public static void Execute(IEnumerator enumerator, Action<bool> OnUpdate = null)
            {
                if (coroutines.Count == 0)
                {
                    var playerLoop = PlayerLoop.GetDefaultPlayerLoop();
                    playerLoop.updateDelegate += Update;
                    PlayerLoop.SetPlayerLoop(playerLoop);
                }

                var newCoroutine = new Coroutine
                {
                    enumerator = enumerator,
                    OnUpdate = OnUpdate
                };

                coroutines.Add(newCoroutine);

            }

            static void Update()
            {

                for (int i = 0; i < coroutines.Count; i++)
                {
                    var coroutine = coroutines[i];

                    var finished = !coroutine.enumerator.MoveNext();

                    if (finished)
                    {
                        if (coroutine.history.Count == 0)
                        {
                            coroutines.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            finished = false;
                            coroutine.enumerator = coroutine.history[^1];
                            coroutine.history.RemoveAt(coroutine.history.Count - 1);
                        }
                    }
                    else
                    {
                        if (coroutine.enumerator.Current is IEnumerator nested)
                        {
                            coroutine.history.Add(coroutine.enumerator);
                            coroutine.enumerator = nested;
                        }
                    }
                    coroutine.OnUpdate?.Invoke(finished);

                }

                if (coroutines.Count == 0)
                {
                    var playerLoop = PlayerLoop.GetDefaultPlayerLoop();
                    playerLoop.updateDelegate -= Update;
                    PlayerLoop.SetPlayerLoop(playerLoop);
                }
            }

            internal static void StopAll()
            {
                coroutines.Clear();
                var playerLoop = PlayerLoop.GetDefaultPlayerLoop();
                playerLoop.updateDelegate -= Update;
                PlayerLoop.SetPlayerLoop(playerLoop);
            }
        }


        public static class EditorCoroutines
        {

            private static readonly List<Coroutine> coroutines = new List<Coroutine>();




            public static void Execute(IEnumerator enumerator, Action<bool> OnUpdate = null)
            {
            #if(UNITY_EDITOR)
                if (coroutines.Count == 0)
                {
                    // A cancelled last coroutine leaves Update registered until its next call.
                    EditorApplication.update -= Update;
                    EditorApplication.update += Update;
                }

                var newCoroutine = new Coroutine
                {
                    enumerator = enumerator,
                    OnUpdate = OnUpdate
                };

                coroutines.Add(newCoroutine);
            #endif
            }
            public static void CancelCoroutine(IEnumerator enumerator)
            {
            #if(UNITY_EDITOR)
                foreach (var coroutine in coroutines)
                {
                    // While a nested enumerator runs, the one that was started waits in the history.
                    if (coroutine.enumerator == enumerator || coroutine.history.Contains(enumerator))
                    {
                        coroutines.Remove(coroutine);
                        break;
                    }
                }
            #endif
            }
            static void Update()
            {
            #if(UNITY_EDITOR)
                for (int i = 0; i < coroutines.Count; i++)
                {
                    var coroutine = coroutines[i];

                    var finished = !coroutine.enumerator.MoveNext();

                    if (finished)
                    {
                        if (coroutine.history.Count == 0)
                        {
                            coroutines.RemoveAt(i);
                            i--;
                        }
                        else
                        {
                            finished = false;
                            coroutine.enumerator = coroutine.history[^1];
                            coroutine.history.RemoveAt(coroutine.history.Count - 1);
                        }
                    }
                    else
                    {
                        if (coroutine.enumerator.Current is IEnumerator nested)
                        {
                            coroutine.history.Add(coroutine.enumerator);
                            coroutine.enumerator = nested;
                        }
                    }
                    coroutine.OnUpdate?.Invoke(finished);

                }

                if (coroutines.Count == 0)
                {
                    EditorApplication.update -= Update;
                }
            #endif
            }

            internal static void StopAll()
            {
            #if(UNITY_EDITOR)
                coroutines.Clear();
                EditorApplication.update -= Update;
            #endif
            }
        }
    }
}
