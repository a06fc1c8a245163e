/*
 * Lets any thread hand actions to Unity's main thread: RunOnUIThread adds them to a locked queue,
 * and Update on the persistent object that Init creates runs them each frame. Init must be called
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class Threader : MonoBehaviour
{
    static List<Action> runQueue = new List<Action>();
    static List<Action> current = new List<Action>();
    static Threader Instance = null;
    public static MonoBehaviour Mono { get { return Instance; } }

    public static void Init()
    {
        GameObject go = new GameObject("_Threader");
        GameObject.DontDestroyOnLoad(go);
        Instance = go.AddComponent<Threader>();
        runQueue = new List<Action>();
        current = new List<Action>();
    }

    public static void RunOnUIThread(Action a)
    {
        lock(runQueue)
        {
            runQueue.Add(a);
        }
    }
    void Update()
    {
        if (Instance == null || runQueue.Count == 0)
            return;
        lock(runQueue)
        {
            current.Clear();
            current.AddRange(runQueue);
            runQueue.Clear();
        }
        // Runs outside the lock, so an action can queue another one, which runs next frame.
        foreach (Action a in current)
        {
            a();
        }
    }
}
