using System;
using UnityEngine;
using VelteVio.Fabric;

#pragma warning disable 0219

/// <summary>
/// Better monobehaviour
/// Aggiunge comandi utili per la gestione di singleton e funzioni invoke
/// Permette chiamate dallo stesso thread dell'engine
/// </summary>
public abstract class BetterMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Static per closed generic type, so each T keeps its own cached instance.
    /// </summary>
    static T instance; //L'istanza dell'oggetto
    Transform _transform; //Una variabile per mettere in cache il component transform
    GameObject _gameObject; //Una variabile per mettere in cache il GameObject

    protected float UpdateRate; //Specifica la frequenza di aggiornamento dei metodi con Invoke
    protected Action UpdateMethod; //Ogni tot chiama questo metodo, se impostato

    protected bool DebugEnabled = true; //Abilita o disabilita i log

    protected BetterMonoBehaviour() { }

    /// <summary>
    /// Restituisce se presente l'istanza di questo monobehaviour
    /// </summary>
    public static T Instance
    {
        get
        {
            // Unity's null check is also true for a destroyed object, so a destroyed instance is
            // searched for again; the result is null when none is loaded.
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
            }
            return instance;
        }
    }

    /// <summary>
    /// Scrive un log
    /// </summary>
    /// <param name="obj">Oggetti o valori da scrivere</param>
    public void Log(params object[] obj)
    {     
        // With DebugEnabled on, the text goes only to the local log; with it off, it goes only to
        // the crash report log.
        if (DebugEnabled) BetterLog.LogJump(1, obj);
        else if (obj != null)
        {
            string text = string.Empty;
            foreach (var o in obj)
            {
                // Each value is followed by a space, so ("a", 3) gives "a 3 ".
                text += o + " ";
            }
            //Salvo sempre i log della partita su Crashlytics
            Crashlytics.SendLog(text);
        }
    }

    /// <summary>
    /// Scrive un errore
    /// </summary>
    /// <param name="obj">Oggetti o valori da scrivere</param>
    public void LogError(params object[] obj)
    {
        BetterLog.LogErrorJump(1, obj);
    }

    /// <summary>
    /// Scrive un log
    /// </summary>
    /// <param name="obj">Oggetti o valori da scrivere</param>
    protected void LogF(params object[] obj)
    {
        // Writes even when DebugEnabled is false.
        BetterLog.LogJump(1, obj);
    }

    /// <summary>
    /// Chiama il metodo dopo n secondi
    /// </summary>
    /// <param name="task">Metodo</param>
    /// <param name="time">Tempo in secondi</param>
    public void Invoke(Action task, float time)
    {
        if (task == null || time < 0) return;
        // Only the method name is used, so the action must be a method of this component that
        // takes no arguments; the delegate's target is ignored.
        Invoke(task.Method.Name, time);
    }

    /// <summary>
    /// Chiama il metodo dopo n secondi per x volte
    /// </summary>
    /// <param name="task">Metodo</param>
    /// <param name="time">Tempo in secondi</param>
    public void InvokeTimes(Action task, float time, int times)
    {
        if (task == null || time < 0 || times < 1) return;
        float x;
        for (x = 1; x <= times; x++)
        {
            // All repetitions are scheduled at once: time 2 and times 3 give calls at 2, 4 and 6
            // seconds.
            Invoke(task.Method.Name, time * x);
        }
    }

    /// <summary>
    /// Chiama il metodo ogni tot tempo partendo da adesso
    /// </summary>
    /// <param name="task">Metodo</param>
    /// <param name="delay">Tempo per iniziare in secondi</param>
    /// <param name="repeat">Ripeti ogni x secondi</param>
    public void InvokeRepeating(Action task, float delay, float repeat)
    {
        if (task == null || delay < 0 || repeat <= 0) return;
        InvokeRepeating(task.Method.Name, delay, repeat);
    }

    /// <summary>
    /// Annulla l'invocazione del metodo
    /// </summary>
    public void CancelInvoke(Action task)
    {
        // task must not be null.
        string methodname = task.Method.Name;
        if (IsInvoking(methodname))
        {
            CancelInvoke(methodname);
        }
    }

    /// <summary>
    /// Usa questo al posto di transform
    /// </summary>
    public new Transform transform
    {
        get
        {
            // True once the component has been destroyed, so the getter returns null instead of
            // asking the engine.
            if (this == null) return null;
            if (_transform == null)
                _transform = base.transform;
            return _transform;
        }
    }

    /// <summary>
    /// Usa questo al posto di gameObject
    /// </summary>
    public new GameObject gameObject
    {
        get
        {
            if (this == null) return null;
            if (_gameObject == null)
                _gameObject = base.gameObject;
            return _gameObject;
        }
    }

    /// <summary>
    /// Not virtual; subclasses put their start-up code in OnStart.
    /// </summary>
    protected void Start()
    {
        // UpdateRate and UpdateMethod must be set before Start, for example in Awake, because
        // later changes are not picked up. A rate of 0.5 gives a first call after 0.5 s and then
        // one every 0.5 s.
        if (UpdateRate > 0 && UpdateMethod != null)
            InvokeRepeating(UpdateMethod, UpdateRate, UpdateRate);

        OnStart();
    }
    public virtual void OnStart() { }
}
