/*
 * Times a code span with one shared Stopwatch. Start replaces it with a fresh running one, and
 * either print method stops it and logs the elapsed time, so Start must run first.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Mivoza {
  public class CodeTimer {
    static Stopwatch stopwatch;
    
    public static void Start() {
      stopwatch = new Stopwatch();
      stopwatch.Start();
    }

    /// <summary>
    /// An empty label logs the bare number. Stopping does not reset the watch, so both print
    /// methods report the same span.
    /// </summary>
    public static void StopAndPrintTicks(string label = "") {
      stopwatch.Stop();
      if (label != "") {
        Debug.Log(label + ": " + stopwatch.ElapsedTicks + " ticks");
        return;
      }
      Debug.Log(stopwatch.ElapsedTicks + " ticks");
    }

    public static void StopAndPrintMilliseconds(string label = "") {
      stopwatch.Stop();
      if (label != "") {
        Debug.Log(label + ": " + stopwatch.ElapsedMilliseconds + "ms");
        return;
      }
      Debug.Log(stopwatch.ElapsedMilliseconds + "ms");
    }
  }
}
