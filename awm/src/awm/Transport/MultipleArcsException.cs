/*
 * Thrown by WithIntersections when several arcs join the same begin and end intersections.
 */
using System;

namespace zalnetec.awm.Transport {
  public class MultipleArcsException: Exception {
    public MultipleArcsException(Intersections.Intersection begin, Intersections.Intersection end) : base($"Zwischen den Kreuzungen {begin} und {end} existieren mehrere Verbindungen") { }
  }
}
