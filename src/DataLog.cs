/*
 * Keeps the newest 100 log strings, newest first, and can echo each one to the Unity console.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataLog : MonoBehaviour {

  public bool printAll = false;

  public List<string> dataLog;

  void Awake () {
    dataLog = new List<string>();
  }

  [ContextMenu("Clear")]
  public void Clear () {
    dataLog.Clear();
  }

  public void Log(string s) {
    Log(s, false);
  }

  public void Log(string s, bool print) {
    // Inserting at index 0 puts the newest entry first, so trimming from index 100 drops the
    // oldest entries.
    dataLog.Insert(0, s);
    if(dataLog.Count > 100) {
      dataLog.RemoveRange(100, dataLog.Count - 100);
    }

    if(print || printAll) {
      Debug.Log(this + ":" + s);
    }
  }

}
